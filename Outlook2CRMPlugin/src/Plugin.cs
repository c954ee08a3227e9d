using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Office.Tools.Ribbon;
using Outlook2CRM.Common;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// The plug-in the add-in loads: it claims its ribbon buttons and opens the windows from them.
    /// </summary>
    public class Plugin : OutlookPlugin
    {
        #region Events

        public event EventHandler OutlookApplicationLost;

        #endregion

        #region Properties

        public ControlContainers Containers { get; set; }
        public Outlook.Application Application { get; set; }

        #endregion

        /// <summary>
        /// Arguments that are null leave what a host set through the properties.
        /// </summary>
        public void Initialize(ControlContainers Controls, Outlook.Application application)
        {
            Containers = Controls ?? Containers;
            Application = application ?? Application;

            Claim(Containers.MailsGroup, "Overfør til CRM", TransferClick(() => Application.ActiveExplorer().Selection));
            Claim(Containers.MailsGroup, "Indstillinger", Settings_Click);
            Claim(Containers.MailReadGroup, "Overfør til CRM", TransferClick(() => new[] { Application.ActiveInspector().CurrentItem }));
        }

        #region Ribbon

        /// <summary>
        /// Takes the group's first hidden control, so the next plug-in gets the next one. A group
        /// with none left is skipped.
        /// </summary>
        private void Claim(RibbonGroup Group, String Label, EventHandler Click)
        {
            RibbonButton button = Containers.GetControl(Group) as RibbonButton;
            if (button == null)
                return;

            button.Label = Label;
            button.Visible = true;
            button.Click += Click;
        }

        /// <summary>
        /// Without Outlook's application nothing can be read, so the add-in is told and nothing
        /// else is done. Items that are not mails are passed over.
        /// </summary>
        private EventHandler TransferClick(Func<IEnumerable<object>> Items)
        {
            return delegate(object sender, EventArgs e)
            {
                if (Application == null)
                {
                    if (OutlookApplicationLost != null)
                        OutlookApplicationLost(this, EventArgs.Empty);
                    return;
                }

                TransferEmails(Items().OfType<Outlook.MailItem>().ToArray());
            };
        }

        #endregion

        #region Windows

        private void TransferEmails(Outlook.MailItem[] Mails)
        {
            if (Mails.Length == 0)
            {
                Shared.Alert("Vælg email!", "Vælg en eller flere emails, som skal overføres til CRM Systemet.", MessageBoxImage.Information);
                return;
            }

            if (Shared.OBNOVOUserId == null)
            {
                new frmLogin().ShowDialog();
                if (Shared.OBNOVOUserId == null)
                    return;
            }

            new frmTransferEmail(Mails).ShowDialog();
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            new frmConfiguration().ShowDialog();
        }

        #endregion
    }
}
