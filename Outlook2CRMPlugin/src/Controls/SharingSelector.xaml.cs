/*
 * Lets the user mark organisations for sharing through a radio choice and a dialog over the
 * organisation tree, and reports the ids of every organisation marked Shared at any depth of that
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Outlook2CRM.Common;
using System.Collections.ObjectModel;

namespace Outlook2CRMPlugin.Controls
{
    /// <summary>
    /// Interaction logic for SharingSelector.xaml
    /// </summary>
	public partial class SharingSelector : UserControl
	{
        #region Properties

        public List<Organisation> SharedOrganisations { get; set; }
        public ObservableCollection<Organisation> AllOrganisations { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Walks AllOrganisations depth first, adding each parent's id before its descendants' ids.
        /// A shared root 1 with a shared child 2 and an unshared child 3 gives [1, 2].
        /// AllOrganisations must be set before this is called.
        /// </summary>
        public List<int> GetSharedWith()
        {
            List<int> Sharing = new List<int>();
            foreach (Organisation organisation in AllOrganisations)
            {
                if (organisation.Shared == true)
                    Sharing.Add(organisation.Id);

                GetSharedWith(organisation, ref Sharing);
            }
            return Sharing;
        }
        private void GetSharedWith(Organisation parent, ref List<int> Sharing)
        {
            foreach (Organisation organisation in parent.ChildOrganisations)
            {
                if (organisation.Shared == true)
                    Sharing.Add(organisation.Id);

                GetSharedWith(organisation, ref Sharing);
            }
        }

        #endregion

        public SharingSelector()
		{
			this.InitializeComponent();
		}

        #region Events

        /// <summary>
        /// The null check covers Checked firing while the XAML is still loading, before
        /// cmdPickSharing is assigned. The button is enabled only for the radio button named
        /// rdShared.
        /// </summary>
        private void rdMe_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton && cmdPickSharing != null)
            {
                RadioButton rdSender = sender as RadioButton;
                cmdPickSharing.Enabled = rdSender != null && rdSender.Name == "rdShared";
            }
        }
        private void cmdPickSharing_Click(object sender, EventArgs e)
        {
            if (SharedOrganisations == null)
                SharedOrganisations = new List<Organisation>();
            
            frmPickSharing form = new frmPickSharing(AllOrganisations);
            form.ShowDialog();
            // Both collections are replaced only when the dialog is confirmed, so cancelling keeps
            // the previous selection and tree.
            if (form.DialogOkay)
            {
                AllOrganisations = form.Organisations;
                SharedOrganisations = form.SelectedOrganisations;
            }
        }

        #endregion
    }
}
