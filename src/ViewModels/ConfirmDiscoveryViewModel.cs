/*
 * Final wizard page. It turns the discovery parameters gathered by earlier pages into one summary
 * text and, on Finish, closes the discovery window and switches the WiFi window to device
 * selection. The summary is built once, in the constructor, from mainVM.WifiWindow.Parameters.
 * Information has no setter or change notification, so later edits to Parameters show only in a
 * newly created instance.
 */
using Jalrovik.CSharp.Common.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Fenvevo.Device.Applications.AddDeviceWizard;
using HelperClasses.Properties;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class ConfirmDiscoveryViewModel : ObservableObject, IPageViewModel
    {
        private MainDiscoveryWindowViewModel mainVM { get; set; }

        public ConfirmDiscoveryViewModel(MainDiscoveryWindowViewModel mainVM)
        {
            // mainVM must be assigned before setInformation runs, because it reads Parameters
            // through it.
            this.mainVM = mainVM;

            /* set the string content */
            setInformation();
        }

        #region IPageViewModel Members
        public string Name
        {
            get { return "Confirm Discovery Dialog"; }
        }

        /// <summary>
        /// Implements the virtual Reinitialize function of the IPageViewModel.
        /// </summary>
        public void Reinitialize()
        { }
        #endregion

        #region ButtonEventhandler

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
                // A new command is built on every read, and the hosting Window must be the command
                // parameter.
                return new RelayCommand(o => ((Window)o).Close(),
                                                        o => true);
            }
        }

        // for Finish button
        private ICommand finishCommand;

        public ICommand FinishCommand
        {
            get
            {
                // Created once on first read and reused.
                return this.finishCommand ??
                    (this.finishCommand = new RelayCommand(p => Finish()));
            }
        }
        #endregion

        #region Information
        private string information;

        public string Information
        {
           get { return information; }
        }
        #endregion
        #region Method
        /// <summary>
        /// The PrevPageCommand function
        /// </summary>
        public void PrevPage()
        {
            mainVM.GoBack();
        }

        /// <summary>
        /// The FinishCommand function
        /// </summary>
        public void Finish()
        {
            // Runs CloseAction first and then changes the WiFi window's page, both reached through
            // mainVM.
            mainVM.CloseAction.Invoke();
            mainVM.WifiWindow.ChangeViewModel(new DeviceSelectionViewModel(mainVM.WifiWindow, false));
        }

        public void setInformation()
        {
            // The text is built in two parts: the discovery-mode section, then the communication
            // settings.
            string msg = string.Empty;
            msg += Resources.IPv6_DISCOVERY_MODE;
            // A Mode other than the three handled adds only the mode heading.
            if (mainVM.WifiWindow.Parameters.Mode.Equals(DiscoveryMode.Local))
            {
                msg += Resources.IPv6_LOCAL_NETWORK_DISCOVERY + Environment.NewLine;
                msg += Resources.IPv6_DISCOVERY_TYPES;
                // A LocalMode other than the three handled adds no type text before the newline.
                if (mainVM.WifiWindow.Parameters.LocalMode.Equals(LocalNetworkMode.All))
                {
                    msg += Resources.IPv6_IPV4_AND_IPV6;
                }
                else if (mainVM.WifiWindow.Parameters.LocalMode.Equals(LocalNetworkMode.IPv4))
                {
                    msg += Resources.IPv6_IPV4;
                }
                else if (mainVM.WifiWindow.Parameters.LocalMode.Equals(LocalNetworkMode.IPv6))
                {
                    msg += Resources.IPv6_IPV6;
                }
                msg += Environment.NewLine;
            }

            else if (mainVM.WifiWindow.Parameters.Mode.Equals(DiscoveryMode.SpecifiedAddress))
            {
                msg += Resources.IPv6_SPECIFIED_ADDRESS_DISCOVERY + Environment.NewLine;
                msg += Resources.IPv6_TARGETS + Environment.NewLine;
                foreach (string addr in mainVM.WifiWindow.Parameters.Addresses)
                {
                    // Each target address goes on its own tab-indented line.
                    msg += "\t" + addr + Environment.NewLine;
                }
            }
            else if (mainVM.WifiWindow.Parameters.Mode.Equals(DiscoveryMode.SpecifiedRange))
            {
                msg += Resources.IPv6_SPECIFIED_RANGE_DISCOVERY + Environment.NewLine;
                msg += Resources.IPv6_RANGES + Environment.NewLine;
                foreach (IPRange iprange in mainVM.WifiWindow.Parameters.Ranges)
                {
                    // Each range is shown as "first - last" on its own line.
                    msg += "\t" + iprange.FirstIP + " - " + iprange.LastIP + Environment.NewLine;
                }
            }

            msg += Environment.NewLine + Resources.IPv6_COMMUNICATION_SETTINGS + Environment.NewLine;
            // The V1 label is shown only for V1; any other version shows the V3 label.
            msg += "\t" + Resources.IPv6_SNMP_VERSION + (mainVM.WifiWindow.Parameters.SnmpVersion.Equals(SnmpProtocolVersion.V1) == true ? 
                                                            Resources.IPv6_SNMP_V1 : Resources.IPv6_SNMP_V3) + Environment.NewLine;  
  
            // Integer division undoes the ×1000 applied on the settings page, so 10000 is shown as
            // 10.
            msg += "\t" + Resources.IPv6_COMMUNICATION_TIMEOUT
                + (mainVM.WifiWindow.Parameters.SnmpTimeout / 1000);
            msg += Resources.IPv6_SECONDS_SUFFIX + Environment.NewLine;

            msg += "\t" + Resources.IPv6_COMMUNICATION_RETRIES
                + mainVM.WifiWindow.Parameters.SnmpRetries + Environment.NewLine;

            // V1 shows the read community; any other version shows the v3 user, password,
            // authentication and encryption lines.
            if (mainVM.WifiWindow.Parameters.SnmpVersion.Equals(SnmpProtocolVersion.V1))
            {
                msg += "\t" + Resources.IPv6_READ_COMMUNITY + mainVM.WifiWindow.Parameters.ReadCommunity
                    + Environment.NewLine;
            }

            else
            {
                msg += "\t" + Resources.IPv6_SNMP_USERNAME + mainVM.WifiWindow.Parameters.UserName
                        + Environment.NewLine;

                msg += "\t" + Resources.IPv6_SNMP_PASSWORD;

                // One asterisk per character shows the password's length but not its content; an
                // empty password shows none.
                for (int i = 0; i < mainVM.WifiWindow.Parameters.Password.Length; i++)
                {
                    msg += "*";
                }
                msg += Environment.NewLine;
                msg += "\t" + Resources.IPv6_SNMP_AUTHENTICATION;
                if(mainVM.WifiWindow.Parameters.AuthenticationEnabled == true)
                {
                    // The enum value is appended by its member name.
                    msg+=mainVM.WifiWindow.Parameters.AuthenticationMethod;
                }
                else
                {
                    msg+=Resources.IPv6_DISABLED;
                }
                msg += Environment.NewLine;
                msg += "\t" + Resources.IPv6_SNMP_ENCRYPTION;
                 if(mainVM.WifiWindow.Parameters.EncryptionEnabled == true)
                 {
                     msg+=mainVM.WifiWindow.Parameters.EncryptionMode;
                 }
                 else
                 {
                     msg+=Resources.IPv6_DISABLED;
                    }
                msg += Environment.NewLine;
            }

            information = msg;
        }
        #endregion
    }
}
