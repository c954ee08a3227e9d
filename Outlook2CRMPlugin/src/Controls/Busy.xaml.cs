using System.Windows;
using System.Windows.Controls;

namespace Outlook2CRMPlugin.Controls
{
    /// <summary>
    /// Interaction logic for Busy.xaml. The overlay is hidden until ShowBusy.
    /// </summary>
    public partial class Busy : UserControl
    {
        public Busy()
        {
            this.InitializeComponent();
        }

        public void ShowBusy()
        {
            this.Visibility = Visibility.Visible;
        }

        public void HideBusy()
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
