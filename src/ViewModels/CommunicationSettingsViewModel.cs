/*
 * Wizard page that collects SNMP communication settings: timeout, retries, protocol version, the
 * v1/v2 read community, and v3 username, password, hash and encryption choices. The string setters
 * flag bad input as it is typed through the matching Invalid properties. NextPage repeats those
 * checks together with the timeout and retry range checks before anything is committed. Only when
 * every check passes does it copy the values into mainVM.WifiWindow.Parameters and move to the
 * confirmation page. Back returns through mainVM.GoBack, and Cancel closes the window passed as
 * the command parameter.
 */
using Jalrovik.CSharp.Common.Helpers;
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows;
using Fenvevo.Device.Applications.AddDeviceWizard;
using Jalrovik.CSharp.Common.Models;
using HelperClasses.Properties;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class CommunicationSettingsViewModel : ObservableObject, IPageViewModel
    {
        /// <summary>
        /// Shared wizard host; the values NextPage writes into its WifiWindow.Parameters are the
        /// ones later pages read.
        /// </summary>
        private MainDiscoveryWindowViewModel mainVM { get; set; }

        public CommunicationSettingsViewModel(MainDiscoveryWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        #region IPageViewModel Members

        public string Name
        {
            get { return "Communication Settings Dialog"; }
        }

        /// <summary>
        /// Implements the virtual Reinitialize function of the IPageViewModel.
        /// </summary>
        public void Reinitialize()
        { }
        #endregion

        #region NextButtonEventhandler

        // for next button
        private ICommand nextPageCommand;

        public ICommand NextPageCommand
        {
            get
            {
                // Created on first read and reused, so every binding gets the same command
                // instance.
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
                // A new command is built on every read. The binding must pass the hosting Window
                // as the parameter, because the cast fails on anything else.
                return new RelayCommand(o => ((Window)o).Close(),
                                                        o => true);
            }
        }

        #endregion

        #region Timeout
        /// <summary>
        /// Counted in whole units. NextPage accepts 5 to 120 and stores it multiplied by 1000, so
        /// the default 10 becomes SnmpTimeout 10000.
        /// </summary>
        private int timeout = 10;

        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
                OnPropertyChanged("Timeout");
            }
        }
        #endregion

        #region Retries
        /// <summary>
        /// Defaults to 0; NextPage accepts 0 to 5 inclusive.
        /// </summary>
        private int retries;

        public int Retries
        {
            get
            {
                return retries;
            }
            set
            {
                retries = value;
                OnPropertyChanged("Retries");
            }
        }
        #endregion
        #region Read Community
        /// <summary>
        /// Only validated by NextPage while SNMPv1v2IsChecked is true.
        /// </summary>
        private string readCommunity = "public";
        private bool readCommunityInvalid;

        public string ReadCommunity
        {
            get
            {
                return readCommunity;
            }
            set
            {
                readCommunity = value;
                // The flag is recomputed from the new value, and ReadCommunityInvalid raises its
                // own change notification before ReadCommunity does.
                ReadCommunityInvalid = !IsASCII(ReadCommunity);
                OnPropertyChanged("ReadCommunity");
            }
        }

        public bool ReadCommunityInvalid
        {
            get
            {
                return readCommunityInvalid;
            }
            set
            {
                readCommunityInvalid = value;
                OnPropertyChanged("ReadCommunityInvalid");
            }
        }
        #endregion

        #region SNMPv1v2isChecked
        /// <summary>
        /// NextPage reads this flag to choose which credentials to validate. The stored protocol
        /// version is taken from snmpv3IsChecked instead.
        /// </summary>
        private bool snmpv1v2IsChecked = true;

        public bool SNMPv1v2IsChecked
        {
            get
            {
                return snmpv1v2IsChecked;
            }
            set
            {
                snmpv1v2IsChecked = value;
                OnPropertyChanged("SNMPv1v2IsChecked");
            }
        }
        #endregion

        #region SNMPv3isChecked
        private bool snmpv3IsChecked;

        public bool SNMPv3IsChecked
        {
            get
            {
                return snmpv3IsChecked;
            }
            set
            {
                snmpv3IsChecked = value;
                OnPropertyChanged("SNMPv3IsChecked");
            }
        }
        #endregion

        #region AuthenticationisChecked
        private bool authenticationIsChecked;

        public bool AuthenticationIsChecked
        {
            get
            {
                return authenticationIsChecked;
            }
            set
            {
                authenticationIsChecked = value;
                OnPropertyChanged("AuthenticationIsChecked");
            }
        }
        #endregion

        #region PrivacyisChecked
        private bool privacyIsChecked;

        public bool PrivacyIsChecked
        {
            get
            {
                return privacyIsChecked;
            }
            set
            {
                privacyIsChecked = value;
                OnPropertyChanged("PrivacyIsChecked");
            }
        }
        #endregion

        #region Username
        /// <summary>
        /// An empty username passes IsASCII, so it is never flagged.
        /// </summary>
        private string username = "";
        private bool usernameInvalid;

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
                UsernameInvalid = !IsASCII(Username);
                OnPropertyChanged("Username");
            }
        }

        public bool UsernameInvalid
        {
            get
            {
                return usernameInvalid;
            }
            set
            {
                usernameInvalid = value;
                OnPropertyChanged("UsernameInvalid");
            }
        }
        #endregion

        #region Password
        private string password = "";
        private bool passwordInvalid;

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
                // An empty password counts as valid. Any other value must be 8 to 32 characters
                // inclusive, so a 7-character password sets PasswordInvalid. Password notifies
                // before PasswordInvalid does.
                if (Password != string.Empty)
                {
                    if (Password.Length < 8 || 
                        Password.Length > 32)
                    {
                        PasswordInvalid = true;
                        return;
                    }
                }
                PasswordInvalid = false;
            }
        }

        public bool PasswordInvalid
        {
            get
            {
                return passwordInvalid;
            }
            set
            {
                passwordInvalid = value;
                OnPropertyChanged("PasswordInvalid");
            }
        }
        #endregion

        #region Hash
        /// <summary>
        /// NextPage maps 0 to SHA1 and any other value to MD5.
        /// </summary>
        private int hash;

        public int Hash
        {
            get
            {
                return hash;
            }
            set
            {
                hash = value;
                OnPropertyChanged("Hash");
            }
        }
        #endregion

        #region Encryption
        /// <summary>
        /// NextPage maps 0 to AES128 and any other value to DES.
        /// </summary>
        private int encryption;
        public int Encryption
        {
            get
            {
                return encryption;
            }
            set
            {
                encryption = value;
                OnPropertyChanged("Encryption");
            }
        }
        #endregion
        #region Function
        /// <summary>
        /// Checks whether the string contains only ASCII characters.
        /// </summary>
        private bool IsASCII(string value)
        {
            // UTF-8 uses one byte per character only for U+0000 to U+007F. For example, "café" has
            // 4 characters but 5 bytes and fails. A null value throws from GetByteCount.
            return (Encoding.UTF8.GetByteCount(value) == value.Length);
        }
        /// <summary>
        /// The NextPageCommand function
        /// </summary>
        public void NextPage()
        {
            // Only whether the count is above zero matters; each failed check adds one.
            int warningCount = 0;
            if (Timeout < 5 || Timeout > 120)
            {
                warningCount++;
            }
            if (Retries < 0 || Retries > 5)
            {
                warningCount++;
            }
            if (SNMPv1v2IsChecked)
            {
                if (!IsASCII(ReadCommunity))
                {
                    warningCount++;
                }
            }
            else
            {
                // The v3 username and password are checked only when SNMPv1v2IsChecked is false.
                if (!IsASCII(Username))
                {
                    warningCount++;
                }
                if (Password != string.Empty)
                { 
                    if (Password.Length < 8 || 
                        Password.Length > 32)
                    {
                        warningCount++;
                    }
                }
            }

            /* if there are values that are invalid warn the user and
             * prevent them from going on */
            if (warningCount > 0)
            {
                // The error dialog is queued on the UI dispatcher and the method returns at once,
                // leaving Parameters untouched and the wizard on this page.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        MessageDialog.ShowError(Resources.ERR_WIFICONFIGINVALID);
                    }));
                return;
            }

            /* otherwise, set these settings and continue on */
            mainVM.WifiWindow.Parameters.SnmpTimeout = 1000 * timeout;
            mainVM.WifiWindow.Parameters.SnmpRetries = retries;
            // V3 is stored only when snmpv3IsChecked is true; otherwise V1 is stored.
            mainVM.WifiWindow.Parameters.SnmpVersion = snmpv3IsChecked ? SnmpProtocolVersion.V3 :
                SnmpProtocolVersion.V1;
            mainVM.WifiWindow.Parameters.ReadCommunity = readCommunity;
            // Credential fields are copied whatever version was chosen.
            mainVM.WifiWindow.Parameters.UserName = username;
            mainVM.WifiWindow.Parameters.Password = password;
            mainVM.WifiWindow.Parameters.AuthenticationEnabled = authenticationIsChecked;
            mainVM.WifiWindow.Parameters.EncryptionEnabled = privacyIsChecked;
            // AuthenticationMethod is written only when authentication is on, and EncryptionMode
            // only when authentication and privacy are both on. Otherwise those fields keep
            // whatever Parameters already held.
            if (authenticationIsChecked)
            {
                mainVM.WifiWindow.Parameters.AuthenticationMethod = (hash == 0) ? AuthenticationType.SHA1 :
                    AuthenticationType.MD5;
                if (privacyIsChecked)
                {
                    mainVM.WifiWindow.Parameters.EncryptionMode = (encryption == 0) ? EncryptionType.AES128 :
                        EncryptionType.DES;
                }
            }

            // The confirmation page is created only after Parameters is filled, because its
            // constructor reads Parameters to build the summary.
            mainVM.ChangeViewModel(new ConfirmDiscoveryViewModel(mainVM));
        }

        /// <summary>
        /// The PrevPageCommand function
        /// </summary>
        public void PrevPage()
        {
            mainVM.GoBack();
        }
        #endregion
    }
}
