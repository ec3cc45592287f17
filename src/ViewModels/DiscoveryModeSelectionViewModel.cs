/*
 * First wizard page, offering Express or Custom discovery. Express fixes the parameters to local
 * IPv4 discovery and jumps straight to the confirmation page. Custom opens the method selection
 * page. This page has no Next or Prev command; only Cancel, Express and Custom.
 */
using Jalrovik.CSharp.Common.Helpers;
using System.Windows;
using System.Windows.Input;
using Fenvevo.Device.Applications.AddDeviceWizard;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class DiscoveryModeSelectionViewModel : ObservableObject, IPageViewModel
    {
        private MainDiscoveryWindowViewModel mainVM { get; set; }

        public DiscoveryModeSelectionViewModel(MainDiscoveryWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        #region IPageViewModel Members
        public string Name
        {
            get { return "Device Discovery Dialog"; }
        }

        /// <summary>
        /// Implements the virtual Reinitialize function of the IPageViewModel.
        /// </summary>
        public void Reinitialize()
        { }

        #endregion

        #region ButtonEventhandler

        // for cancel button
        /// <summary>
        /// Closes the Discovery Window.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on every read; the hosting Window must be the command
                // parameter.
                return new RelayCommand(o => ((Window)o).Close(),
                                                        o => true);
            }
        }

        // for express button
        private ICommand expressPageCommand;

        public ICommand ExpressCommand
        {
            get
            {
                return this.expressPageCommand ??
                    (this.expressPageCommand = new RelayCommand(p => ExpressPage()));
            }
        }

        // for custom button
        private ICommand customPageCommand;

        public ICommand CustomCommand
        {
            get
            {
                return this.customPageCommand ??
                    (this.customPageCommand = new RelayCommand(p => CustomPage()));
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Defines the action for the Express Discovery.
        /// </summary>
        public void ExpressPage()
        {
            // These three values are set before the confirmation page is created, because its
            // constructor reads them. The method, type and communication settings pages are
            // skipped, so the SNMP fields keep whatever Parameters already holds.
            mainVM.WifiWindow.Parameters.IsExpress = true;
            mainVM.WifiWindow.Parameters.Mode = DiscoveryMode.Local;
            mainVM.WifiWindow.Parameters.LocalMode = LocalNetworkMode.IPv4;
            mainVM.ChangeViewModel(new ConfirmDiscoveryViewModel(mainVM));
        }

        /// <summary>
        /// Defines the action for the User-Defined Discovery.
        /// </summary>
        public void CustomPage()
        {
            // Custom leaves IsExpress as it is and only navigates.
            mainVM.ChangeViewModel(new DiscoveryMethodSelectionViewModel(mainVM));
        }
        #endregion
    }
}
