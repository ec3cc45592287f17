/*
 * Collects credentials for the selected device, logs in, switches on the device's Wi-Fi and then
 * moves to an access point page. NextPage checks the user name, shows the main view model's
 * loading screen and runs ProcessNextScreen on a separate STA thread. ProcessNextScreen stores the
 * token, credentials and auth mode in the main view model and navigates on success. On failure it
 * hides the loading screen and posts an error to the UI dispatcher. Both navigation commands are
 * disabled while the loading screen is shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Models;
using Jalrovik.CSharp.Common.Services;
using Jalrovik.CSharp.Common.Helpers;
using HelperClasses.Properties;
using System.Threading;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class DeviceUserLoginViewModel : ObservableObject, IPageViewModel 
    {
        WifiSetupToolMainWindowViewModel mainVM { get; set; }

        public DeviceUserLoginViewModel(WifiSetupToolMainWindowViewModel mainVM, Device targetDevice, bool isEasy)
        {
            this.mainVM = mainVM;
            this.targetDevice = targetDevice;
            this.isEasy = isEasy;
            this.deviceController = new DeviceController();
        }

        #region IPageViewModel interface implementations

        public string Name
        {
            get
            {
                return "User Login Dialog";
            }
        }

        public void Reinitialize()
        {
        }

        #endregion

        #region VM Properties

        string username = string.Empty;

        string password = string.Empty;

        /// <summary>
        /// The device-settings option starts checked and the local option starts unchecked, so a
        /// fresh page logs in with the REMOTE auth mode.
        /// </summary>
        bool useDeviceSettingsIsChecked = true;

        bool useLocalIsChecked;
        Device targetDevice;
        private DeviceController deviceController;
        /// <summary>
        /// Picks the next page: the access point settings page in easy mode, or the access point
        /// list otherwise.
        /// </summary>
        private bool isEasy;

        public string Username
        {
            get
            {
                return username;
            }
            set{
                username = value;
                OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool UseLocalIsChecked
        {
            get
            {
                return useLocalIsChecked;
            }
            set
            {
                useLocalIsChecked = value;
                OnPropertyChanged("UseLocalIsChecked");
            }
	    }

        public bool UseDeviceSettingsIsChecked
        {
            get
            {
                return useDeviceSettingsIsChecked;
            }
            set
            {
                useDeviceSettingsIsChecked = value;
                OnPropertyChanged("UseDeviceSettingsIsChecked");
            }
	    }

        #endregion
	

        #region Command Properties
        ICommand nextPageCommand;
        public ICommand NextPageCommand
        {
            get
            {
                // Disabled while the loading screen is up. The main view model calls
                // InvalidateRequerySuggested whenever that flag changes, so the buttons
                // re-evaluate.
                return nextPageCommand ??
                    (nextPageCommand = new RelayCommand(p => NextPage(), p => !mainVM.LoadingScreenShown));
            }
        }

        ICommand prevPageCommand;
        public ICommand PrevPageCommand
        {
            get
            {
                return prevPageCommand ??
                    (prevPageCommand = new RelayCommand(p => PrevPage(), p => !mainVM.LoadingScreenShown));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // A new command is made on every read, and the parameter must be the Window to
                // close.
                return new RelayCommand(
                    o =>
                    {
                        Window wnd = (Window)o;
                        wnd.Close();
                    },
                    o => true
                    );
            }
        }
        #endregion

        #region Methods
        public void NextPage() 
        {
            // Only the user name is checked, so an empty password is passed on to the login.
            if (Username == string.Empty) {
                MessageDialog.ShowError(Resources.ERR_USRPWEMPTY);
            } else {
                mainVM.ShowLoadingScreen();

                // The login work runs off the UI thread, so the UI stays responsive while the
                // loading screen is shown.
                Thread processNextScreenThread = new Thread(new ThreadStart(() =>
                {
                    this.ProcessNextScreen();
                    // Queues a shutdown at Background priority and then pumps this thread's
                    // dispatcher. Work queued to it at a higher priority therefore runs before Run
                    // returns and the thread ends.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                    System.Windows.Threading.Dispatcher.Run();
                }));
                // Set before Start because WPF objects, such as the page view models created in
                // ProcessNextScreen, require an STA thread.
                processNextScreenThread.SetApartmentState(ApartmentState.STA);
                processNextScreenThread.Start();
            }
        }

        public void PrevPage()
        {
            mainVM.GoBack();
        }

        private void ProcessNextScreen()
        {
            // The local option selects LOCAL, and anything else selects REMOTE.
            DeviceController.AuthMode loginAs = this.UseLocalIsChecked ? DeviceController.AuthMode.LOCAL : DeviceController.AuthMode.REMOTE;
            // The out argument always overwrites this starting value.
            DeviceController.LoginResult loginResult = DeviceController.LoginResult.FAILED;

            USERTOKEN_ENTRY userToken = this.deviceController.LoginViaUserInput(this.targetDevice.IP, this.Username, this.Password, loginAs, out loginResult);
            // Stored even when null, so a failed login leaves the main view model with no token.
            mainVM.UserToken = userToken;
            if (userToken != null)
            {
                // Wi-Fi is switched on with the same discovery parameters that were used to find
                // the device.
                if (this.deviceController.TurnOnWiFi(userToken, this.targetDevice.IP, this.mainVM.Parameters))
                {
                    // Credentials and auth mode are kept in the main view model only after both
                    // the login and the Wi-Fi step succeed.
                    mainVM.Username = this.Username;
                    mainVM.Password = this.Password;
                    mainVM.AuthMode = loginAs;

                    if(isEasy)
                        mainVM.ChangeViewModel(new AccessPointSettingsViewModel(mainVM, targetDevice, null, isEasy));
                    else
                        mainVM.ChangeViewModel(new AccessPointsViewModel(mainVM, targetDevice));
                }
                else
                {
                    mainVM.HideLoadingScreen();
                    // Posted to the UI dispatcher because this code runs on the worker thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageDialog.ShowError(Resources.ERR_TURNONWIFI);
                    }));
                }
            }
            else
            {
                mainVM.HideLoadingScreen();
                this.ShowLoginError(loginResult);
            }

        }

        /// <summary>
        /// Maps the login result to a message and shows it on the UI dispatcher. SUCCESSFUL shows
        /// no dialog, UNSUCCESSFUL_USER_NOT_ADMIN shows its own message, and FAILED or any other
        /// value shows the generic login error.
        /// </summary>
        private void ShowLoginError(DeviceController.LoginResult loginResult)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                string errorMsg = Resources.ERR_LOGIN;
                switch (loginResult)
                {
                    case DeviceController.LoginResult.SUCCESSFUL:
                        errorMsg = string.Empty;
                        break;
                    case DeviceController.LoginResult.UNSUCCESSFUL_USER_NOT_ADMIN:
                        errorMsg = Resources.ERR_USER_NOT_ADMIN;
                        break;
                    case DeviceController.LoginResult.FAILED:
                    default:
                        errorMsg = Resources.ERR_LOGIN;
                        break;
                }

                if (errorMsg != string.Empty)
                {
                    MessageDialog.ShowError(errorMsg);
                }
            }));
        }

        #endregion
    }
}
