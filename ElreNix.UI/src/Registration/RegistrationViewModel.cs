/*
 * Runs the license screen: it registers and revokes licenses, validates a serial or an e-mail and
 * password login, and lists the licenses held. The client id and secret are read from the process
 * command line. If either one is missing the screen opens on the manage view, and otherwise on the
 * register view. Each request goes through ProcessMessage to the license manager over a socket.
 * Register, revoke and validate requests run on a background task, and their results come back on
 * the UI synchronization context. While a request is in flight, the three Clicked flags keep its
 * command disabled. The proxy screen is opened by raising GoToProxy.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using ElreNix.Model;
using ElreNix.Model.ClientModel;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Internal.Enum;
using ElreNix.Model.Proxy;
using ElreNix.UI.Annotations;
using ElreNix.UI.Infrastructure;
using Newtonsoft.Json;

namespace ElreNix.UI.Registration
{
    public class RegistrationViewModel : BindableBase
    {
        public RegistrationViewModel()
        {
            // In the designer the constructor stops before the commands exist and before the
            // command line is read.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

            RegisterCommand = new RelayCommand(OnRegister, CanRegister);
            RevokeCommand = new RelayCommand(OnRevoke, CanRevoke);
            CloseCommand = new RelayCommand<Window>(OnClose);
            CancelCommand = new RelayCommand(OnCancel);
            ValidateCommand = new RelayCommand(OnValidate, CanValidate);
            NavToProxyCommand = new RelayCommand(OnNavToProxy);
            // This must come after the commands are created, because GoManage raises
            // CanExecuteChanged on them.
            ReInit(Environment.CommandLine);
        }
        private ObservableCollection<BaseLicenseInfoGUI> licenses;
        public ObservableCollection<BaseLicenseInfoGUI> Licenses { get => licenses; set => SetProperty(ref licenses, value, "Licenses"); }

        private BaseLicenseInfoGUI selectedLicense;
        public BaseLicenseInfoGUI SelectedLicense
        {
            get => selectedLicense;
            set
            {
                if (selectedLicense == value) return;
                // The command states are refreshed because CanRevoke depends on whether a license
                // is selected.
                SetProperty(ref selectedLicense, value, "SelectedLicense");                
                RegisterCommand.RaiseCanExecuteChanged();
                RevokeCommand.RaiseCanExecuteChanged();
            }
        }
        private string serial;
        public string Serial
        {
            get { return serial; }
            set
            {
                if (serial == value) return;
                SetProperty(ref serial, value, "Serial");
            }
        }
        private string serialTb;
        public string SerialTextBox
        {
            get { return serialTb; }
            set
            {
                if (serialTb == value) return;
                serialTb = value;
                SetProperty(ref serialTb, value, "SerialTextBox");
            }
        }
        private string emailTb;
        public string EmailTextBox
        {
            get { return emailTb; }
            set
            {
                if (emailTb == value) return;
                emailTb = value;
                SetProperty(ref emailTb, value, "EmailTextBox");
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if (errorMessage == value) return;
                SetProperty(ref errorMessage, value, "ErrorMessage");
            }
        }

        private Visibility isValidVisibility;

        public Visibility IsValidVisibility
        {
            get { return isValidVisibility; }
            set
            {
                if (isValidVisibility == value) return;
                SetProperty(ref isValidVisibility, value, "IsValidVisibility");
            }
        }

        private Visibility registerVisibility;

        public Visibility RegisterVisibility
        {
            get { return registerVisibility; }
            set
            {
                if (registerVisibility == value) return;
                SetProperty(ref registerVisibility, value, "RegisterVisibility");
            }
        }

        private Visibility manageVisibility;

        public Visibility ManageVisibility
        {
            get { return manageVisibility; }
            set
            {
                if (manageVisibility == value) return;
                SetProperty(ref manageVisibility, value, "ManageVisibility");
            }
        }
        private string clientId;
        private string ClientId
        {
            // Finds the first word equal to "clientid", ignoring case, and takes the word after
            // it. For "app.exe clientid abc secret xyz" this gives "abc". If the key is missing or
            // is the last word, the result is null, and it is not cached, so the next read
            // searches CommandLine again. CommandLine must be set before the first read.
            get => clientId ?? (clientId = CommandLine.SkipWhile(x => x.ToLower() != "clientid").Skip(1).FirstOrDefault());
            set => clientId = value;
        }
        private string secret;
        private string Secret
        {
            // Looks up "secret" in the same way as ClientId, so the example line gives "xyz".
            get => secret ?? (secret = CommandLine.SkipWhile(x => x.ToLower() != "secret").Skip(1).FirstOrDefault());
            set => secret = value;
        }

        public string[] CommandLine { get; set; }

        private bool validateClicked = false;
        /// <summary>
        /// The setter raises CanExecuteChanged so that the bound button re-queries CanValidate.
        /// RevokeClicked and RegisterClicked below follow the same pattern.
        /// </summary>
        private bool ValidateClicked {
            get => validateClicked;
            set
            {
                validateClicked = value;
                ValidateCommand.RaiseCanExecuteChanged();
            }
        }

        private bool revokeClicked = false;
        private bool RevokeClicked {
            get => revokeClicked;
            set
            {
                revokeClicked = value;
                RevokeCommand.RaiseCanExecuteChanged();
            }
        }

        private bool registerClicked = false;
        private bool RegisterClicked {
            get => registerClicked;
            set
            {
                registerClicked = value;
                RegisterCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// The value is set from the view and can only be read here, where it is sent with an
        /// e-mail validation request.
        /// </summary>
        public string Password { private get; set; }

        public RelayCommand RegisterCommand { get; private set; }
        public RelayCommand RevokeCommand { get; private set; }
        public RelayCommand<Window> CloseCommand { get; private set; }
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand ValidateCommand { get; set; }
        public RelayCommand NavToProxyCommand { get; private set; }       
        public event Action<string> GoToProxy = delegate { };
   

        private void OnRegister()
        {
            if(SelectedLicense == null) return;            

            // The selected license's id and secret replace any values taken from the command line,
            // and later requests use these.
            ClientId = SelectedLicense.ClientId;
            Secret = SelectedLicense.ClientSecret;

            // Serial holds the message returned by the GetSerial request in UpdateSerial. If it is
            // empty, nothing is sent and the register view is shown instead.
            if (!String.IsNullOrEmpty(Serial))
            {
                RegisterClicked = true;
                // FromCurrentSynchronizationContext is evaluated when ContinueWith is called, on
                // the calling UI thread, so the continuation runs there and can show message boxes
                // and change bound properties.
                Task.Factory.StartNew(() =>
                    ProcessMessage<ApplicationResponse>
                        (new RegisterApplicationRequest
                        {
                            CommandName = "RegisterApplication",
                            ClientId = ClientId,
                            SerialNumber = Serial,
                            SecretKey = Secret,
                            InternalRequestType = InternalRequestType.Serial
                        })).ContinueWith((i) =>
                        {
                            // Success and Warning responses show no message. Every response,
                            // whichever type it is, still refreshes the list and clears the flag.
                            switch (i.Result.ResponseType)
                            {
                                case ResponseType.Exception:
                                case ResponseType.Error:
                                case ResponseType.Information:
                                    MessageBox.Show(i.Result.Message);
                                    break;
                            }
                            RefreshLicenses();
                            RegisterClicked = false;
                        }
                        , TaskScheduler.FromCurrentSynchronizationContext()
                        );
            }
            else
            {
                GoRegister();
            }

        }

        private void GoRegister()
        {
            IsValidVisibility = Visibility.Collapsed;
            ManageVisibility = Visibility.Collapsed;
            RegisterVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Register stays disabled while a register or a revoke is in flight.
        /// </summary>
        private bool CanRegister()
        {
            return !RevokeClicked && !RegisterClicked;
        }

        private void OnRevoke()
        {
            RevokeClicked = true;
            // Reads SelectedLicense without a null check. CanRevoke keeps the command disabled
            // while no license is selected.
            var request = new RevokeLicenseRequest(SelectedLicense.ClientId, SelectedLicense.ClientSecret);
            Task.Factory.StartNew(() => ProcessMessage<ApplicationResponse>(request)).ContinueWith((i) =>
            {
                if (i.Result.ResponseType == ResponseType.Exception)
                {
                    MessageBox.Show(i.Result.Message);
                    // On an Exception response the license is still removed from the local list,
                    // and no new list is fetched from the server.
                    licenses.Remove(SelectedLicense);
                    UpdateSerial();
                    RevokeClicked = false;
                }
                else if (i.Result.ResponseType == ResponseType.Error) {
                    MessageBox.Show(i.Result.Message);
                    // Only this exact offline message keeps the license in the list. Any other
                    // Error text removes it, just as success does.
                    if ((i.Result.Message).Equals("License cannot be revoked offline. Please connect to the internet.") == false)
                    {
                        licenses.Remove(SelectedLicense);
                        UpdateSerial();
                    }
                    RevokeClicked = false;
                }
                else
                {
                    licenses.Remove(SelectedLicense);
                    UpdateSerial();
                    RevokeClicked = false;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext()
            );
        }

        private bool CanRevoke()
        {
            return SelectedLicense != null && !RevokeClicked;
        }

        private void OnClose(Window window)
        {
            window.Close();
        }

        private void OnCancel()
        {
            GoManage();
        }

        private void OnValidate()
        {
            ErrorMessage = string.Empty;
            IsValidVisibility = Visibility.Visible;
            // At least one of the serial and the e-mail must be filled in. If both are, the serial
            // is used and the e-mail and password are ignored.
            if (string.IsNullOrWhiteSpace(SerialTextBox) && string.IsNullOrWhiteSpace(EmailTextBox))
            {
                ErrorMessage = "Unable to validate the license";
                IsValidVisibility = Visibility.Visible;
                return;
            }
            // Set before the request starts, and ProcessResult clears it once the response has
            // been handled.
            ValidateClicked = true;
            if (!string.IsNullOrWhiteSpace(SerialTextBox))
            {
                Task.Factory.StartNew(() =>
                    ProcessMessage<ApplicationResponse>
                    (new RegisterApplicationRequest
                    {
                        CommandName = "RegisterApplication",
                        ClientId = ClientId,
                        SerialNumber = SerialTextBox,
                        SecretKey = Secret,
                        InternalRequestType = InternalRequestType.Serial
                    })
                ).ContinueWith((i) => ProcessResult(i.Result), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // The e-mail path sends the e-mail as UserName together with Password, and uses
                // InternalRequestType.Abode where the serial path uses Serial.
                Task.Factory.StartNew(() =>
                    ProcessMessage<ApplicationResponse>
                        (new RegisterApplicationRequest
                        {
                            CommandName = "RegisterApplication",
                            ClientId = ClientId,
                            UserName = EmailTextBox,
                            Password = Password,
                            SecretKey = Secret,
                            InternalRequestType = InternalRequestType.Abode

                        })
                ).ContinueWith((i) => ProcessResult(i.Result), TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private bool CanValidate()
        {
            return !ValidateClicked;
        }

        private void OnNavToProxy()
        {
            GoToProxy("proxy");
        }

        private void ProcessResult(ApplicationResponse resp)
        {
            // Success and Warning go straight to the manage view. Information and Exception show
            // the message first. Error stays on the validation panel and shows the message there.
            switch (resp.ResponseType)
            {
                case ResponseType.Success:
                case ResponseType.Warning:
                    GoManage();
                    break;
                case ResponseType.Information:
                case ResponseType.Exception:
                    MessageBox.Show(resp.Message);
                    GoManage();
                    break;
                case ResponseType.Error:
                    ErrorMessage = resp.Message;
                    IsValidVisibility = Visibility.Visible;
                    break;
                default:
                    // An unlisted ResponseType throws here, so the line that clears
                    // ValidateClicked is not reached.
                    throw new ArgumentOutOfRangeException();
            }
            ValidateClicked = false;
        }

        private void GoManage()
        {
            // Both calls below send synchronous socket requests on the calling thread, and the
            // serial is fetched before the list.
            UpdateSerial();
            RefreshLicenses();
            IsValidVisibility = Visibility.Collapsed;
            ManageVisibility = Visibility.Visible;
            RegisterVisibility = Visibility.Collapsed;
            RevokeCommand.RaiseCanExecuteChanged();
            RegisterCommand.RaiseCanExecuteChanged();
        }

        private void RefreshLicenses()
        {            
            var resp = ProcessMessage<GetLicensesResponse>(new GetLicensesRequest());

            // If the request fails, the current Licenses collection and selection are left as they
            // were.
            if (resp.ResponseType == ResponseType.Exception || resp.ResponseType == ResponseType.Error)
            {
                MessageBox.Show(resp.Message);
                return;
            }
            // A null list from the server becomes an empty collection. When any licenses exist,
            // the first one is selected, which also refreshes the command states.
            Licenses = new ObservableCollection<BaseLicenseInfoGUI>(resp.Licenses ?? new BaseLicenseInfoGUI[0]);
            if (Licenses.Count > 0) SelectedLicense = Licenses[0];
        }

        /// <summary>
        /// Catches every failure, so callers always get a response. A socket failure shows a
        /// message and then kills the current process. Any other exception is turned into a new T
        /// with ResponseType Error and the exception's message, which is why T needs a
        /// parameterless constructor.
        /// </summary>
        private T ProcessMessage<T>(BaseRequest req) where T : ApplicationResponse, new()
        {
            try
            {
                return LMClient.SendMessageFromSocket<T>(req);
            }
            catch(SocketException)
            {
                MessageBox.Show("Connection to License Manager server was not established. Closing the application.");
                Process.GetCurrentProcess().Kill();
                throw;
            }
            catch(Exception ex)
            {
                return new T { Message = ex.Message, ResponseType = ResponseType.Error };
            }
            
        }

        private void UpdateSerial()
        {
            var req = new ApplicationRequest
            {
                CommandName = "GetSerial"
            };
            var resp = ProcessMessage<ApplicationResponse>(req);
            // The serial is taken from the response's Message, so an error text returned here ends
            // up in Serial.
            Serial = resp.Message;
        }

        public void ReInit(string commandLine)
        {
            // Splitting is on single spaces and empty words are dropped. Arguments containing
            // spaces are therefore split apart. A word loses its enclosing double quotes, which the
            // service puts around the client id and secret. clientId and secret are not reset, so
            // values found earlier stay in effect.
            CommandLine = commandLine.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim('"')).ToArray();
            // Both values are read through their lazy getters here, so this is where they are
            // first parsed out of the new CommandLine.
            if(ClientId == null || Secret == null)
            {
                GoManage();
            }else
            {
                GoRegister();
            }            
        }
    }
}
