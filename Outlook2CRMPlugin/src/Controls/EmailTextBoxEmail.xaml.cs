/*
 * A removable address entry: it shows one address in txtEmail, and clicking its image raises
 * OnRemoveRequest, passing itself so a listener knows which entry to remove.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Outlook2CRMPlugin.Controls
{
    /// <summary>
    /// Interaction logic for EmailTextBoxEmail.xaml
    /// </summary>
	public partial class EmailTextBoxEmail : UserControl
	{
        public delegate void RemoveEmail(EmailTextBoxEmail Sender);
        public event RemoveEmail OnRemoveRequest;

		public EmailTextBoxEmail()
		{
			this.InitializeComponent();
		}

        public EmailTextBoxEmail(String email)
        {
            this.InitializeComponent();
            this.txtEmail.Text = email;
        }

        /// <summary>
        /// The click does nothing when no handler is attached to OnRemoveRequest.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (OnRemoveRequest != null)
                OnRemoveRequest(this);
        }
	}
}
