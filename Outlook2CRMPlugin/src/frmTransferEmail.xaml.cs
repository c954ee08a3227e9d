/*
 * Sends one or more Outlook mail items to the CRM service as notes on contacts picked per email.
 * The sharing level is chosen per email or once for all of them. A single email is shown alone in
 * gridTransferContent, while several go into pnlEmails, and Transfer unlocks only when every email
 * control reports loaded. Several emails are sent one at a time: _TransferNext starts a worker for
 * the email at currentTransferIndex, and EmailTransferred returns to the UI thread, kills the
 * control on success and continues once it is killed. At the end, killed controls are removed so
 * only failed emails remain for a retry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Threading;
using System.IO;
using Button = Outlook2CRMPlugin.Controls.Button;
using Outlook2CRMPlugin.ESCRM;
using Outlook2CRM.Common;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// Interaction logic for frmTransferEmail.xaml
    /// </summary>
    public partial class frmTransferEmail : Window
    {
        public Microsoft.Office.Interop.Outlook.MailItem[] Emails { get; set; }
        /// <summary>
        /// Index into pnlEmails of the email being sent. It is shared by _TransferNext,
        /// EmailTransferred and the progress animation. BeginTransfer resets it to -1 so the first
        /// step reads index 0.
        /// </summary>
        private int currentTransferIndex = 0;

        public frmTransferEmail()
        {
            InitializeComponent();
            this.Title = this.Title + (Outlook2CRMPlugin.Settings.GetSetting("database") == "live" ? "" : (Outlook2CRMPlugin.Settings.GetSetting("database") == "debug" ? " (Debug)" : " (Sandkasse)"));
        }

        public frmTransferEmail(Microsoft.Office.Interop.Outlook.MailItem[] emails)
        {
            // An empty array reaches the single-email branch and fails at emails[0].
            this.Emails = emails;
            InitializeComponent();

            if (emails.Length > 1)
            {
                int i = 0;
                foreach (Microsoft.Office.Interop.Outlook.MailItem o in emails)
                {
                    i++;
                    Controls.OutlookEmail m = new Controls.OutlookEmail(o);

                    m.OnLoaded += OnEmailLoaded;

                    // The first control drops its frame border, and every even-numbered one (2nd,
                    // 4th, ...) gets a grey background to alternate rows.
                    if (i == 1)
                        m.bdrFrame.BorderThickness = new Thickness(0);

                    if (i % 2 == 0)
                        m.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));

                    this.pnlEmails.Children.Add(m);
                }
                // Only an empty database setting adds the sandbox wording here, whereas the title
                // suffix treats every value other than live and debug as sandbox.
                lblDescription.Text = "Nedenstående emails vil blive overført til " + (Outlook2CRMPlugin.Settings.GetSetting("database") == "" ? "Sandkassen i " : "") + "CRM Systemet som en note på de valgte kontaktpersoner.";
            }
            else
            {
                this.Title = "Overfør email til ESCRM";
                // lblTitle takes the fixed title before the database suffix is appended below, so
                // only the window title carries the suffix.
                lblTitle.Text = this.Title;
                lblDescription.Text = "Nedenstående email vil blive overført til " + (Outlook2CRMPlugin.Settings.GetSetting("database") == "" ? "Sandkassen i " : "") + "CRM Systemet som en note på den valgte kontaktperson.";

                Controls.OutlookEmail m = new Controls.OutlookEmail(emails[0]);
                m.OnLoaded += OnEmailLoaded;
                m.bdrFrame.BorderThickness = new Thickness(0);
                // pnlEmails stays empty in this mode, which Window_Loaded relies on to pick the
                // single-email layout.
                this.scrollEmails.Visibility = Visibility.Collapsed;
                this.gridTransferContent.Children.Add(m);
            }

            this.Title = this.Title + (Outlook2CRMPlugin.Settings.GetSetting("database") == "live" ? "" : (Outlook2CRMPlugin.Settings.GetSetting("database") == "debug" ? " (Debug)" : " (Sandkasse)"));
        }

        #region EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // pnlEmails is empty for a single email, so this switches to a fixed-size layout. It
            // also hides the shared-sharing options, which only apply to several emails.
            if (pnlEmails.Children.Count < 2)
            {
                bdrItems.BorderBrush = Brushes.White;
                this.scrollEmails.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                this.ResizeMode = System.Windows.ResizeMode.NoResize;
                this.cbSameSharingForAll.Visibility = Visibility.Collapsed;
                this.gridDefaultSharing.Visibility = Visibility.Collapsed;
                this.SizeToContent = System.Windows.SizeToContent.Height;
            }

            lblEarlyWarningSharingWarning.Visibility = Shared.UserInfo.EarlyWarningAccess == true ? Visibility.Visible : Visibility.Collapsed;
        }

        #region LITTLE PROGRESSBAR

        private void OnEmailLoaded(Controls.OutlookEmail Sender)
        {
            // In multi mode every control's callback rechecks all controls, so whichever email
            // finishes loading last enables the button.
            if (Emails.Length == 1)
                this.cmdTransfer.Enabled = true;
            else
            {
                foreach (Controls.OutlookEmail em in pnlEmails.Children)
                {
                    if (em.IsLoaded == false) return;
                }

                this.cmdTransfer.Enabled = true;
            }
        }

        #endregion LITTLE PROGRESSBAR

        #region COMMON SHARING

        private void cbSameSharingForAll_Checked(object sender, RoutedEventArgs e)
        {
            SetSharedSharing();
        }

        private void cbSameSharingForAll_Unchecked(object sender, RoutedEventArgs e)
        {
            SetSharedSharing();
        }

        /// <summary>
        /// Ticking the box enables the common selector and disables every per-email selector, and
        /// unticking reverses this. GetSharingLevel reads the same checkbox to decide which
        /// selector supplies the sharing.
        /// </summary>
        public void SetSharedSharing()
        {
            Boolean Checked = this.cbSameSharingForAll.IsChecked.Value;

            this.ctrlDefaultSharing.IsEnabled = Checked;

            foreach (Controls.OutlookEmail o in pnlEmails.Children)
            {
                o.IsSharingEnabled = !Checked;
            }
        }

        #endregion COMMON SHARING

        #endregion EVENTS

        #region COMMON EVENTS

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void cmdTransfer_Click(object sender, EventArgs e)
        {
            if (Emails.Length == 1)
            {
                Controls.OutlookEmail m = this.gridTransferContent.Children[this.gridTransferContent.Children.Count - 1] as Controls.OutlookEmail;

                if (m.ctrlContactChosen.ChosenContact == null)
                {
                    Shared.Alert("Vælg kontaktperson!", "Der skal vælges en kontaktperson i CRM Systemet, før emailen kan overføres!", MessageBoxImage.Exclamation);
                    return;
                }
                else
                    BeginTransfer();
            }
            else
            {
                // Example: with five emails and two lacking a contact, the user is asked to
                // confirm with 2 missing and 3 to send. If none of the five has a contact, the
                // user is only warned. If all five have contacts, the transfer starts at once.
                // With no controls both counts are zero and nothing happens.
                Int32 numberOfEmptyContacts = 0;
                Int32 numberOfNonEmptyContacts = 0;

                foreach (Controls.OutlookEmail em in pnlEmails.Children)
                {
                    if (em.ctrlContactChosen.ChosenContact == null)
                        numberOfEmptyContacts++;
                    else
                        numberOfNonEmptyContacts++;
                }

                if (numberOfEmptyContacts > 0 && numberOfNonEmptyContacts > 0)
                {
                    if (Shared.Confirm("Emails mangler kontaktpersoner!", String.Format("{0} emails mangler at få markeret en CRM kontaktperson!\r\n\r\nVil du fortsætte med at overføre de {1} emails, med korrekt kontaktperson og ignorere de emails som mangler?", numberOfEmptyContacts, numberOfNonEmptyContacts)))
                    {
                        BeginTransfer();
                    }
                }
                else if (numberOfEmptyContacts > 0 && numberOfNonEmptyContacts == 0)
                {
                    Shared.Alert("Vælg kontaktpersoner!", "Der skal vælges kontaktpersoner i CRM Systemet til hver markeret, før emailsne kan overføres!", MessageBoxImage.Exclamation);
                }
                else if (numberOfEmptyContacts == 0 && numberOfNonEmptyContacts > 0)
                {
                    BeginTransfer();
                }
            }
        }

        public void BeginTransfer()
        {
            try
            {
                this.pbProgress.Value = 0.00;
                this.pbProgress.SmallChange = 1.00;
                this.pbProgress.LargeChange = 1.00;

                // The whole window stays disabled until a transfer path re-enables it or closes
                // it.
                this.IsEnabled = false;

                if (Emails.Length == 1)
                {
                    this.pbProgress.Minimum = 0.00;
                    this.pbProgress.Maximum = 1.00;
                    this.bdrProgress.Visibility = Visibility.Visible;

                    Controls.OutlookEmail m = this.gridTransferContent.Children[this.gridTransferContent.Children.Count - 1] as Controls.OutlookEmail;

                    // Subject, contact, file data and sharing are read here on the UI thread
                    // because the worker thread only receives these values, not the controls.
                    String Subject = m.txtSubject.Text;
                    SMVPOTContact Contact = m.ctrlContactChosen.ChosenContact;
                    Byte[] data = ConvertEmailToByteArray(m);
                    Outlook2CRMPlugin.ESCRM.FileSharingLevel SharingLevel = Outlook2CRMPlugin.ESCRM.FileSharingLevel.MyOrganisation;
                    Int32[] SharedWith = GetSharingLevel(m, out SharingLevel);

                    Thread t = new Thread(delegate()
                    {
                        _TransferSingleEmail(Contact, Subject, data, SharingLevel, SharedWith);
                    });
                    t.Start();

                    return;
                }
                else
                {
                    this.pbProgress.Minimum = 0.00;
                    // Maximum is count minus one because the bar animates to the index of each
                    // finished email. With four emails it reaches 3, which is full, after the last
                    // one.
                    this.pbProgress.Maximum = this.pnlEmails.Children.Count - 1;
                    this.bdrProgress.Visibility = Visibility.Visible;

                    // Set to -1 so the increment at the start of _TransferNext yields 0.
                    currentTransferIndex = -1;
                    _TransferNext();
                }
            }
            catch (Exception exp)
            {
                // Only failures in the synchronous part land here, such as saving the email to a
                // file. The service call on the worker thread reports through its own callback
                // instead.
                this.bdrProgress.Visibility = Visibility.Collapsed;
                this.IsEnabled = true;
                Shared.Alert("Fejl ifbm. overførsel", String.Format("Der opstod en fejl ifbm. overførsel til ESCRM.\n\nFejlbesked: {0}", exp.Message), MessageBoxImage.Exclamation);
            }
        }

        private void _TransferNext()
        {
            currentTransferIndex++;

            // Indlæs kun de resterende..
            if (currentTransferIndex < this.pnlEmails.Children.Count)
            {
                // Indexing by currentTransferIndex works because sent controls are only killed,
                // not removed, until every email has been tried.
                Controls.OutlookEmail m = this.pnlEmails.Children[currentTransferIndex] as Controls.OutlookEmail;

                String Subject = m.txtSubject.Text;
                SMVPOTContact Contact = m.ctrlContactChosen.ChosenContact;
                Byte[] data = ConvertEmailToByteArray(m);
                Outlook2CRMPlugin.ESCRM.FileSharingLevel SharingLevel = Outlook2CRMPlugin.ESCRM.FileSharingLevel.MyOrganisation;
                Int32[] SharedWith = GetSharingLevel(m, out SharingLevel);

                // One worker thread per email. The next one starts only after EmailTransferred has
                // handled this one, so sends never overlap.
                Thread t = new Thread(delegate()
                {
                    _DoTransfer(Contact, Subject, data, SharingLevel, SharedWith);
                });
                t.Start();
            }
            else
            {
                // Walks backwards so RemoveAt does not shift controls not yet checked. The
                // controls that remain are the emails whose send failed.
                for (Int32 i = this.pnlEmails.Children.Count - 1; i >= 0; i--)
                {
                    Controls.OutlookEmail em = this.pnlEmails.Children[i] as Controls.OutlookEmail;

                    if (em.IsKilled == true)
                        this.pnlEmails.Children.RemoveAt(i);
                }

                // If every email was sent, the window closes. Otherwise it is re-enabled with only
                // the failed emails left, and another Transfer starts them again from index 0.
                if (this.pnlEmails.Children.Count == 0)
                    Close();
                else
                {
                    this.bdrProgress.Visibility = Visibility.Collapsed;
                    this.IsEnabled = true;
                    Shared.Alert(this.pnlEmails.Children.Count + " emails(s) blev ikke overført!", "Der er " + this.pnlEmails.Children.Count + " email(s), som ikke blev overført til CRM Systemet!\r\n\r\nPrøv venligst igen!", MessageBoxImage.Exclamation);
                }
            }
        }

        private void _DoTransfer(SMVPOTContact ChosenContact, String Subject, Byte[] FileData, Outlook2CRMPlugin.ESCRM.FileSharingLevel SharingLevel, Int32[] SharedWithOrganisations)
        {
            try
            {
                // Runs on the worker thread with a new service client per email. Success and
                // failure both go to EmailTransferred, so the sequence continues either way.
                CRMService service = new CRMService();
                service.TransferEmailToContact(ChosenContact, Subject, FileData, SharingLevel, SharedWithOrganisations);
                EmailTransferred(null);
            }
            catch (Exception exp)
            {
                EmailTransferred(exp);
            }
        }

        private void EmailTransferred(Exception exp)
        {
            // Re-enters itself on the UI thread through Dispatcher.Invoke, which blocks the worker
            // thread until handling finishes.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    EmailTransferred(exp);
                }));
            }
            else
            {
                // The bar animates to the finished index whether or not the send succeeded.
                this.pbProgress.BeginAnimation(ProgressBar.ValueProperty, new DoubleAnimation(currentTransferIndex, new Duration(TimeSpan.FromMilliseconds(250))));

                if (exp == null)
                {
                    Controls.OutlookEmail em = this.pnlEmails.Children[currentTransferIndex] as Controls.OutlookEmail;
                    // The handler is attached before Kill so the next transfer starts once the
                    // control reports being killed, even if Kill raises the event immediately.
                    em.OnKilled += new Controls.OutlookEmail.Killed(delegate(Controls.OutlookEmail sender)
                    {
                        _TransferNext();
                    });
                    em.Kill();
                }
                else
                {
                    // A failed email is not killed, so it stays in the panel and counts in the
                    // final report.
                    _TransferNext();
                }
            }
        }

        private void _TransferSingleEmail(SMVPOTContact ChosenContact, String Subject, Byte[] FileData, Outlook2CRMPlugin.ESCRM.FileSharingLevel SharingLevel, Int32[] SharedWithOrganisations)
        {
            try
            {
                CRMService service = new CRMService();
                service.TransferEmailToContact(ChosenContact, Subject, FileData, SharingLevel, SharedWithOrganisations);
                SingleEmailTransferred(null);
            }
            catch (Exception exp)
            {
                SingleEmailTransferred(exp);
            }
        }

        private void SingleEmailTransferred(Exception exp)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    SingleEmailTransferred(exp);
                }));
            }
            else
            {
                // Success closes the window. Failure keeps it open with the same email so it can
                // be tried again.
                if (exp == null)
                    Close();
                else
                {
                    this.bdrProgress.Visibility = Visibility.Collapsed;

                    Shared.Alert("Kunne ikke overføre email!", "Det var ikke muligt at overføre den valgte email til CRM Systemet!\r\n\r\nPrøv venligst igen!", MessageBoxImage.Hand);
                    this.IsEnabled = true;
                }
            }
        }

        private Byte[] ConvertEmailToByteArray(Controls.OutlookEmail om)
        {
            // The bytes come from the file written by the mail item's SaveAs under the local
            // application data folder. A fresh GUID file name keeps these temporary files from
            // colliding.
            String msgPath = String.Format("{0}\\Outlook2CRM\\Temp", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Directory.CreateDirectory(msgPath);

            String fileName = String.Format("{0}.msg", Guid.NewGuid().ToString());
            FileInfo fi = new FileInfo(String.Format("{0}\\{1}", msgPath, fileName));

            om.Email.SaveAs(fi.FullName);

            // The whole file is read into memory and then deleted, so no temporary copy is left
            // after a normal run.
            FileStream fs = fi.OpenRead();
            Byte[] data = new Byte[fs.Length];
            fs.Read(data, 0, (Int32)fs.Length);
            fs.Close();
            fs.Dispose();
            fi.Delete();

            return data;
        }

        #region NEW SHARING METHOD

        /// <summary>
        /// Returns organisation Ids only for the all-organisations level. For only-me and
        /// my-organisation it returns null, with the level passed back in the out parameter. The
        /// common selector is used whenever the checkbox is ticked.
        /// </summary>
        private Int32[] GetSharingLevel(Controls.OutlookEmail om, out Outlook2CRMPlugin.ESCRM.FileSharingLevel SharingLevel)
        {
            Controls.SharingSelector ctrl = null;

            if (this.cbSameSharingForAll.IsChecked == true)
            {
                ctrl = ctrlDefaultSharing;
            }
            else
                ctrl = om.ctrlSharing;

            // The radio buttons are tested in order, me then organisation. Any other state,
            // including none checked, falls through to All.
            if (ctrl.rdMe.IsChecked == true)
                SharingLevel = Outlook2CRMPlugin.ESCRM.FileSharingLevel.OnlMe;
            else if (ctrl.rdOrganisation.IsChecked == true)
                SharingLevel = Outlook2CRMPlugin.ESCRM.FileSharingLevel.MyOrganisation;
            else
            {
                SharingLevel = Outlook2CRMPlugin.ESCRM.FileSharingLevel.All;
                return ctrl.GetSharedWith().ToArray();
            }

            return null;
        }

        #endregion NEW SHARING METHOD

        #endregion COMMON EVENTS
    }
}
