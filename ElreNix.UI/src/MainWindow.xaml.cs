using System;
using System.Linq;
using System.Windows;
using ElreNix.UI.Proxy;
using ElreNix.UI.Registration;

namespace ElreNix.UI
{
    /// <summary>
    /// Shows the registration view, or the proxy view when started with "proxy", and switches
    /// between them. Each view model is created once, when its view is first shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        private RegistrationViewModel registration;
        private ProxySettingsViewModel proxy;

        public MainWindow()
        {
            InitializeComponent();
            var startsWithProxy = Environment.GetCommandLineArgs().Skip(1).Any(a => a.ToLower() == "proxy");
            Navigate(startsWithProxy ? "proxy" : "registration");
        }

        private void Navigate(string page)
        {
            if (page == "proxy")
            {
                if (proxy == null)
                {
                    proxy = new ProxySettingsViewModel();
                    proxy.GoToSettings += Navigate;
                }
                Page.Content = proxy;
            }
            else
            {
                if (registration == null)
                {
                    registration = new RegistrationViewModel();
                    registration.GoToProxy += Navigate;
                }
                Page.Content = registration;
            }
        }
    }
}
