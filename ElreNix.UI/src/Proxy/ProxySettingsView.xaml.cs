/*
 * Code-behind of the proxy settings view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace ElreNix.UI.Proxy
{
    public partial class ProxySettingsView : UserControl
    {
        public ProxySettingsView()
        {
            InitializeComponent();
        }
    }
}
