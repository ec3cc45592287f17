/*
 * Lists the wireless networks a target device reports and lets the user pick one, or choose manual
 * setup, before opening the access point settings page. The constructor shows the loading screen
 * and starts discovery with the token already held by the main view model; Refresh logs in again
 * first. Discovery runs on a background thread, and its completion handler switches to the UI
 * dispatcher to refill AccessPoints, or turns on manual setup when nothing is found. NotBusy and
 * UseManualSetup together decide whether the list can be used. accessPointCache keeps a copy of
 * the chosen network so Reinitialize can undo edits made on the settings page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;
using Jalrovik.CSharp.Common.Models;
using Jalrovik.CSharp.Common.Services;
using HP = HelperClasses.Properties;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class AccessPointsViewModel : ObservableObject, IPageViewModel
    {
        #region Private Variables

        #region Objects

        private Device targetDevice;
		private AccessPoint selectedAccessPoint;
		/// <summary>
		/// Copy of the SSID, Security and Encryption of the chosen network. The settings page
		/// writes the user's edits into the same AccessPoint object, so this copy is what
		/// Reinitialize restores.
		/// </summary>
		private AccessPoint accessPointCache;

		private ObservableCollection<AccessPoint> accessPoints;
        private WifiSetupTool.Services.DeviceWifiSettingsService wifiSettings;
        private DeviceController deviceController;
        private LoggerService Log;

        private WifiSetupToolMainWindowViewModel mainVM { get; set; }

        #endregion Objects

        #region UI

        private ICommand nextPageCommand;
        private ICommand prevPageCommand;
        private ICommand refreshListCommand;

        /// <summary>
        /// True while the list can be used; false during discovery and in manual mode.
        /// </summary>
        private Boolean notBusy = true;
        private Boolean useManualSetup;

        #endregion

        #endregion Private Variables

        #region Constructors

        public AccessPointsViewModel(WifiSetupToolMainWindowViewModel mainVM, Device targetDevice)
        {
            Log = new LoggerService(typeof(AccessPointSettingsViewModel));
            this.mainVM = mainVM;
            this.targetDevice = targetDevice;
		    accessPointCache = new AccessPoint();

			// The list stays disabled until the discovery handler reports a result.
			NotBusy = false;
            deviceController = new DeviceController();
			wifiSettings = new WifiSetupTool.Services.DeviceWifiSettingsService(true);
			StartWirelessNetworkDiscovery(false);
        }

        #endregion Constructors

        #region Public Functions

        public string Name
		{
		    get { return @"Access Points Dialog"; }
		}

        /// <summary>
        /// Run when the user comes back to this page. It re-enables the list unless manual mode is
        /// on, and restores the three fields that the settings page may have changed on the shared
        /// object.
        /// </summary>
        public void Reinitialize()
        {
		    if (!UseManualSetup)
		    {
		        NotBusy = true;
		    }

		    if (SelectedAccessPoint != null && accessPointCache != null)
		    {
		        
		        SelectedAccessPoint.SSID = accessPointCache.SSID;
		        SelectedAccessPoint.Security = accessPointCache.Security;
		        SelectedAccessPoint.Encryption = accessPointCache.Encryption;
		    }
        }

        public AccessPoint SelectedAccessPoint
        {
            get
            {
                return selectedAccessPoint;
            }
            set
            {
                if (value != selectedAccessPoint)
                {
                    selectedAccessPoint = value;
                    OnPropertyChanged("SelectedAccessPoint");
                }
            }
        }

        #region Page Navigation Commands

        public ICommand NextPageCommand
		{
			get
			{
				if (nextPageCommand == null)
				{
					// Next needs either a selected network or manual mode, and is disabled while
					// the loading screen is up.
					nextPageCommand = new RelayCommand(
                        p => NextPage(),
                        p => !mainVM.LoadingScreenShown && (SelectedAccessPoint != null || UseManualSetup));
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

		#endregion

        #endregion Public Functions

        #region Public Properties

        #region External Commands

        public ICommand CancelCommand
        {
            get
            {
                // The command parameter must be the Window to close, or the cast throws.
                return new RelayCommand(o =>
                {
                    ((Window)o).Close();
                });
            }
        }

        public ICommand RefreshListCommand
        {
            get
            {
                if (refreshListCommand == null)
                {
                    // Refresh repeats the login before discovery; see
                    // StartWirelessNetworkDiscovery.
                    refreshListCommand = new RelayCommand(
                        p => StartWirelessNetworkDiscovery(true),
                        p =>  !mainVM.LoadingScreenShown);
                }
                return refreshListCommand;
            }
        }

        #endregion External Commands

        #region Wireless Network Properties

        public ObservableCollection<AccessPoint> AccessPoints
        {
            get
            {
                // Created on first access so bindings and the discovery handler never see null.
                if (accessPoints == null)
                {
                    accessPoints = new ObservableCollection<AccessPoint>();
                }

                return accessPoints;
            }
            set
            {
                accessPoints = value;
                OnPropertyChanged("AccessPoints");
            }
        }

        public Boolean UseManualSetup
        {
            get { return useManualSetup; }
            set
            {
                if (value != useManualSetup)
                {
                    useManualSetup = value;
                    // Manual mode and the list exclude each other: turning manual mode on disables
                    // the list, and turning it off enables it.
                    NotBusy = !useManualSetup;
                    OnPropertyChanged("UseManualSetup");
                }
            }
        }

        public Boolean NotBusy
        {
            get { return notBusy; }
            set
            {
                if (value != notBusy)
                {
                    notBusy = value;
                    OnPropertyChanged("NotBusy");
                }
            }
        }

        #endregion Wireless Network Properties

        #endregion Public Properties

        #region Private Functions

        #region NavigationCommand Functions

        public void NextPage()
        {
            #region Navigation

            // When the list is disabled, any leftover selection is dropped, so the settings page
            // gets null and starts from an empty access point.
            if (!NotBusy)
            {
                SelectedAccessPoint = null;
		    }

			if (SelectedAccessPoint != null)
			{
			    accessPointCache.SSID = SelectedAccessPoint.SSID;
			    accessPointCache.Security = SelectedAccessPoint.Security;
			    accessPointCache.Encryption = SelectedAccessPoint.Encryption;
			}
            

			// false tells the settings page to use this selection rather than reading the current
			// access point from a settings service.
			mainVM.ChangeViewModel(new AccessPointSettingsViewModel(mainVM, targetDevice, SelectedAccessPoint, false));
            #endregion Navigation
        }

        public void PrevPage()
        {
            #region Navigation
            mainVM.GoBack();
            #endregion Navigation
        }

        #endregion NavigationCommand Functions

        private void DiscoverWirelessNetworks()
        {
            Log.Info(">>>>> DiscoverWirelessNetworks()");
            NotBusy = false;
            // Removing the handler before adding it leaves it subscribed only once, however many
            // times Refresh runs.
            wifiSettings.WirelessNetworkListDiscoverComplete -= OnWirelessNetworksDiscovered;
            wifiSettings.WirelessNetworkListDiscoverComplete += OnWirelessNetworksDiscovered;
            wifiSettings.FetchWirelessNetworksFromDevice(mainVM.UserToken, targetDevice.IP);
            Log.Info("<<<<< DiscoverWirelessNetworks()");
        }

        private void OnWirelessNetworksDiscovered(object sender, FoundWirelessNetworkListArgs args)
        {
            Log.Info(">>>>> OnWirelessNetworksDiscovered()");
            // The event may be raised off the UI thread. The bound collection and the dialogs are
            // changed through the application dispatcher.
            Application.Current.Dispatcher.BeginInvoke((Action)delegate 
            {
                // A null result or an empty list switches to manual setup and clears any earlier
                // entries.
                if (args == null || args.AccessPoints == null || args.AccessPoints.Count == 0)
                {
                    mainVM.HideLoadingScreen(); 
                    UseManualSetup = true; 
                    NotBusy = false;
                    MessageDialog.ShowError(HP.Resources.ERR_NOACCESSPOINT);
                    AccessPoints.Clear();
                }
                else if (args.AccessPoints.Count > 0)
                {
                    AccessPoints.Clear();
                    foreach (AccessPoint item in args.AccessPoints)
                    {
                        AccessPoints.Add(item);
                    }

                    // Leaves the list disabled if the user turned on manual mode while discovery
                    // was running.
                    if (!UseManualSetup)
                    {
                        NotBusy = true;
                    }
                }

                mainVM.HideLoadingScreen();
            });
            Log.Info("<<<<< OnWirelessNetworksDiscovered()");
        }

        /// <summary>
        /// Shows the loading screen, which stays up until the discovery handler hides it, or is
        /// hidden at once if there is no token.
        /// </summary>
        private void StartWirelessNetworkDiscovery(bool refresh)
        {
            mainVM.ShowLoadingScreen();

            if (refresh)
            {
                DeviceController.LoginResult result = DeviceController.LoginResult.FAILED;
                USERTOKEN_ENTRY userToken = deviceController.LoginViaUserInput(targetDevice.IP, mainVM.Username, mainVM.Password, mainVM.AuthMode, out result);
                Log.Error("StartWirelessNetworkDiscovery() - Login error: " + result.ToString());
                mainVM.UserToken = userToken;
            }

            // Discovery needs a user token. Without one, the loading screen is removed and a login
            // error is shown.
            if (mainVM.UserToken != null)
            {
                Thread tWifiConfig = new Thread(DiscoverWirelessNetworks);
                tWifiConfig.Start();
                NotBusy = false;
            }
            else
            {
                mainVM.HideLoadingScreen();
                Application.Current.Dispatcher.BeginInvoke((Action) delegate
                {
                    NotBusy = true;
                    MessageDialog.ShowError(HP.Resources.ERR_LOGIN);
                });
            }
        }

        #endregion Private Functions

    }
}
