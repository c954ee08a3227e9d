/*
 * Shows one Outlook mail's subject next to a contact picker and sharing controls, and when built
 * with a mail, looks up a matching CRM contact in the background. The constructor collects
 * addresses from the mail, a worker thread queries CRMService, and OnSearchCompleted returns to
 * the UI thread to apply the first match, unlock the picker and raise OnLoaded. IsLoaded marks
 * that this lookup, or the case with no mail, has finished. Kill fades and collapses the control
 * and raises OnKilled once the collapse ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Office.Interop.Outlook;
using System.Threading;
using Outlook2CRM.Common;

namespace Outlook2CRMPlugin.Controls
{
    /// <summary>
    /// Interaction logic for OutlookEmail.xaml
    /// </summary>
	public partial class OutlookEmail : UserControl
	{		
        #region Delegates

        public delegate void Killed(OutlookEmail Sender);
        public delegate void Loaded(OutlookEmail Sender);

        #endregion
        #region Events

        public event Killed OnKilled;
        public event Loaded OnLoaded;

        #endregion

        #region Properties

        private MailItem _Email;
        /// <summary>
        /// Setting the mail also hands it to the contact picker, which passes it on to its lookup
        /// dialog, and refreshes the subject text.
        /// </summary>
        public MailItem Email 
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
                ctrlContactChosen.Email = value;
                RefreshLayout();
            }
        }

        private bool _IsSharingEnabled = true;
        public bool IsSharingEnabled 
        {
            get
            {
                return _IsSharingEnabled;
            }
            set
            {
                _IsSharingEnabled = value;
                RefreshLayout();
            }
        }

        /// <summary>
        /// Becomes true only once the default-contact lookup has finished, or at once when there is
        /// no mail to look up.
        /// </summary>
        public bool IsLoaded { get; set; }
        public bool IsKilled { get; set; }
        #endregion

        #region Constructors

        public OutlookEmail()
		{
			this.InitializeComponent();
            IsLoaded = true;
            if (OnLoaded != null)
                OnLoaded(this);
        }

        /// <summary>
        /// With a mail, the pick button stays disabled and IsLoaded stays false until the
        /// background search reports back; without one, the control counts as loaded immediately.
        /// </summary>
        public OutlookEmail(MailItem email)
        {
            this.InitializeComponent();

            Email = email;
            ctrlContactChosen.Email = email;
            RefreshLayout();

            if (Email != null)
            {
                ctrlContactChosen.cmdPick.Enabled = false;
                LookupDefaultContact();
            }
            else
            {
                IsLoaded = true;

                if (OnLoaded != null)
                    OnLoaded(this);
            }
            
        }

        #endregion

        /// <summary>
        /// A null mail shows an empty subject. Only the sharing label and selector are set here;
        /// lblNoDelingForEW is left as it is.
        /// </summary>
        public void RefreshLayout()
        {
            txtSubject.Text = Email != null ? Email.Subject : String.Empty;
            lblDeling.Visibility = IsSharingEnabled ? Visibility.Visible : Visibility.Collapsed;
            ctrlSharing.Visibility = IsSharingEnabled ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Early-warning contacts hide the sharing controls and show lblNoDelingForEW instead. A
        /// null contact restores sharing as far as IsSharingEnabled allows.
        /// </summary>
        private void ctrlContactChosen_OnChosenContactChanged(Outlook2CRMPlugin.Controls.SMVPOTContactChosen Sender, Outlook2CRM.Common.SMVPOTContact NewContact)
        {
            if (NewContact != null && NewContact.IsEarlyWarning)
            {
                lblNoDelingForEW.Visibility = Visibility.Visible;
                lblDeling.Visibility = Visibility.Collapsed;
                ctrlSharing.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblNoDelingForEW.Visibility = Visibility.Collapsed;
                lblDeling.Visibility = IsSharingEnabled ? Visibility.Visible : Visibility.Collapsed;
                ctrlSharing.Visibility = IsSharingEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A mail whose parent folder has the same name as its sent-items folder is treated as
        /// outgoing, so its recipients are searched; otherwise the sender is. Duplicates are
        /// dropped and the addresses joined with spaces, so a@x and b@y become "a@x b@y" once Trim
        /// removes the trailing space.
        /// </summary>
        private void LookupDefaultContact()
        {
            ctrlBusy.ShowBusy();
            string emails = "";
            List<String> Emails = new List<string>();
            Folder parent = Email.Parent as Folder;
            if (Email.SaveSentMessageFolder.Name == parent.Name)
            {
                foreach (Recipient recipient in Email.Recipients)
                    Emails.Add(recipient.Address);
            }
            else
                Emails.Add(Email.Sender.Address);

            Emails = Emails.Distinct().ToList();
            foreach (String email in Emails)
            {
                emails += email + " ";
            }

            emails = emails.Trim();
            // The CRM query runs on its own thread so the UI stays responsive while ctrlBusy is
            // shown.
            Thread searchThread = new Thread(() => 
            {
                Search(emails);
            });
            searchThread.Start();
        }

        private void Search(String emails)
        {
            // A failed query leaves Result null, which OnSearchCompleted treats like no match, so
            // the control still finishes loading.
            Outlook2CRMPlugin.CRMService service = new CRMService();
            List<SMVPOTContact> Result = null;
            try
            {
                Result = service.SearchForCompanies(emails);
            }
            catch (System.Exception)
            {
                //Offline?
            }
            OnSearchCompleted(Result);
        }

        private void OnSearchCompleted(List<SMVPOTContact> result)
        {
            // This method is called from the search thread, so it calls itself again on the UI
            // thread. Invoke blocks the worker until that UI work is done.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() =>
                {
                    OnSearchCompleted(result);
                }));
                return;
            }

            // With three matches, the first is chosen and the warning shows the count 3. With one
            // match the label is collapsed. With no match, the current contact stays unchanged.
            if (result != null && result.Count > 0)
            {
                // Setting ChosenContact does not raise OnChosenContactChanged, so the
                // early-warning layout of a manual pick is applied here directly.
                ctrlContactChosen.ChosenContact = result[0];
                ctrlContactChosen_OnChosenContactChanged(ctrlContactChosen, result[0]);
                this.ctrlContactChosen.lblMultipleMatchesWarning.Text = "OBS! " + result.Count + " matches i CRM Systemet";
                this.ctrlContactChosen.lblMultipleMatchesWarning.Visibility = result.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            ctrlBusy.HideBusy();
            this.ctrlContactChosen.cmdPick.Enabled = true;
            IsLoaded = true;

            if (OnLoaded != null)
                OnLoaded(this);
        }

        public void Kill()
        {
            // IsKilled makes repeated calls do nothing, so the animations start, and OnKilled
            // fires, at most once.
            if (IsKilled)
                return;

            IsKilled = true;

            // Opacity reaches zero after 250 ms, while height shrinks from the current rendered
            // height over 350 ms. OnKilled therefore fires after both animations have finished.
            DoubleAnimation animOpacity = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(250)));
            DoubleAnimation animHeight = new DoubleAnimation(this.ActualHeight, 0, new Duration(TimeSpan.FromMilliseconds(350)));
            animHeight.Completed += delegate(object sender, EventArgs e)
            {
                if (OnKilled != null)
                    OnKilled(this);
            };
            this.BeginAnimation(UserControl.OpacityProperty, animOpacity);
            this.BeginAnimation(UserControl.HeightProperty, animHeight);
        }
	}
}
