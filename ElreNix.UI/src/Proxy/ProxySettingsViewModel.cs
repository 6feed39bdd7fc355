/*
 * Loads the stored proxy settings into a bindable model for editing and saves them back through
 * the proxy repository. The Save command is enabled only while that model reports no validation
 * errors, and the model's ErrorsChanged and ProxyTypeChanged events make the command re-check
 * this. Saving converts the string type id back into a ProxyType from Constants.ProxyTypes. After
 * saving it raises GoToSettings with "registration", and the Back command raises the same event
 * without saving.
 */
using ElreNix.Interfaces.Services.Proxy;
using ElreNix.Model;
using ElreNix.Model.ClientModel;
using ElreNix.Model.Proxy;
using ElreNix.Services.ProxyService;
using ElreNix.UI.Infrastructure;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using ElreNix.UI.Annotations;

namespace ElreNix.UI.Proxy
{
    public class ProxySettingsViewModel : BindableBase
    {
        private readonly IProxyRepository _proxyRepository;      

        public ProxySettingsViewModel()
        {
            // In the designer the constructor stops here, so the repository, the commands and
            // ProxySettings all stay null.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;
            _proxyRepository = new ProxyRepository();
            BackCommand = new RelayCommand(BackToSetting);
            UpdateCommand = new RelayCommand(SaveSettings, CanSave);
            ProxyTypes = new ObservableCollection<ProxyType>(Constants.ProxyTypes);
            RefreshProxySettings();
            // These handlers attach to the instance RefreshProxySettings has just assigned, so
            // that call must come first. A model assigned to ProxySettings later does not get
            // these handlers.
            ProxySettings.ErrorsChanged += ProxySettingsBindableOnErrorsChanged;
            ProxySettings.ProxyTypeChanged += ProxySettingsOnProxyTypeChanged;
        }
        private ObservableCollection<ProxyType> proxyTypes;
        public ObservableCollection<ProxyType> ProxyTypes
        {
            get { return proxyTypes; }
            set { SetProperty(ref proxyTypes, value, "ProxyTypes"); }
        }

        private ProxySettingsBindableModel _proxySettings;
        public ProxySettingsBindableModel ProxySettings
        {
            get { return _proxySettings; }
            set { SetProperty(ref _proxySettings, value, "ProxySettings"); }
        }

        /// <summary>
        /// Starts with an empty delegate, so raising the event works even when no handler is
        /// subscribed.
        /// </summary>
        public event Action<string> GoToSettings = delegate { };

        public RelayCommand BackCommand { get; set; }

        public RelayCommand UpdateCommand { get; set; }

        public void RefreshProxySettings()
        {
            // If nothing is stored, the model is left with its own defaults instead of values
            // copied from a saved record.
            var proSettings = _proxyRepository.GetProxySettings();
            if (proSettings != null)
            {
                // The type id is turned into its string form here, and SaveSettings compares it
                // against "1" and "2" and parses it back with int.Parse.
                this.ProxySettings = new ProxySettingsBindableModel
                {
                    ProxyTypeId = proSettings.ProxyType.Id.ToString(),
                    ProxyAddress = proSettings.ProxyAddress,
                    Port = proSettings.Port,
                    Password = proSettings.Password,
                    UserName = proSettings.UserName
                };
            }
            else
            {
                this.ProxySettings = new ProxySettingsBindableModel();
            }
        }

        private void ProxySettingsOnProxyTypeChanged(string s)
        {
            UpdateCommand.RaiseCanExecuteChanged();
        }

        private void ProxySettingsBindableOnErrorsChanged(object sender, DataErrorsChangedEventArgs dataErrorsChangedEventArgs)
        {
            UpdateCommand.RaiseCanExecuteChanged();
        }

        private bool CanSave()
        {
            // Only validation errors are checked, so a model with no errors can be saved whatever
            // its values are.
            return !ProxySettings.HasErrors;
        }

        private void BackToSetting()
        {
            GoToSettings("registration");
        }

        private void SaveSettings()
        {
            // For type ids "1" and "2", the credentials, address and port are cleared, so those
            // types are saved with no connection details.
            if (this.ProxySettings.ProxyTypeId == "1" || this.ProxySettings.ProxyTypeId == "2")
            {
                this.ProxySettings.Password = string.Empty;
                this.ProxySettings.UserName = string.Empty;
                this.ProxySettings.Port = null;
                this.ProxySettings.ProxyAddress = string.Empty;
            }
            // int.Parse throws if the id is not numeric. If no entry in Constants.ProxyTypes has a
            // matching Id, Find returns the default value, and that default is what gets saved.
            int proxyTypeId = int.Parse(this.ProxySettings.ProxyTypeId);
            ProxyType proxyType = Constants.ProxyTypes.Find(c => c.Id == proxyTypeId);

            var newProxySettings = new ProxySettings
            {
                Password = this.ProxySettings.Password,
                ProxyType = proxyType,
                ProxyAddress = this.ProxySettings.ProxyAddress,
                UserName = this.ProxySettings.UserName,
                Port = this.ProxySettings.Port
            };
            _proxyRepository.SaveProxySettings(newProxySettings);
            GoToSettings("registration");
        }
    }
}
