/*
 * Turns CRM organisation records into a tree for the sharing picker. The copy constructor copies
 * the record fields and recursively converts each entry of Children into ChildOrganisations, with
 * Shared reset to false at every level.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Outlook2CRMPlugin.ESCRM;

namespace Outlook2CRMPlugin
{
    public class Organisation : Outlook2CRMPlugin.ESCRM.Outlook_Organisation
    {
        #region ICONS

        public BitmapImage Icon
        {
            get
            {
                // Each read builds a new BitmapImage from a pack URI that points into the plugin
                // assembly's resources.
                return new BitmapImage(new Uri("pack://application:,,,/Outlook2CRMPlugin;component/Images/organisation.png", UriKind.Absolute));
            }
        }

        #endregion

        #region PROPERTIES

        public List<Organisation> ChildOrganisations { get; set; }

        public Boolean? Shared { get; set; }

        #endregion

        #region CTOR

        /// <summary>
        /// ChildOrganisations stays null here because only the copy constructor creates the list.
        /// Code that walks the children needs it to be non-null.
        /// </summary>
        public Organisation()
        {
            this.Shared = false;
        }

        public Organisation(Outlook2CRMPlugin.ESCRM.Outlook_Organisation o)
        {
            this.Shared = false;

            this.Id = o.Id;
            this.Name = o.Name;
            this.ParentId = o.ParentId;
            this.Children = o.Children;

            this.ChildOrganisations = new List<Organisation>();
            if (this.Children != null && this.Children.Length > 0)
            {
                foreach (Outlook_Organisation child in this.Children)
                {
                    this.ChildOrganisations.Add(new Organisation(child));
                }
            }
        }
        #endregion CTOR
    }
}
