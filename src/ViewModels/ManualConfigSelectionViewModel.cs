/*
 * Offers easy or enhanced setup and prepares discovery for the chosen path. For easy setup,
 * NextPage writes easy discovery settings into the main view model's shared Parameters and opens
 * the device selection page, which starts discovery at once. For enhanced setup, it raises the
 * main view model's window-open event instead of changing pages. Reinitialize resets Parameters to
 * the defaults when this page is shown again after going back.
 */
using System.Windows;
using System.Windows.Input;
using Jalrovik.CSharp.Common.Helpers;
using Fenvevo.Device.Applications.AddDeviceWizard;

namespace Jalrovik.CSharp.Common.ViewModels
{	
    public class ManualConfigSelectionViewModel : ObservableObject, IPageViewModel 
    {
        WifiSetupToolMainWindowViewModel mainVM { get; set; }

        public ManualConfigSelectionViewModel(WifiSetupToolMainWindowViewModel mainVM, bool enableEasySetup)
        {
            this.mainVM = mainVM;
            this.EnableEasySetup = enableEasySetup;
            // When easy setup is disabled, the advanced option is forced on so that NextPage still
            // has a valid choice.
            if (!this.EnableEasySetup)
            {
                this.AdvancedSetupIsChecked = true;
                this.EasySetupIsChecked = false;
            }
        }

        #region IPageViewModel interface implementations

        public string Name
        {
            get
            {
                return "Easy or Enhanced Setup Dialog";
            }
        }

        public void Reinitialize()
        {
            // Undoes the mode changes that NextPage wrote into the shared parameters before moving
            // on.
            mainVM.Parameters = DiscoveryParameters.Default;
        }
        #endregion

        #region ViewModel Props

        /// <summary>
        /// Easy is the starting choice, and the constructor switches to advanced when easy setup is
        /// disabled.
        /// </summary>
        bool easySetupIsChecked = true;

        bool advancedSetupIsChecked;
        bool enableEasySetup;

        public bool EasySetupIsChecked
        {
            get
            {
                return easySetupIsChecked;
            }
            set
            {
                easySetupIsChecked = value;
                OnPropertyChanged("EasySetupIsChecked");
            }
        }

        public bool AdvancedSetupIsChecked
        {
            get
            {
                return advancedSetupIsChecked;
            }
            set
            {
                advancedSetupIsChecked = value;
                OnPropertyChanged("AdvancedSetupIsChecked");
            }
        }

        public bool EnableEasySetup
        {
            get
            {
                return enableEasySetup;
            }
            set
            {
                enableEasySetup = value;
                OnPropertyChanged("EnableEasySetup");
            }
        }

        #endregion

        #region Commands
        ICommand nextPageCommand;
        public ICommand NextPageCommand
        {
            get
            {
                return nextPageCommand ??
                    (nextPageCommand = new RelayCommand(p => NextPage()));
            }
        }

        ICommand prevPageCommand;
        public ICommand PrevPageCommand
        {
            get
            {
                return prevPageCommand ??
                    (prevPageCommand = new RelayCommand(p => PrevPage()));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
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

        #region "METHODS"
        public void NextPage()
        {
            // Easy wins when both flags are set, and nothing happens when neither is set.
            if (easySetupIsChecked)
            {
                // These must be set before DeviceSelectionViewModel is constructed, because its
                // constructor starts discovery with mainVM.Parameters.
                mainVM.Parameters.Mode = DiscoveryMode.Easy;
                mainVM.Parameters.LocalMode = LocalNetworkMode.MACAddress;
                mainVM.ChangeViewModel(new DeviceSelectionViewModel(mainVM, true));
            }
            else if (advancedSetupIsChecked)
            {
                this.ShowDiscovery();
            }
        }

        public void PrevPage()
        {
            mainVM.GoBack();
        }

        /// <summary>
        /// Does not change pages. It only asks the main view model to raise OpenWindowEvent.
        /// </summary>
        public void ShowDiscovery()
        {
            mainVM.OpenWindow();
        }
        #endregion

    }
}
