/*
 * Integration tests that drive CRMService against the replacement SOAP service and check both its
 * results and the note files that service writes to disk. All of them share the static Shared
 * session and the registry setting "database", which is why parallel test runs are switched off
 * for the assembly. Each test sets the database first, and where it needs a session it logs in as
 * anna through LoggedIn. Notes are found by a subject made unique with a new GUID, so files left
 * by earlier runs never match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Outlook2CRM.Common;
using Outlook2CRMPlugin;
using Outlook2CRMPlugin.ESCRM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Outlook2CRM.Tests
{
    /// <summary>
    /// Runs against the replacement service in stubs/CRMService, which run-tests.sh starts.
    /// </summary>
    public class CRMServiceTests
    {
        /// <summary>
        /// The setting is written before CRMService is constructed. Login's result is stored in
        /// Shared.OBNOVOUserId, the session value the plug-in checks before it opens its transfer
        /// window.
        /// </summary>
        private static CRMService LoggedIn(string database)
        {
            Settings.SetSetting("database", database);
            CRMService service = new CRMService();
            Shared.OBNOVOUserId = service.Login("anna", "Forår2026");
            return service;
        }

        /// <summary>
        /// Reads every .xml file under &lt;temp&gt;/crmservice/&lt;database&gt;, the folder the
        /// service writes notes to, and keeps those whose Subject element equals the subject.
        /// Directory.GetFiles throws if that folder does not exist.
        /// </summary>
        private static XElement[] Notes(string database, string subject)
        {
            return Directory.GetFiles(Path.Combine(Path.GetTempPath(), "crmservice", database), "*.xml")
                .Select(XElement.Load).Where(n => (string)n.Element("Subject") == subject).ToArray();
        }

        [Fact]
        public void Login_RightPasswordGivesTheUserIdAndUserInfo_AWrongOneGivesNull()
        {
            Settings.SetSetting("database", "live");
            CRMService service = new CRMService();

            Assert.Equal("7f3c2a10-live-anna", service.Login("anna", "Forår2026"));
            Assert.Equal(2, Shared.UserInfo.OrganisationId);
            Assert.True(Shared.UserInfo.EarlyWarningAccess);
            // A wrong password is not an error here: Login gives null instead of throwing.
            Assert.Null(service.Login("anna", "forkert"));
        }

        [Fact]
        public void SearchForCompanies_FindsTheContactOfEachAddress_AndNothingForAnUnknownOne()
        {
            CRMService service = LoggedIn("live");

            // The upper-case JENS checks that matching ignores case. The two space-separated
            // addresses should find contacts 101 and 102. The ids are sorted before comparing
            // because the order of results is not part of the check.
            List<SMVPOTContact> found = service.SearchForCompanies("JENS@hansen-maskiner.example mette@jensendesign.example");

            Assert.Equal(new[] { 101, 102 }, found.Select(c => c.ContactId).OrderBy(id => id));
            Assert.Empty(service.SearchForCompanies("ukendt@ingen.example"));
        }

        [Fact]
        public void GetOrganisations_BuildsTheTreeDownToTheGrandchildren()
        {
            List<Organisation> organisations = LoggedIn("live").GetOrganisations();

            Assert.Equal(new[] { "Erhvervshus Midtjylland", "Erhvervshus Sjælland" }, organisations.Select(o => o.Name));
            Assert.Equal(new[] { "Væksthus Aarhus", "Væksthus Herning" }, organisations[0].ChildOrganisations.Select(o => o.Name));
            Assert.Equal("Iværksætterteam Aarhus", organisations[0].ChildOrganisations[0].ChildOrganisations.Single().Name);
            // The service leaves out the Children element for an organisation without any, so this
            // checks that CRMService turns that into an empty list and not null.
            Assert.Empty(organisations[1].ChildOrganisations);
        }

        [Fact]
        public void TransferEmailToContact_SharesWithThePickedOrganisations_ButNotForAnEarlyWarningContact()
        {
            CRMService service = LoggedIn("live");
            byte[] data = Encoding.UTF8.GetBytes("Subject: Tilbud");
            string subject = "Tilbud " + Guid.NewGuid();

            service.TransferEmailToContact(service.SearchForCompanies("jens@hansen-maskiner.example")[0], subject, data, FileSharingLevel.All, new[] { 2, 3 });
            // The contact found for this address is handled as an early-warning contact. The
            // checks below expect its note from SaveEmailMessageToEarlyWarningContact, with no
            // sharing level and no organisations, even though All and { 2 } were passed.
            service.TransferEmailToContact(service.SearchForCompanies("soren@nielsenbyg.example")[0], subject + " EW", data, FileSharingLevel.All, new[] { 2 });

            XElement note = Notes("live", subject).Single();
            Assert.Equal("101", (string)note.Attribute("ContactId"));
            Assert.Equal("All", (string)note.Element("SharingLevel"));
            Assert.Equal(new[] { "2", "3" }, note.Element("SharedWith").Elements().Select(i => i.Value));
            // FileData holds the mail bytes as base64, so decoding it must give back the original
            // bytes.
            Assert.Equal(data, Convert.FromBase64String((string)note.Element("FileData")));

            XElement earlyWarning = Notes("live", subject + " EW").Single();
            Assert.Equal("SaveEmailMessageToEarlyWarningContact", (string)earlyWarning.Attribute("Operation"));
            Assert.Null(earlyWarning.Element("SharingLevel"));
            Assert.Null(earlyWarning.Element("SharedWith"));
        }

        [Fact]
        public void TheDatabaseSettingChoosesTheLiveOrTheSandboxStore()
        {
            // "" stands for any value other than "live", and it is expected to use the sandbox
            // store. Each pass checks that the note appears in the chosen store and not in the
            // other one.
            foreach (string database in new[] { "live", "" })
            {
                CRMService service = LoggedIn(database);
                string subject = "Møde " + Guid.NewGuid();

                // OnlMe is passed with null for the organisations; the transfer must still produce
                // exactly one note.
                service.TransferEmailToContact(service.SearchForCompanies("jens@hansen-maskiner.example")[0], subject, new byte[] { 1 }, FileSharingLevel.OnlMe, null);

                Assert.Single(Notes(database == "live" ? "live" : "sandbox", subject));
                Assert.Empty(Notes(database == "live" ? "sandbox" : "live", subject));
            }
        }
    }
}
