/*
 * Shows the CRM contact chosen for a mail and lets the user pick another through a lookup dialog.
 * Assigning ChosenContact redraws the icon, label and button text, but only a pick made in the
 * dialog raises OnChosenContactChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Outlook2CRM.Common;
using Microsoft.Office.Interop.Outlook;

namespace Outlook2CRMPlugin.Controls
{
    /// <summary>
    /// Interaction logic for SMVPOTContactChosen.xaml
    /// </summary>
	public partial class SMVPOTContactChosen : UserControl
	{
        #region Delegates
        public delegate void ChosenContactChanged(SMVPOTContactChosen Sender, SMVPOTContact NewContact);
        #endregion
        #region Events
        public event ChosenContactChanged OnChosenContactChanged;
        #endregion

        #region Properties
        /// <summary>
        /// OutlookEmail sets this. When it is present, the mail is passed to the lookup dialog.
        /// </summary>
        public MailItem Email { get; set; }
        private SMVPOTContact _chosenContact;
        public SMVPOTContact ChosenContact 
        {
            get
            {
                return _chosenContact;
            }
            set
            {
                _chosenContact = value;
                RefreshLayout();
            }
        }
        #endregion
    
        public SMVPOTContactChosen()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Without a contact, a warning icon from the plugin's resources takes the place of the
        /// contact's icon.
        /// </summary>
        public void RefreshLayout()
        {
            if (ChosenContact != null)
            {
                imgIcon.Source = ChosenContact.Icon;
                lblContact.Text = ChosenContact.Firstname + " " + ChosenContact.Lastname + " / " + ChosenContact.CompanyName;
                cmdPick.Text = "Skift";
            }
            else
            {
                imgIcon.Source = new BitmapImage(new System.Uri("pack://application:,,,/Outlook2CRMPlugin;component/Images/warning.png"));
                lblContact.Text = "Ingen kontaktperson valgt";
                cmdPick.Text = "Vælg";
            }
        }

        /// <summary>
        /// The dialog is modal. Only a search that returns exactly one contact replaces the current
        /// choice, so cancelling, or getting zero or several results, keeps the previous contact.
        /// </summary>
        private void cmdPick_Click(object sender, EventArgs e)
        {
            List<MailItem> mails = new List<MailItem>();
            if (Email != null)
                mails.Add(Email);

            frmLookupContact form;
            if (mails.Count > 0)
                form = new frmLookupContact(mails.ToArray());
            else
                form = new frmLookupContact();

            form.ShowDialog();

            if (form.SearchResult != null && form.SearchResult.Count == 1)
            {
                ChosenContact = form.SearchResult[0];
                if (OnChosenContactChanged != null)
                    OnChosenContactChanged(this, ChosenContact);
            }

            // This redraws even when nothing was chosen; the ChosenContact setter has already
            // redrawn after a successful pick.
            RefreshLayout();
        }
	}
}
