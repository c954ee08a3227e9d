/*
 * Lets the user tick CRM organisations to share with and hands the ticked ones back to the caller.
 * On load, it either shows a collection the caller supplied or fetches the list from the CRM
 * service on a worker thread. In the fetch case it pre-ticks entries whose Id matches
 * SelectedOrganisations. Both paths end in _organisationsLoaded on the UI thread. Each row's
 * checkbox is bound to Organisation.Shared, and Pick reads those flags back, two levels deep, into
 * SelectedOrganisations and sets DialogOkay to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Threading;
using Outlook2CRMPlugin.Controls;
using Button = Outlook2CRMPlugin.Controls.Button;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// Interaction logic for frmPickSharing.xaml
    /// </summary>
    public partial class frmPickSharing : Window
    {
        /// <summary>
        /// Serves as the pre-selection when organisations are fetched and as the result after Pick,
        /// which replaces it with a new list.
        /// </summary>
        public List<Organisation> SelectedOrganisations { get; set; }
        public ObservableCollection<Organisation> Organisations { get; set; }
        /// <summary>
        /// True only after Pick. Cancel or any other way of closing leaves it false, so callers
        /// check it before reading SelectedOrganisations.
        /// </summary>
        public Boolean DialogOkay { get; set; }

        public frmPickSharing()
        {
            InitializeComponent();

            // The suffix depends on the database setting: nothing for live, " (Debug)" for debug
            // and " (Sandkasse)" for any other value.
            this.Title = this.Title + (Outlook2CRMPlugin.Settings.GetSetting("database") == "live" ? "" : (Outlook2CRMPlugin.Settings.GetSetting("database") == "debug" ? " (Debug)" : " (Sandkasse)"));
        }

        public frmPickSharing(List<Organisation> PreSelectedOrganisations)
        {
            InitializeComponent();

            this.SelectedOrganisations = PreSelectedOrganisations;
        }

        /// <summary>
        /// With a supplied collection no service call is made and SelectedOrganisations is not
        /// used. The Shared flags already on the objects decide which boxes start ticked.
        /// </summary>
        public frmPickSharing(ObservableCollection<Organisation> AllOrganisations)
        {
            InitializeComponent();

            this.Organisations = AllOrganisations;
        }

        #region LOAD

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Organisations == null)
            {
                LoadOrganisations();
            }
            else
            {
                // The items are copied out first because _organisationsLoaded clears
                // this.Organisations before refilling it, and passing that same collection would
                // leave it empty. The caller's collection object is kept and refilled with the
                // same items in the same order.
                List<Organisation> orgList = new List<Organisation>();
                foreach (Organisation o in this.Organisations)
                {
                    orgList.Add(o);
                }
                _organisationsLoaded(orgList);
            }
        }

        public void LoadOrganisations()
        {
            // The busy indicator stays until _organisationsLoaded hides it. The fetch runs on its
            // own thread so the window stays responsive meanwhile.
            this.ctrlBusy.ShowBusy();

            Thread t = new Thread(new ThreadStart(_loadOrganisations));
            t.Start();
        }

        private void _loadOrganisations()
        {
            // If the service call throws, the user is told and the window closes as if cancelled,
            // so no empty selection can be picked.
            List<Organisation> organisations = null;

            try
            {
                CRMService service = new CRMService();
                organisations = service.GetOrganisations();

                // Matching is by Id, not by reference, and covers only two levels: each top-level
                // entry and its direct children. Without a pre-selection nothing is ticked.
                for (int i = 0; SelectedOrganisations != null && i < organisations.Count; i++)
                {
                    // Example: with a pre-selection holding Id 7, a top-level organisation with Id
                    // 7 is ticked and so is a direct child with Id 7, but a grandchild with Id 7
                    // is not.
                    if (SelectedOrganisations.Where(p => p.Id == organisations[i].Id).ToArray().Length > 0)
                        organisations[i].Shared = true;

                    // Relies on every returned entry having a non-null ChildOrganisations list.
                    for (int ii = 0; ii < organisations[i].ChildOrganisations.Count; ii++)
                    {
                        if (SelectedOrganisations.Where(p => p.Id == organisations[i].ChildOrganisations[ii].Id).ToArray().Length > 0)
                            organisations[i].ChildOrganisations[ii].Shared = true;
                    }
                }
            }
            catch (Exception)
            {
                // Invoke is needed because this catch runs on the worker thread while the alert
                // and Close act on the window.
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    Shared.Alert("Fejl!", "Det var ikke muligt at hente organisationerne fra CRM Systemet.\r\n\r\nPrøv venligst igen!", MessageBoxImage.Exclamation);
                    this.Close();
                }));
                return;
            }

            _organisationsLoaded(organisations);
        }

        private void _organisationsLoaded(List<Organisation> organisations)
        {
            // Called from the UI thread for a supplied collection and from the worker thread after
            // a fetch. Off the UI thread it re-enters itself through Dispatcher.Invoke, which
            // blocks the worker until the call is done.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    _organisationsLoaded(organisations);
                }));
            }
            else
            {
                if (this.Organisations != null)
                    this.Organisations.Clear();
                else
                    this.Organisations = new ObservableCollection<Organisation>();

                // A null list leaves the tree empty but still hides the busy indicator below.
                if (organisations != null)
                {
                    foreach (Organisation o in organisations)
                    {
                        this.Organisations.Add(o);
                    }
                }

                this.ctrlBusy.HideBusy();

                this.twOrgs.ItemTemplate = this.GetHeaderTemplate();

                // Child rows are added later, in ItemContainerGenerator_StatusChanged, once the
                // top-level containers exist.
                this.twOrgs.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);

                foreach (Organisation o in this.Organisations)
                {
                    this.twOrgs.Items.Add(o);
                    TreeViewItem tv = this.twOrgs.Items[this.twOrgs.Items.Count - 1] as TreeViewItem;

                    if (tv != null) tv.IsExpanded = (o.Id == Shared.UserInfo.OrganisationId);
                }
            }
        }

        #endregion LOAD

        #region BUTTONS EVENTS

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.DialogOkay = false;
            this.Close();
        }

        private void cmdPick_Click(object sender, EventArgs e)
        {
            // Only Shared == true counts, so a null Shared is treated as unticked. Example: a
            // ticked parent with one ticked child yields two entries, because parent and child are
            // checked independently.
            this.SelectedOrganisations = new List<Organisation>();

            foreach (Organisation o in Organisations)
            {
                if (o.Shared == true)
                    this.SelectedOrganisations.Add(o);

                foreach (Organisation child in o.ChildOrganisations)
                {
                    if (child.Shared == true)
                        this.SelectedOrganisations.Add(child);
                }
            }

            this.DialogOkay = true;
            this.Close();
        }

        #endregion BUTTONS EVENTS

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // This event can fire more than once. The Items.Count check below keeps a node's
            // children from being added twice.
            if (this.twOrgs.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (Organisation o in Organisations)
                {
                    TreeViewItem tv = (TreeViewItem)this.twOrgs.ItemContainerGenerator.ContainerFromItem(o);
                    if (tv == null) continue;

                    // Every top-level node ends up expanded here, whatever expansion was set
                    // during loading.
                    tv.IsExpanded = true;

                    if (tv.Items.Count == 0)
                    {
                        foreach (Organisation child in o.ChildOrganisations)
                        {
                            tv.Items.Add(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each row is a checkbox, an icon and the name side by side. IsChecked binds to Shared,
        /// and ToggleButton binds IsChecked two-way by default, so ticking a box writes back to the
        /// Organisation that cmdPick_Click reads.
        /// </summary>
        private DataTemplate GetHeaderTemplate()
        {
            DataTemplate template = new DataTemplate();

            // create stack panel - this will be our 'root'
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(StackPanel));
            root.Name = "parentStackpanel";
            root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            // create checkbox
            FrameworkElementFactory chkbox = new FrameworkElementFactory(typeof(CheckBox));
            chkbox.Name = "chk";
            chkbox.SetValue(CheckBox.NameProperty, "chk");
            chkbox.SetValue(CheckBox.TagProperty, new System.Windows.Data.Binding());
            chkbox.SetValue(CheckBox.MarginProperty, new Thickness(2));
            chkbox.SetValue(CheckBox.TagProperty, new System.Windows.Data.Binding("Id"));
            chkbox.SetValue(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding("Shared"));

            root.AppendChild(chkbox);

            // create image
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(CheckBox.MarginProperty, new Thickness(2));
            // Icon returns a new BitmapImage each time the binding reads it.
            image.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("Icon"));

            root.AppendChild(image);

            // create textblock
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Name"));
            text.SetValue(TextBlock.ToolTipProperty, new System.Windows.Data.Binding());

            // add to root
            root.AppendChild(text);

            template.VisualTree = root;

            return template;
        }

       
    }
}
