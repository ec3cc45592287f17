/*
 * Shows the access point settings form for a target device, and sends the entered SSID,
 * authentication, cipher, WEP key and pre-shared key to that device. The constructor fills the
 * form either from the CurrentAccessPoint of a Wi-Fi settings service or from an access point
 * passed in, turning its auth and cipher enums into combo-box indexes. Each bound property setter
 * writes straight into selectedAccessPoint, so that object mirrors the form. NetworkAuthentication
 * also forces the cipher and switches which inputs are enabled. NextPage validates the input, then
 * logs in and connects on a separate STA thread, which ends on the setup-complete page or an error
 * dialog.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;
using Jalrovik.CSharp.Common.Helpers.Wlan;
using Jalrovik.CSharp.Common.Models;
using Jalrovik.CSharp.Common.Services;
using Jalrovik.CSharp.Common.ViewModelHelpers;
using HP = HelperClasses.Properties;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class AccessPointSettingsViewModel : ObservableObject, IPageViewModel
    {
        #region Private Variables

        /// <summary>
        /// Device whose IP is used for both the login and the connect request; assigned at the end
        /// of the constructor.
        /// </summary>
        private Device targetDevice;
        /// <summary>
        /// Target of every form setter and the object sent to the device. The constructor assigns
        /// it before any setter runs, creating an empty AccessPoint if none is available, because
        /// the setters dereference it.
        /// </summary>
        private AccessPoint selectedAccessPoint;
        private LoggerService Log;
        private DeviceController deviceController = new DeviceController();
        /// <summary>
        /// Shared main window model that holds the credentials, the user token, the loading screen
        /// state and page navigation.
        /// </summary>
        private WifiSetupToolMainWindowViewModel mainVM { get; set; }

        private ICommand nextPageCommand;
        private ICommand prevPageCommand;

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// getClientAccessPoint picks the data source: true reads the current access point from a
        /// settings service, and false uses _selectedAccessPoint, which may be null for manual
        /// setup.
        /// </summary>
        public AccessPointSettingsViewModel(WifiSetupToolMainWindowViewModel mainVM, Device _device, AccessPoint _selectedAccessPoint, bool getClientAccessPoint)
        {
            Log = new LoggerService(typeof(AccessPointSettingsViewModel));
            this.mainVM = mainVM;

            #region Device-related Info

            if (_device != null)
            {
                Device = _device.ToString();
                Link = "https://" + _device.IP.ToString();
                
                System.Net.IPAddress ip;
                // IPv6 literals must be bracketed in a URL so their colons are not read as a port
                // separator; IPv4 addresses keep the plain form from the line above.
                if (System.Net.IPAddress.TryParse(_device.IP.ToString(), out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    Link = "https://" + "[" + _device.IP.ToString() + "]";
                }
            }

            #endregion Device-related Info

            #region Access Point-related Info

            if (getClientAccessPoint)
            {
                //Get connected Access Point
                WifiSetupTool.Services.DeviceWifiSettingsService wifiSetting = new WifiSetupTool.Services.DeviceWifiSettingsService(false);
                selectedAccessPoint = wifiSetting.CurrentAccessPoint;
            }
            else
            {
                selectedAccessPoint = _selectedAccessPoint;
            }

            // Null when the list page passes no selection (manual setup) or when the service
            // reports no current access point.
            if (selectedAccessPoint != null)
            {
                SSID = selectedAccessPoint.SSID;
                Log.Info(String.Format("Before convert: [Security: {0}] [Encryption: {1}]", selectedAccessPoint.Security, selectedAccessPoint.Encryption));
                // Setting the auth index also writes Security via MapIndexToAuth and re-derives
                // the cipher. SharedKey and unknown values collapse to index 0, which maps back to
                // Open.
                NetworkAuthentication = MapToSecurityIndex(selectedAccessPoint.Security);
                Encryption = MapToEncryptionIndex(selectedAccessPoint.Encryption);
                Log.Info(String.Format("After convert: [Security: {0}] [Encryption: {1}]", selectedAccessPoint.Security, selectedAccessPoint.Encryption));
                // Under index 0 (Open), MapIndexToEncryption keeps the existing cipher, so a WEP
                // network still shows up here and turns on the WEP fields.
                if (selectedAccessPoint.Encryption == Dot11CipherAlgorithm.Dot11WEP)
                {
                    Log.Info("AccessPointSettingsViewModel() Setting WEPEncryption to 1");
                    // Also sets the access point's cipher to WEP and makes NextPage validate
                    // WEPKey.
                    WEPEncryption = 1;
                }

				Log.Info(String.Format("Current Access Point Info: [SSID: {0}] [Security: {1}] [Encryption: {2}]", SSID, NetworkAuthentication, Encryption));
            }
            else
            {
                // An empty AccessPoint gives the setters something to write into. Index 0 then
                // sets Security to Open, enables the auto option and disables the pre-shared key
                // field.
                selectedAccessPoint = new AccessPoint();
				NetworkAuthentication = 0;
            }

			#endregion Access Point-related Info

			this.targetDevice = _device;
            // The form is fully populated at this point, so any loading screen left up by the
            // caller is removed.
            mainVM.HideLoadingScreen();
        }
        #endregion Constructors

        #region Public Functions

        public string Name
        {
            get { return @"Access Point Settings Dialog"; }
        }

        /// <summary>
        /// Nothing to restore on return; the form keeps its fields.
        /// </summary>
        public void Reinitialize()
        {
        }

        #region Page Navigation Commands

        public ICommand NextPageCommand
        {
            get
            {
                if (nextPageCommand == null)
                {
                    // Created once. CanExecute is false while the loading screen is up, so the
                    // button cannot start a second connect attempt while one is running.
                    nextPageCommand = new RelayCommand(
                        p => NextPage(),
                        p => !mainVM.LoadingScreenShown);
                }

                return nextPageCommand;
            }
        }

        public ICommand PrevPageCommand
        {
            get
            {
                if (prevPageCommand == null)
                {
                    prevPageCommand = new RelayCommand(
                        p => PrevPage(),
                        p => !mainVM.LoadingScreenShown);
                }

                return prevPageCommand;
            }
        }

        #endregion Page Navigation Commands

        #endregion Public Functions

        #region Public Properties

        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on each get. The parameter must be the Window to close,
                // or the cast throws.
                return new RelayCommand(o =>
                {
                    ((Window)o).Close();
                },
                o =>
                {
                    return true;
                });
            }
        }

        #region Device Details

        private string link;
        public string Link
        {
            get
            {
                return link;
            }
            set
            {
                link = value;
                OnPropertyChanged("Link");
            }
        }

        private string device;
        public string Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
                OnPropertyChanged("Device");
            }
        }

        #endregion Device Details

        #region Access Point Details

        private string ssid = "";
        public string SSID
        {
            get
            {
                return ssid;
            }
            set
            {
                ssid = value;
                // Writes through so the object sent by ConnectWiFiAccessPoint always carries the
                // current SSID.
                selectedAccessPoint.SSID = ssid;
                OnPropertyChanged("SSID");
            }
        }

        private int networkauthentication;
        /// <summary>
        /// Index meaning, per MapIndexToAuth: 0 Open, 1 WPAPSK, 2 RSNAPSK, 3 WPA, 4 RSNA; any other
        /// value is treated as Open.
        /// </summary>
        public int NetworkAuthentication
        {
            get
            {
                return networkauthentication;
            }
            set
            {
                networkauthentication = value;
                selectedAccessPoint.NetworkAuthIndex = networkauthentication;
                // Security must be set before UpdateEncryption below, because MapIndexToEncryption
                // switches on it.
                selectedAccessPoint.Security = MapIndexToAuth(networkauthentication);
                // The two RSNA modes only ever map to CCMP. The encryption index is pinned to 0
                // and the auto option disabled; modes 0, 1 and 3 re-enable it.
                if (networkauthentication == 2 || networkauthentication == 4)
                {
                    Encryption = 0;
                    IsAutoEnabled = false;
                }
                else
                {
                    IsAutoEnabled = true;
                }

                // Only the PSK modes (1 and 2) take a pre-shared key. NextPage checks the key only
                // while this flag is true.
                if (networkauthentication == 1 || networkauthentication == 2)
                {
                    IsPresharedEnabled = true;
                }
                else
                {
                    IsPresharedEnabled = false;
                }

                // Needed because the Encryption setter does nothing when its value is unchanged.
                // For example, switching from 0 to 1 with Encryption already 1 would otherwise
                // leave the old cipher; this call maps it to TKIP.
                UpdateEncryption(Encryption);

                // Encryption may have changed without a notification, for example when the index
                // stayed the same but the mode changed. All dependent bindings are raised after
                // the mode is applied.
                OnPropertyChanged("Encryption");
                OnPropertyChanged("IsAutoEnabled");
                OnPropertyChanged("IsPresharedEnabled");
                OnPropertyChanged("NetworkAuthentication");
            }
        }

        private int wepencryption;
        public int WEPEncryption
        {
            get
            {
                return wepencryption;
            }
            set
            {
                wepencryption = value;
                // Any non-zero value means WEP and 0 means no cipher. This writes the cipher
                // directly, and later UpdateEncryption calls keep it only while Security is Open.
                selectedAccessPoint.Encryption = wepencryption == 0 ? Dot11CipherAlgorithm.Dot11None : Dot11CipherAlgorithm.Dot11WEP;
                OnPropertyChanged("WEPEncryption");
            }
        }

        private int wepindex;
        public int WEPIndex
        {
            get
            {
                return wepindex;
            }
            set
            {
                wepindex = value;
                // Stored as given; no range check is made here.
                selectedAccessPoint.WepEncryptionIndex = wepindex;
                OnPropertyChanged("WEPIndex");
            }
        }

        private string wepkey = string.Empty;
        public string WEPKey
        {
            get
            {
                return wepkey;
            }
            set
            {
                wepkey = value;
                selectedAccessPoint.WEPKey = wepkey;
                OnPropertyChanged("WEPKey");
            }
        }

        /// <summary>
        /// Defaults to 1. Under WPA and WPAPSK, 1 selects TKIP and any other value selects CCMP;
        /// see MapIndexToEncryption.
        /// </summary>
        private int encryption = 1;
        public int Encryption
        {
            get
            {
                return encryption;
            }
            set
            {
                // Skips both the update and the notification when the value is unchanged, which is
                // why NetworkAuthentication calls UpdateEncryption itself.
                if (encryption != value)
                {
                    encryption = value;
                    UpdateEncryption(encryption);

                    OnPropertyChanged("Encryption");
                }
            }
        }

        private string presharedkey;
        public string PresharedKey
        {
            get { return presharedkey; }
            set
            {
                presharedkey = value;
                selectedAccessPoint.PreSharedKey = presharedkey;
                OnPropertyChanged("PresharedKey");
            }
        }

        private bool isautoenabled;
        public bool IsAutoEnabled
        {
            get { return isautoenabled; }
            set
            {
                isautoenabled = value;
                OnPropertyChanged("IsAutoEnabled");
            }
        }

        private bool ispresharedenabled;
        public bool IsPresharedEnabled
        {
            get { return ispresharedenabled; }
            set
            {
                ispresharedenabled = value;
                OnPropertyChanged("IsPresharedEnabled");
            }
        }

        #endregion Access Point Details

        #region Input Validations

        /// <summary>
        /// Format checks for the WEP key and the pre-shared key, used only by NextPage.
        /// </summary>
        private readonly InputValidators inputChecker = new InputValidators();

        /// <summary>
        /// The three validity flags start true so no field is marked invalid before the first Next;
        /// NextPage resets them to true before each check.
        /// </summary>
        private Boolean iswepkeyvalid = true;
        public Boolean IsWEPKeyValid
        {
            get { return iswepkeyvalid; }
            set
            {
                iswepkeyvalid = value;
                OnPropertyChanged("IsWEPKeyValid");
            }
        }

        private Boolean ispresharedkeyvalid = true;
        public Boolean IsPresharedKeyValid
        {
            get { return ispresharedkeyvalid; }
            set
            {
                ispresharedkeyvalid = value;
                OnPropertyChanged("IsPresharedKeyValid");
            }
        }

        private Boolean isssidvalid = true;
        public Boolean IsSSIDValid
        {
            get { return isssidvalid; }
            set
            {
                isssidvalid = value;
                OnPropertyChanged("IsSSIDValid");
            }
        }

        #endregion Input Validations

        #endregion Public Properties

        #region Data Manipulation Functions

        /// <summary>
        /// Converts the device's auth enum to a combo index. Open, SharedKey and any unlisted value
        /// all give 0, so this is not an exact inverse of MapIndexToAuth.
        /// </summary>
        private int MapToSecurityIndex(Dot11AuthAlgorithm networkauthentication)
        {
            int authentication = 0;
            switch (networkauthentication)
            {
                case Dot11AuthAlgorithm.Open:
                    authentication = 0;
                    break;
                case Dot11AuthAlgorithm.SharedKey:
                    authentication = 0;
                    break;
                case Dot11AuthAlgorithm.WPAPSK:
                    authentication = 1;
                    break;
                case Dot11AuthAlgorithm.RSNAPSK:
                    authentication = 2;
                    break;
                case Dot11AuthAlgorithm.WPA:
                    authentication = 3;
                    break;
                case Dot11AuthAlgorithm.RSNA:
                    authentication = 4;
                    break;
                default:
                    authentication = 0;
                    break;
            }
            return authentication;
        }

        /// <summary>
        /// CCMP gives index 0; TKIP, WEP, none and any other value give 1.
        /// </summary>
        private int MapToEncryptionIndex(Dot11CipherAlgorithm encryption)
        {
            int encryp = 1;
            if (encryption == Dot11CipherAlgorithm.Dot11CCMP)
            {
                encryp = 0;
            }
            else
            {
                encryp = 1;
            }
            return encryp;
        }

        #endregion Data Manipulation Functions

        #region Private Functions

        #region NavigationCommand Functions

        /// <summary>
        /// Counts failures instead of returning at the first one, so every invalid field is flagged
        /// before the single error dialog.
        /// </summary>
        public void NextPage()
        {
            int counter = 0;
            IsSSIDValid = true;
            IsWEPKeyValid = true;
            IsPresharedKeyValid = true;

            #region Input Validations

            // An SSID must be 1 to 32 characters long; null and empty strings fail.
            if (string.IsNullOrEmpty(SSID) || SSID.Length > 32)
            {
                IsSSIDValid = false;
                counter++;
            }

            // The WEP key is checked only while WEP is on, so an unused key field never blocks
            // Next.
            if (WEPEncryption == 1 && !inputChecker.WEPValidator(WEPKey))
            {
                IsWEPKeyValid = false;
                counter++;
            }

            if (IsPresharedEnabled)
            {
                // An empty key fails before the validator runs.
                if (
                    string.IsNullOrEmpty(PresharedKey) ||
                    !inputChecker.PresharedKeyValidator(
                        PresharedKey)
                    )
                {
                    IsPresharedKeyValid = false;
                    counter++;
                }
            }

            #endregion Input Validations
            if (counter > 0)
            {
                // Shows the error through the application dispatcher and stops, so no login is
                // tried with invalid settings.
                Application.Current.Dispatcher.BeginInvoke((Action)delegate { MessageDialog.ShowError(HP.Resources.ERR_WIFICONFIGINVALID); });
                return;
            }

            #region Navigation
            // While the loading screen is shown, CanExecute disables Next and Back until
            // ConnectWiFiAccessPoint hides it.
            mainVM.ShowLoadingScreen();

            // Login and connect run off the UI thread so the window stays responsive. A shutdown
            // is queued at Background priority and the dispatcher loop is then run, so work
            // already queued to this thread's dispatcher at higher priority is processed before
            // the loop ends and the thread exits.
            Thread tConnectWiFi = new Thread(() =>
            {
                ConnectWiFiAccessPoint();
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                System.Windows.Threading.Dispatcher.Run();
            });
            // WPF objects created on this thread, such as the next page's view model, need an STA
            // thread.
            tConnectWiFi.SetApartmentState(ApartmentState.STA);
            tConnectWiFi.Start();

            #endregion Navigation
        }

        public void PrevPage()
        {
            #region Navigation
            mainVM.GoBack();
            #endregion Navigation
        }

        #endregion NavigationCommand Functions

        /// <summary>
        /// Runs on the worker thread started by NextPage. It logs in again with the credentials
        /// held by mainVM, stores the token, and sends selectedAccessPoint. Every path hides the
        /// loading screen; failure paths show ERR_APINFO.
        /// </summary>
        private void ConnectWiFiAccessPoint()
        {
            Log.Info(String.Format("Selected AP: [SSID: {0}] [BSSID: {1}] [Security: {2}]", selectedAccessPoint.SSID, selectedAccessPoint.BSSID, selectedAccessPoint.Security.ToString()));

            DeviceController.LoginResult result = DeviceController.LoginResult.FAILED;
            USERTOKEN_ENTRY userToken = deviceController.LoginViaUserInput(targetDevice.IP, mainVM.Username, mainVM.Password, mainVM.AuthMode, out result);
            // Stored even when null, so a failed login also clears the earlier token held by
            // mainVM.
            mainVM.UserToken = userToken;
            if (userToken != null)
            {
                if (deviceController.ConnectWiFiAccessPoint(targetDevice.IP, mainVM.UserToken, selectedAccessPoint))
                {
                    mainVM.HideLoadingScreen();
                    mainVM.ChangeViewModel(new SetupCompleteInformationViewModel(mainVM));
                }
                else
                {
                    mainVM.HideLoadingScreen();
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate { MessageDialog.ShowError(HP.Resources.ERR_APINFO); });
                }
            }
            else
            {
                mainVM.HideLoadingScreen();
                Application.Current.Dispatcher.BeginInvoke((Action) delegate
                {
                    MessageDialog.ShowError(HP.Resources.ERR_APINFO);
                });
            }
        }

        /// <summary>
        /// Inverse of the combo order used by NetworkAuthentication; out-of-range indexes fall back
        /// to Open.
        /// </summary>
        private Dot11AuthAlgorithm MapIndexToAuth(int index)
        {
            Dot11AuthAlgorithm auth = Dot11AuthAlgorithm.Open;
            switch (index)
            {
                case 0:
                    auth = Dot11AuthAlgorithm.Open;
                    break;
                case 1:
                    auth = Dot11AuthAlgorithm.WPAPSK;
                    break;
                case 2:
                    auth = Dot11AuthAlgorithm.RSNAPSK;
                    break;
                case 3:
                    auth = Dot11AuthAlgorithm.WPA;
                    break;
                case 4:
                    auth = Dot11AuthAlgorithm.RSNA;
                    break;
                default:
                    auth = Dot11AuthAlgorithm.Open;
                    break;
            }

            return auth;
        }

        /// <summary>
        /// Depends on selectedAccessPoint.Security, so Security must already hold the new mode.
        /// Open keeps the current cipher (none or WEP). WPA and WPAPSK give TKIP for index 1 and
        /// CCMP otherwise. RSNA and RSNAPSK always give CCMP, and any other mode gives no cipher.
        /// </summary>
        private Dot11CipherAlgorithm MapIndexToEncryption(int index)
        {
            Dot11CipherAlgorithm algorithm = Dot11CipherAlgorithm.Dot11None;
            switch (selectedAccessPoint.Security)
            {
                case Dot11AuthAlgorithm.Open:
                    algorithm = selectedAccessPoint.Encryption;
                    break;
                case Dot11AuthAlgorithm.WPA:
				case Dot11AuthAlgorithm.WPAPSK:
                    {
                        algorithm = index == 1 ? Dot11CipherAlgorithm.Dot11TKIP : Dot11CipherAlgorithm.Dot11CCMP;
                        break;
                    }
                case Dot11AuthAlgorithm.RSNA:
                case Dot11AuthAlgorithm.RSNAPSK:
                    {
                        algorithm = Dot11CipherAlgorithm.Dot11CCMP;
                        break;
                    }
                default:
                    algorithm = Dot11CipherAlgorithm.Dot11None;
                    break;
            }

            return algorithm;
        }

        /// <summary>
        /// Keeps the stored index and the derived cipher in step; called whenever the encryption
        /// index or the auth mode changes.
        /// </summary>
        private void UpdateEncryption(int encryption)
        {
            selectedAccessPoint.EncryptionIndex = encryption;
            selectedAccessPoint.Encryption = MapIndexToEncryption(encryption);
        }

        #endregion Private Functions
    }
}
