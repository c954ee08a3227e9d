/*
 * Collects addresses from the given mail items and searches the CRM for matching contacts. For an
 * item whose parent folder has the same name as its sent-items folder, the recipients' addresses
 * are used; for any other item, the sender's. The addresses are deduplicated and joined with
 * spaces into the search box. The search runs on a background thread, and OnSearchCompleted
 * refills CRMContacts on the UI thread. Transfer copies the selected contacts into SearchResult
 * and closes, so SearchResult stays null when the window is cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Office.Interop.Outlook;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Outlook2CRM.Common;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// Interaction logic for frmLookupContact.xaml
    /// </summary>

    public partial class frmLookupContact : Window
    {
        #region Properties

        public List<SMVPOTContact> SearchResult{ get; set; }
        /// <summary>
        /// The collection is cleared and refilled in place, never replaced, so anything holding
        /// CRMContacts sees each new result.
        /// </summary>
        private ObservableCollection<SMVPOTContact> _CRMContacts = new ObservableCollection<SMVPOTContact>();
        public ObservableCollection<SMVPOTContact> CRMContacts { get { return _CRMContacts; } }
        public MailItem[] MailItems{ get; set; }

        #endregion

        #region Constructors

        public frmLookupContact()
        {
            InitializeComponent();
            Title += Settings.GetSetting("database") == "live" ? "" : Settings.GetSetting("database") == "debug" ? " (Debug)" : " (Sandkasse)";
        }
        public frmLookupContact(MailItem[] mailItems)
        {
            InitializeComponent();

            MailItems = mailItems;

            List<string> emailsTemp = new List<string>();

            foreach (MailItem mailItem in MailItems)
            {
                var parentFolder = mailItem.Parent as Folder;

                // Folders are matched by name only, so a different folder with the same name is
                // also treated as sent items.
                if (mailItem.SaveSentMessageFolder.Name == parentFolder.Name)
                {
                    foreach (Recipient r in mailItem.Recipients)
                        emailsTemp.Add(r.Address);
                }

                else
                    emailsTemp.Add(mailItem.Sender.Address);
            }
            
            emailsTemp = emailsTemp.Distinct().ToList();

            string emails = "";

            foreach (string email in emailsTemp)
            {
                emails += email + " ";               
            }
            emails = emails.Trim();
            txtEmails.Text = emails;
            Title += Settings.GetSetting("database") == "live" ? "" : Settings.GetSetting("database") == "debug" ? " (Debug)" : " (Sandkasse)";

            // The search starts automatically only when the text is longer than one character.
            if (txtEmails.Text.Length > 1)
                cmdSearch_Click(null, null);

        }

        #endregion

        #region Search

        private void cmdSearch_Click(object sender, EventArgs e)
        {
            ctrlBusy.ShowBusy();

            string emails = txtEmails.Text;

            // The text is read into a local on the UI thread because the search thread cannot
            // touch the text box.
            Thread searchThread = new Thread(() => { Search(emails); });
            searchThread.Start();
        }

        private void Search(string emails)
        {
            CRMService service = new CRMService();

            List<SMVPOTContact> searchResult = null;

            // On an exception searchResult stays null, and OnSearchCompleted clears the list and
            // tells the user that the search failed.
            try
            {
                // Any exception from the service, including a network failure, leaves searchResult
                // null.
                searchResult = service.SearchForCompanies(emails);
            }
            catch(System.Exception)
            {
            }

            OnSearchCompleted(searchResult);
        }

        private void OnSearchCompleted(List<SMVPOTContact> result)
        {
            // Check thread
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke hands the result to the UI thread and runs this method again there, where
                // CheckAccess passes.
                this.Dispatcher.Invoke(new Action(() => { OnSearchCompleted(result); }));
            }
            else
            {
                // Clear contacts
                CRMContacts.Clear();

                // Add all contacts
                if (result != null)
                {
                    // Added through the backing field, which is the same collection that
                    // CRMContacts returns.
                    foreach (SMVPOTContact c in result)
                        _CRMContacts.Add(c);

                    // Select first contact
                    if (lstSearchResults.Items.Count > 0)
                        lstSearchResults.SelectedIndex = 0;
                }
                else
                    Shared.Alert("Fejl!", "Det var ikke muligt at søge efter kontaktpersoner i CRM Systemet.\r\n\r\nPrøv venligst igen!", MessageBoxImage.Exclamation);

                // The busy indicator is hidden after both a success and a failure.
                ctrlBusy.HideBusy();
            }
        }

        #endregion

        #region Events

        
        private void cmdTransfer_Click(object sender, EventArgs e)
        {
            // Make sure there is a contact selected
            if (lstSearchResults.SelectedItems.Count > 0)
            {
                // A new list is built on each transfer, holding every selected contact, not only
                // the first.
                SearchResult = new List<SMVPOTContact>();
                foreach (SMVPOTContact contact in lstSearchResults.SelectedItems)
                {
                    SearchResult.Add(contact);
                }

                Close();
            }
            else Shared.Alert("Vælg kontaktperson", "Vælg en kontaktperson for at fortsætte!", MessageBoxImage.Information);
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void lstSearchResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click behaves like the transfer button, including the alert when nothing is
            // selected.
            cmdTransfer_Click(null, null);
        }


        private void txtEmails_OnEnterPressed(object sender, EventArgs e)
        {
            // Return in the box can trigger a search through this handler and through
            // txtEMails_KeyDown, depending on which events the markup wires.
            cmdSearch_Click(null, null);
        }
        private void txtEMails_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cmdSearch_Click(null, null);
            }
        }

        #endregion
    }
}
