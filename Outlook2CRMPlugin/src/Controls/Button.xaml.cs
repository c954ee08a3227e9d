/*
 * A WPF user control that wraps an inner button and text block. Text and Enabled read and write
 * those two elements directly, and a click on the inner button is raised again as this control's
 * own Click, with the control as sender. Flashing starts or stops an endless opacity pulse on the
 * text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Outlook2CRMPlugin.Controls
{
    /// <summary>
    /// Interaction logic for Button.xaml
    /// </summary>
    public partial class Button : UserControl
    {
        #region Events

        public event EventHandler Click;

        #endregion

        #region Properties

        public String Text
        {
            get { return lblText.Text; }
            set { lblText.Text = value; }
        }

        public Boolean Enabled
        {
            get { return cmdButton.IsEnabled; }
            set { cmdButton.IsEnabled = value; }
        }

        private Boolean _Flashing;
        /// <summary>
        /// A flashing button pulses to show that it is the one to press.
        /// </summary>
        public Boolean Flashing
        {
            get
            {
                return _Flashing;
            }
            set
            {
                _Flashing = value;
                // The pulse fades the text's opacity from 1 to 0.5 in 500 ms and back, so one full
                // cycle takes a second. Passing null to BeginAnimation removes the running pulse.
                // By default BeginAnimation replaces any animation already on the property, so
                // setting true twice restarts the pulse instead of stacking a second one.
                DoubleAnimation pulse = new DoubleAnimation(1, 0.5, new Duration(TimeSpan.FromMilliseconds(500))) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
                lblText.BeginAnimation(UIElement.OpacityProperty, value ? pulse : null);
            }
        }

        #endregion

        public Button()
        {
            this.InitializeComponent();
        }

        private void cmdButton_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }
}
