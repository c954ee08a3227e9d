// Stands in for one of the CRM's databases (live or sandbox) behind the replacement SOAP service.
using System.Xml.Linq;

class CrmDatabase
{
    readonly XElement seed;
    readonly string notes;

    public CrmDatabase(string name, string store)
    {
        seed = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Data", name + ".xml"));
        notes = Path.Combine(store, name);
        Directory.CreateDirectory(notes);
    }

    /// <summary>
    /// Runs one operation; what it returns goes inside the operation's response element.
    /// </summary>
    public object Invoke(XElement call)
    {
        string Arg(string name) => (string)call.Element(Soap.Ns + name);

        switch (call.Name.LocalName)
        {
            case "Login":
                XElement login = seed.Elements("User").FirstOrDefault(u => (string)u.Attribute("Username") == Arg("username") && (string)u.Attribute("Password") == Arg("password"));
                return login == null ? null : Result(call, (string)login.Attribute("Id"));
            case "GetUserInfo":
                XElement user = User(Arg("userId"));
                return Result(call, Value("OrganisationId", user), Value("EarlyWarningAccess", user));
            case "GetContactsMatchingEmail":
                User(Arg("userId"));
                string[] emails = (Arg("emails") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return Result(call, seed.Elements("Contact")
                    .Where(c => emails.Contains((string)c.Attribute("Email"), StringComparer.OrdinalIgnoreCase))
                    .Select(c => new XElement(Soap.Ns + "Outlook_SMVPOTContact",
                        Value("ContactId", c, "Id"), Value("Firstname", c), Value("Lastname", c), Value("CompanyName", c), Value("IsEarlyWarning", c))));
            case "GetOrganisations":
                User(Arg("userId"));
                return Result(call, Organisations("0"));
            case "SaveEmailMessageToContactWithSharingLevel":
            case "SaveEmailMessageToEarlyWarningContact":
                User(Arg("userId"));
                if (!seed.Elements("Contact").Any(c => (string)c.Attribute("Id") == Arg("contactId")))
                    throw new SoapFault("Unknown contact: " + Arg("contactId"));
                XElement sharedWith = call.Element(Soap.Ns + "sharedWithOrganisations");
                new XElement("Note",
                    new XAttribute("Operation", call.Name.LocalName),
                    new XAttribute("UserId", Arg("userId")),
                    new XAttribute("ContactId", Arg("contactId")),
                    new XElement("Subject", Arg("subject")),
                    Arg("sharingLevel") == null ? null : new XElement("SharingLevel", Arg("sharingLevel")),
                    sharedWith == null ? null : new XElement("SharedWith", sharedWith.Elements().Select(i => new XElement("Id", i.Value))),
                    new XElement("FileData", Arg("fileData")))
                    .Save(Path.Combine(notes, Guid.NewGuid() + ".xml"));
                return null;
            default:
                throw new SoapFault("Unknown operation: " + call.Name.LocalName);
        }
    }

    XElement User(string id)
    {
        return seed.Elements("User").FirstOrDefault(u => (string)u.Attribute("Id") == id) ?? throw new SoapFault("Unknown user: " + id);
    }

    IEnumerable<XElement> Organisations(string parentId)
    {
        return seed.Elements("Organisation").Where(o => (string)o.Attribute("ParentId") == parentId).Select(o =>
        {
            XElement[] children = Organisations((string)o.Attribute("Id")).ToArray();
            return new XElement(Soap.Ns + "Outlook_Organisation",
                Value("Id", o), Value("Name", o), Value("ParentId", o),
                children.Length == 0 ? null : new XElement(Soap.Ns + "Children", children));
        });
    }

    static XElement Result(XElement call, params object[] content)
    {
        return new XElement(Soap.Ns + (call.Name.LocalName + "Result"), content);
    }

    static XElement Value(string name, XElement source, string attribute = null)
    {
        return new XElement(Soap.Ns + name, (string)source.Attribute(attribute ?? name));
    }
}
