/*
 * For local discovery, lets the user choose which address families to scan: IPv4, IPv6 or both.
 * Next is enabled only while at least one box is checked. NextPage maps the boxes to a
 * LocalNetworkMode in mainVM.WifiWindow.Parameters and then always opens the communication
 * settings page.
 */
using Jalrovik.CSharp.Common.Helpers;
using System.Windows;
using System.Windows.Input;
using Fenvevo.Device.Applications.AddDeviceWizard;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class DiscoveryTypeSelectionViewModel : ObservableObject, IPageViewModel
    {
        private MainDiscoveryWindowViewModel mainVM { get; set; }

        public DiscoveryTypeSelectionViewModel(MainDiscoveryWindowViewModel mainVM)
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
                // The second lambda is the command's can-execute test. It keeps Next disabled
                // while both boxes are clear.
                return this.nextPageCommand ??
                    (this.nextPageCommand = new RelayCommand(p => NextPage(), p => ipv4Checked || ipv6Checked));
            }
        }

        // for prev button
        private ICommand prevPageCommand;

        public ICommand PrevPageCommand
        {
            get
            {
                // Created once on first read and reused.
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
                // parameter.
                return new RelayCommand(o => ((Window)o).Close(),
                                                        o => true);
            }
        }
        #endregion

        #region ipv4Check
        /// <summary>
        /// IPv4 starts checked, so Next is enabled when the page first opens.
        /// </summary>
        private bool ipv4Checked = true;

        public bool IPv4Checked
        {
            get
            {
                return ipv4Checked;
            }
            set
            {
                ipv4Checked = value;
                OnPropertyChanged("IPv4Checked");
            }
        }
        #endregion

        #region ipv6Check
        private bool ipv6Checked;

        public bool IPv6Checked
        {
            get
            {
                return ipv6Checked;
            }
            set
            {
                ipv6Checked = value;
                OnPropertyChanged("IPv6Checked");
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// The NextPageCommand function
        /// </summary>
        public void NextPage()
        {
            // Both boxes map to All, one box maps to its own family, and if neither is checked
            // LocalMode keeps its previous value.
            if (ipv4Checked && ipv6Checked)
            {
                mainVM.WifiWindow.Parameters.LocalMode = LocalNetworkMode.All;
            }
            else if (ipv4Checked)
            {
                mainVM.WifiWindow.Parameters.LocalMode = LocalNetworkMode.IPv4;
            }
            else if (ipv6Checked)
            {
                mainVM.WifiWindow.Parameters.LocalMode = LocalNetworkMode.IPv6;
            }
            // Navigation happens in every case, after LocalMode is set.
            mainVM.ChangeViewModel(new CommunicationSettingsViewModel(mainVM));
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
