// Stands in for Outlook's object model (the host program), with only the members the plug-in calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private readonly Explorer _explorer = new Explorer();
        private readonly Inspector _inspector = new Inspector();

        public Explorer ActiveExplorer()
        {
            return _explorer;
        }

        public Inspector ActiveInspector()
        {
            return _inspector;
        }
    }

    public class Explorer
    {
        public List<object> Selection { get; } = new List<object>();
    }

    public class Inspector
    {
        public object CurrentItem { get; set; }
    }

    public class MailItem
    {
        public string Subject { get; set; }
        public object Parent { get; set; }
        public Folder SaveSentMessageFolder { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public AddressEntry Sender { get; set; }

        /// <summary>
        /// Writes the mail's own headers to the file, as Outlook writes the whole message.
        /// </summary>
        public void SaveAs(string path)
        {
            File.WriteAllText(path, "From: " + (Sender != null ? Sender.Address : "") + "\r\nTo: " + string.Join("; ", Recipients.Select(r => r.Address)) + "\r\nSubject: " + Subject + "\r\n");
        }
    }

    public class Folder
    {
        public string Name { get; set; }
    }

    public class AddressEntry
    {
        public string Address { get; set; }
    }

    public class Recipient
    {
        public string Address { get; set; }
    }

    public class Recipients : List<Recipient>
    {
    }
}
