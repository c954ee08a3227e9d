/*
 * Tests how Plugin.Initialize claims ribbon buttons. It takes hidden buttons in order from the
 * mails group and the mail read group, and it leaves visible buttons and surplus hidden ones
 * alone. When a group runs out, the remaining claims are skipped. When a transfer button is
 * clicked without an Outlook application, the plug-in raises OutlookApplicationLost.
 */
using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using Outlook2CRM.Common;
using Outlook2CRMPlugin;
using Xunit;

namespace Outlook2CRM.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Builds a group of the given number of buttons, all hidden, since Visible starts false.
        /// </summary>
        private static RibbonGroup Group(int hidden)
        {
            RibbonGroup group = new RibbonGroup();
            group.Items.AddRange(Enumerable.Range(0, hidden).Select(i => new RibbonButton()));
            return group;
        }

        [Fact]
        public void Initialize_ClaimsItsThreeButtons_AndLeavesTheNextHiddenOnesForTheNextPlugin()
        {
            ControlContainers containers = new ControlContainers { MailsGroup = Group(3), MailReadGroup = Group(2) };
            containers.MailsGroup.Items.Insert(0, new RibbonButton { Label = "Anden plug-in", Visible = true });

            new Plugin().Initialize(containers, new Microsoft.Office.Interop.Outlook.Application());

            // Index 0 belongs to another plug-in and stays as it was. Indexes 1 and 2 are claimed
            // for transfer and settings, and index 3 stays hidden, which is why GetControl returns
            // it next.
            Assert.Equal(new[] { "Anden plug-in", "Overfør til CRM", "Indstillinger", null }, containers.MailsGroup.Items.Cast<RibbonButton>().Select(b => b.Visible ? b.Label : null));
            Assert.Equal(new[] { "Overfør til CRM", null }, containers.MailReadGroup.Items.Cast<RibbonButton>().Select(b => b.Visible ? b.Label : null));
            Assert.Same(containers.MailsGroup.Items[3], containers.GetControl(containers.MailsGroup));
        }

        [Fact]
        public void Initialize_SkipsWhatAGroupHasNoHiddenControlLeftFor()
        {
            // With one hidden button, the transfer claim takes it and the settings claim finds
            // nothing. MailReadGroup is left null, so GetControl gives null and that claim is
            // skipped as well.
            ControlContainers containers = new ControlContainers { MailsGroup = Group(1) };

            new Plugin().Initialize(containers, new Microsoft.Office.Interop.Outlook.Application());

            Assert.Equal("Overfør til CRM", ((RibbonButton)containers.MailsGroup.Items.Single()).Label);
        }

        [Fact]
        public void ATransferClickWithoutOutlooksApplicationRaisesOutlookApplicationLost()
        {
            ControlContainers containers = new ControlContainers { MailsGroup = Group(2) };
            Plugin plugin = new Plugin();
            int lost = 0;
            plugin.OutlookApplicationLost += delegate { lost++; };
            // Passing null leaves Plugin.Application null, because Initialize only replaces it
            // with non-null arguments. Clicking the first mails button, the transfer one, must
            // raise the event exactly once instead of reading a selection.
            plugin.Initialize(containers, null);

            ((RibbonButton)containers.MailsGroup.Items[0]).PerformClick();

            Assert.Equal(1, lost);
        }
    }
}
