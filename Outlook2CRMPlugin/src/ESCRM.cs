/*
 * Defines the WCF contract and client for the CRM's SOAP service. XmlSerializer maps the data
 * types and the OutlookSoap interface into one XML namespace. Each operation's SOAP action is that
 * namespace followed by the operation name. OutlookSoapClient passes every call unchanged to the
 * channel that ClientBase builds from the binding and address the caller supplies. Login gives a
 * string, and each other operation takes a user id as its first argument.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Outlook2CRMPlugin.ESCRM
{
    /// <summary>
    /// Client of the CRM's Outlook2CRM.asmx service, which speaks SOAP 1.1 document/literal.
    /// </summary>
    public static class Contract
    {
        /// <summary>
        /// Element names and every SOAP action are built from this value, so changing it changes
        /// what is sent for every request.
        /// </summary>
        public const string Namespace = "http://crmservice.example/integration/Outlook2CRM";
    }

    #region Data

    /// <summary>
    /// XmlSerializer writes enum members by name, so these names exactly as they stand are the
    /// values that go over the wire; renaming one changes the XML.
    /// </summary>
    [XmlType(Namespace = Contract.Namespace)]
    public enum FileSharingLevel
    {
        OnlMe,
        MyOrganisation,
        All
    }

    [XmlType(Namespace = Contract.Namespace)]
    public class Outlook_UserInfo
    {
        public int OrganisationId { get; set; }
        public bool EarlyWarningAccess { get; set; }
    }

    [XmlType(Namespace = Contract.Namespace)]
    public class Outlook_SMVPOTContact
    {
        public int ContactId { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string CompanyName { get; set; }
        public bool IsEarlyWarning { get; set; }
    }

    [XmlType(Namespace = Contract.Namespace)]
    public class Outlook_Organisation
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        /// <summary>
        /// Children nests further organisations of the same type, so a GetOrganisations reply is a
        /// tree and not a flat list.
        /// </summary>
        public Outlook_Organisation[] Children { get; set; }
    }

    #endregion

    #region Contract

    [ServiceContract(Namespace = Contract.Namespace)]
    public interface OutlookSoap
    {
        /// <summary>
        /// XmlSerializerFormat makes WCF use XmlSerializer here, which writes each public property
        /// of the types above as an element named after it. The Action string is sent as the
        /// request's SOAPAction.
        /// </summary>
        [OperationContract(Action = Contract.Namespace + "/Login"), XmlSerializerFormat]
        string Login(string username, string password);

        [OperationContract(Action = Contract.Namespace + "/GetUserInfo"), XmlSerializerFormat]
        Outlook_UserInfo GetUserInfo(string userId);

        /// <summary>
        /// emails is one string; the tests pass several addresses in it, separated by spaces.
        /// </summary>
        [OperationContract(Action = Contract.Namespace + "/GetContactsMatchingEmail"), XmlSerializerFormat]
        Outlook_SMVPOTContact[] GetContactsMatchingEmail(string userId, string emails);

        [OperationContract(Action = Contract.Namespace + "/GetOrganisations"), XmlSerializerFormat]
        Outlook_Organisation[] GetOrganisations(string userId);

        /// <summary>
        /// XmlSerializer sends fileData as base64 text; the tests decode the stored value with
        /// Convert.FromBase64String.
        /// </summary>
        [OperationContract(Action = Contract.Namespace + "/SaveEmailMessageToEarlyWarningContact"), XmlSerializerFormat]
        void SaveEmailMessageToEarlyWarningContact(string userId, int contactId, string subject, byte[] fileData);

        [OperationContract(Action = Contract.Namespace + "/SaveEmailMessageToContactWithSharingLevel"), XmlSerializerFormat]
        void SaveEmailMessageToContactWithSharingLevel(string userId, int contactId, string subject, FileSharingLevel sharingLevel, int[] sharedWithOrganisations, byte[] fileData);
    }

    #endregion

    #region Client

    /// <summary>
    /// Each method hands its arguments unchanged to the WCF channel from ClientBase. A SOAP fault
    /// from the service surfaces as a FaultException thrown from that call.
    /// </summary>
    public class OutlookSoapClient : ClientBase<OutlookSoap>, OutlookSoap
    {
        public OutlookSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string Login(string username, string password)
        {
            return Channel.Login(username, password);
        }

        public Outlook_UserInfo GetUserInfo(string userId)
        {
            return Channel.GetUserInfo(userId);
        }

        public Outlook_SMVPOTContact[] GetContactsMatchingEmail(string userId, string emails)
        {
            return Channel.GetContactsMatchingEmail(userId, emails);
        }

        public Outlook_Organisation[] GetOrganisations(string userId)
        {
            return Channel.GetOrganisations(userId);
        }

        public void SaveEmailMessageToEarlyWarningContact(string userId, int contactId, string subject, byte[] fileData)
        {
            Channel.SaveEmailMessageToEarlyWarningContact(userId, contactId, subject, fileData);
        }

        public void SaveEmailMessageToContactWithSharingLevel(string userId, int contactId, string subject, FileSharingLevel sharingLevel, int[] sharedWithOrganisations, byte[] fileData)
        {
            Channel.SaveEmailMessageToContactWithSharingLevel(userId, contactId, subject, sharingLevel, sharedWithOrganisations, fileData);
        }
    }

    #endregion
}
