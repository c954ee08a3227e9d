/*
 * Wraps each call to the CRM SOAP service in a fresh client from CreateClient, and on any
 * exception aborts that client and rethrows, otherwise closes it. The "database" setting picks the
 * endpoint: "live" gives the production host, any other value the sandbox host, and "debug" with a
 * debugger attached a local plain-HTTP endpoint. Login stores the user info in Shared.UserInfo.
 * The other methods send Shared.OBNOVOUserId, so a login must have set that id first. Service
 * types are wrapped into the plugin's own types before they are returned.
 */
using System.Collections.Generic;
using Outlook2CRMPlugin.ESCRM;
using Outlook2CRM.Common;

namespace Outlook2CRMPlugin
{
    public class CRMService
    {

        #region Constructor

        public CRMService()
        {

        }

        #endregion

        #region Client Configuration

        // Sets up the service client for TransferData
        OutlookSoapClient CreateClient()
        {

            System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding(System.ServiceModel.BasicHttpSecurityMode.Transport);
            binding.ProxyAddress = null;
            binding.BypassProxyOnLocal = true;
            // Responses above 6,500,000 bytes are rejected by the binding.
            binding.MaxReceivedMessageSize = 6500000;

            string Url = "https://" + (Settings.GetSetting("database") == "live" ? "www" : "sandkasse") + ".crmservice.example/integration/Outlook2CRM.asmx";

            // Use local urls when debugging..
            if (System.Diagnostics.Debugger.IsAttached && Settings.GetSetting("database") == "debug")
            {
                // The debug case builds a new binding without transport security, so the plain
                // http URL below can be reached.
                binding = new System.ServiceModel.BasicHttpBinding(System.ServiceModel.BasicHttpSecurityMode.None);
                binding.ProxyAddress = null;
                binding.BypassProxyOnLocal = true;

                Url = "http://localhost:61950/integration/Outlook2CRM.asmx";
            }

            System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(Url);
            return new OutlookSoapClient(binding, address);
        }

        #endregion

        #region Login

        public string Login(string Username, string Password)
        {

            OutlookSoapClient wsClient = CreateClient();
            string response;
            try
            {
                // The returned string is the id that the later calls send; user info is fetched
                // only when it is non-empty.
                response = wsClient.Login(Username, Password);

                if (response != null && response != "")
                {
                    // get user info
                    Shared.UserInfo = wsClient.GetUserInfo(response);
                }
            }
            catch
            {
                // Abort is used instead of Close because closing a faulted WCF channel can itself
                // throw and hide the original exception.
                wsClient.Abort();
                throw;
            }

            wsClient.Close();

            // The response is returned as received, so an empty string reaches the caller
            // unchanged.
            return response;
        }
        
        #endregion

        /// <summary>
        /// The whole string is sent in one call; the lookup form passes its addresses separated by
        /// spaces.
        /// </summary>
        public List<SMVPOTContact> SearchForCompanies(string emails)
        {
            OutlookSoapClient wsClient = CreateClient();

            // Search for contacts
            List<Outlook_SMVPOTContact> res = new List<Outlook_SMVPOTContact>();
            try
            {
                res.AddRange(wsClient.GetContactsMatchingEmail(Shared.OBNOVOUserId, emails));
            }
            catch
            {
                wsClient.Abort();
                throw;
            }

            wsClient.Close();

            // The wrapping runs after the client is closed, so a failure here does not abort the
            // client.
            List<SMVPOTContact> resultSet = new List<SMVPOTContact>();
            foreach (var contact in res)
            {
                resultSet.Add(new SMVPOTContact(contact));
            }

            return resultSet;
           
        }

        public List<Organisation> GetOrganisations()
        {
            OutlookSoapClient wsClient = CreateClient();
            List<Organisation> returnList = new List<Organisation>();
            try
            {
                // Here the wrapping runs inside the try, so a failing Organisation constructor
                // also aborts the client.
                foreach (Outlook_Organisation org in wsClient.GetOrganisations(Shared.OBNOVOUserId))
                {
                    returnList.Add(new Organisation(org));
                }
            }
            catch
            {
                wsClient.Abort();
                throw;
            }
            wsClient.Close();
            return returnList;
        }

        public void TransferEmailToContact(SMVPOTContact ChosenContact, string Subject, byte[] FileData, FileSharingLevel SharingLevel, int[] SharedWithOrganisations)
        {
            OutlookSoapClient wsClient = CreateClient();

            try
            {
                // Early-warning contacts use a call that takes no sharing level or organisations,
                // so SharingLevel and SharedWithOrganisations are ignored for them.
                if (ChosenContact.IsEarlyWarning)
                    wsClient.SaveEmailMessageToEarlyWarningContact(Shared.OBNOVOUserId, ChosenContact.ContactId, Subject, FileData);
                else
                    wsClient.SaveEmailMessageToContactWithSharingLevel(Shared.OBNOVOUserId, ChosenContact.ContactId, Subject, SharingLevel, SharedWithOrganisations, FileData);
            }
            catch
            {
                wsClient.Abort();
                throw;
            }
            wsClient.Close();
        }
    }
}
