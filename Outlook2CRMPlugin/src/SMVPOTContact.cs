using System;
using System.Windows.Media.Imaging;
using Outlook2CRMPlugin.ESCRM;

namespace Outlook2CRM.Common
{
    /// <summary>
    /// The service contact plus the icon shown beside it.
    /// </summary>
    public class SMVPOTContact : Outlook_SMVPOTContact
    {
        #region ICONS

        public BitmapImage Icon
        {
            get
            {
                return new BitmapImage(new Uri("pack://application:,,,/Outlook2CRMPlugin;component/Images/contact.png", UriKind.Absolute));
            }
        }

        #endregion

        #region CTOR

        public SMVPOTContact(Outlook_SMVPOTContact c)
        {
            this.ContactId = c.ContactId;
            this.Firstname = c.Firstname;
            this.Lastname = c.Lastname;
            this.CompanyName = c.CompanyName;
            this.IsEarlyWarning = c.IsEarlyWarning;
        }

        #endregion CTOR

        /// <summary>
        /// The text shown in lists without a template, the same as SMVPOTContactChosen's label.
        /// </summary>
        public override string ToString()
        {
            return Firstname + " " + Lastname + " / " + CompanyName;
        }
    }
}
