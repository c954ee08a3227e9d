/*
 * Runs the plug-in outside Outlook. It puts two mails into the active explorer's selection, builds
 * nine ribbon groups of three hidden buttons each, and lets Plugin.Initialize claim buttons from
 * them. It then uses reflection to print every RibbonGroup property of ControlContainers, with
 * each button's visibility and label.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Outlook2CRM.Common;

namespace PluginExample
{
    /// <summary>
    /// Does the add-in's part: builds the ribbon groups with hidden buttons, hands them with
    /// Outlook's application to the plug-in and prints each group's buttons.
    /// </summary>
    static class Program
    {
        static RibbonGroup Group()
        {
            RibbonGroup group = new RibbonGroup();
            for (int i = 0; i < 3; i++)
                group.Items.Add(new RibbonButton());
            return group;
        }

        static void Main()
        {
            Application outlook = new Application();
            Folder inbox = new Folder { Name = "Indbakke" };
            foreach (string sender in new[] { "jens@hansen-maskiner.example", "mette@jensendesign.example" })
            {
                outlook.ActiveExplorer().Selection.Add(new MailItem { Subject = "Tilbud fra " + sender, Parent = inbox, SaveSentMessageFolder = new Folder { Name = "Sendt post" }, Sender = new AddressEntry { Address = sender } });
            }

            // Every argument is a fresh Group() call, so no two properties share one list of
            // buttons.
            ControlContainers containers = new ControlContainers(Group(), Group(), Group(), Group(), Group(), Group(), Group(), Group(), Group());
            OutlookPlugin plugin = new Outlook2CRMPlugin.Plugin();
            plugin.Initialize(containers, outlook);

            foreach (PropertyInfo property in typeof(ControlContainers).GetProperties().Where(p => p.PropertyType == typeof(RibbonGroup)))
            {
                Console.WriteLine(property.Name + ":");
                // The foreach casts each item to RibbonButton. That works because Group adds
                // nothing else; any other control in a group would throw InvalidCastException.
                foreach (RibbonButton button in ((RibbonGroup)property.GetValue(containers)).Items)
                    Console.WriteLine("  " + (button.Visible ? "synlig  " : "skjult  ") + button.Label);
            }
        }
    }
}
