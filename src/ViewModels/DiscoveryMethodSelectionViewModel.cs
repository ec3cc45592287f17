/*
 * Wizard page where the user chooses how to find devices: the local network, specific addresses,
 * or an address range. The choice is held in three flags bound to the view. NextPage checks them
 * in the order local, address, range. It writes the matching DiscoveryMode into
 * mainVM.WifiWindow.Parameters and opens the page for that mode. If no flag is true, Next does
 * nothing.
 */
using Jalrovik.CSharp.Common.Helpers;
using System.Windows;
using System.Windows.Input;
using Fenvevo.Device.Applications.AddDeviceWizard;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class DiscoveryMethodSelectionViewModel : ObservableObject, IPageViewModel
    {
        /// <summary>
        /// Shared wizard host that carries Parameters and the page navigation.
        /// </summary>
        private MainDiscoveryWindowViewModel mainVM { get; set; }

        public DiscoveryMethodSelectionViewModel(MainDiscoveryWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        #region IPageViewModel Members
        public string Name
        {
            get { return "Select Discovery Dialog"; }
        }

        /// <summary>
        /// Implements the virtual Reinitialize function of the IPageViewModel.
        /// </summary>
        public void Reinitialize()
        { }
        #endregion

        #region ButtonEventhandler

        // for next button
        private ICommand nextPageCommand;

        public ICommand NextPageCommand
        {
            get
            {
                // Created on first read and reused, so every binding shares one instance.
                return this.nextPageCommand ??
                    (this.nextPageCommand = new RelayCommand(p => NextPage()));
            }
        }

        // for prev button
        private ICommand prevPageCommand;

        public ICommand PrevPageCommand
        {
            get
            {
                return this.prevPageCommand ??
                    (this.prevPageCommand = new RelayCommand(p => PrevPage()));
            }
        }

        // for cancel button
        /// <summary>
        /// Closes the Discovery Window.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on every read; the hosting Window must be passed as the
                // command parameter.
                return new RelayCommand(o => ((Window)o).Close(),
                                                        o => true);
            }
        }
        #endregion

        #region rbLocalIsChecked
        /// <summary>
        /// Local starts selected, so Next works without any change. The setters do not clear the
        /// other flags.
        /// </summary>
        private bool rbLocalIsChecked = true;

        public bool RbLocalIsChecked
        {
            get
            {
                return rbLocalIsChecked;
            }
            set
            {
                rbLocalIsChecked = value;
                OnPropertyChanged("RbLocalIsChecked");
            }
        }
        #endregion

        #region rbIPIsChecked
        private bool rbIPIsChecked;

        public bool RbIPIsChecked
        {
            get
            {
                return rbIPIsChecked;
            }
            set
            {
                rbIPIsChecked = value;
                OnPropertyChanged("RbIPIsChecked");
            }
        }
        #endregion
        #region rbIPRangeIsChecked
        private bool rbIPRangeIsChecked;

        public bool RbIPRangeIsChecked
        {
            get
            {
                return rbIPRangeIsChecked;
            }
            set
            {
                rbIPRangeIsChecked = value;
                OnPropertyChanged("RbIPRangeIsChecked");
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// The NextPageCommand function
        /// </summary>
        public void NextPage()
        {
            // If more than one flag is true, the first in this order wins.
            if (rbLocalIsChecked)
            {
                mainVM.WifiWindow.Parameters.Mode = DiscoveryMode.Local;
                mainVM.ChangeViewModel(new DiscoveryTypeSelectionViewModel(mainVM));
            }
            else if (rbIPIsChecked)
            {
                mainVM.WifiWindow.Parameters.Mode = DiscoveryMode.SpecifiedAddress;
                // Each branch sets Mode before creating the next page, so that page and later ones
                // see the choice.
                mainVM.ChangeViewModel(new SpecifiedAddressViewModel(mainVM));
            }
            else if (rbIPRangeIsChecked)
            {
                mainVM.WifiWindow.Parameters.Mode = DiscoveryMode.SpecifiedRange;
                mainVM.ChangeViewModel(new SpecifiedAddressRangeViewModel(	mainVM));
            }
        }

        /// <summary>
        /// The PrevPageCommand function
        /// </summary>
        public void PrevPage()
        {
            // Returns to the previous page through the host.
            mainVM.GoBack();
        }
        #endregion
    }
}
