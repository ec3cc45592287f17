/*
 * Dialog page where the user lists single discovery targets, typed either as an IP address or as a
 * host name depending on which option is checked. The option checkboxes and text setters keep
 * AddIsEnabled in step with whether the relevant text is empty. Add validates the entry for the
 * chosen mode, rejects duplicates and appends it to TargetList. Add and Remove enable Next only
 * while the list is non-empty. NextPage copies the list into the parameters of the hosting window
 * and moves to the communication settings page through the shared navigation stack.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Net;

using Fenvevo.Core.Common.Util;
using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class SpecifiedAddressViewModel : ObservableObject, IPageViewModel
    {
        #region VARIABLES
        #region ICOMMANDS
        private ICommand nextPageCommand;
        private ICommand prevPageCommand;
        private ICommand addCommand;
        private ICommand removeCommand;
        #endregion

        /// <summary>
        /// IP mode is the initial choice, so Add validates addresses until hostname mode is
        /// selected.
        /// </summary>
        private bool ipIsChecked = true;
        private bool hostnameIsChecked;
        private string ip;
        private string hostname;
        /// <summary>
        /// One list holds both addresses and host names, so it can mix the two kinds; entries are
        /// unique as exact strings.
        /// </summary>
        private ObservableCollection<string> targetList = new ObservableCollection<string>();
        private string selectedTarget;
        private bool nextIsEnabled;
        private bool addIsEnabled;
        #endregion
        #region PROPERTIES
        // The discovery window view model that hosts this page
        MainDiscoveryWindowViewModel mainVM { get; set; }

        public SpecifiedAddressViewModel(MainDiscoveryWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
        }

        public string Name
        {
            get
            {
                return "Specified Address Discovery Dialog";
            }
        }

        public void Reinitialize()
        {
 
        }

        #region Commands
        public ICommand NextPageCommand
        {
            get
            {
                if (nextPageCommand == null)
                    nextPageCommand = new RelayCommand(p => NextPage());
                return nextPageCommand;
            }
        }

        public ICommand PrevPageCommand
        {
            get
            {
                if (prevPageCommand == null)
                    prevPageCommand = new RelayCommand(p => PrevPage());
                return prevPageCommand;
            }
        }

        public ICommand AddCommand
        {
            get
            {
                if (addCommand == null)
                    addCommand = new RelayCommand(p => Add());
                return addCommand;
            }
        }
        public ICommand RemoveCommand
        {
            get
            {
                if (removeCommand == null)
                    removeCommand = new RelayCommand(p => Remove());
                return removeCommand;
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(
                            o => ((Window)o).Close(), o => true);
            }
        }
        #endregion

        public bool IPIsChecked
        {
            get
            {
                return ipIsChecked;
            }
            set
            {
                ipIsChecked = value;
                OnPropertyChanged("IPIsChecked");
                // Add is re-evaluated only when this option becomes checked, using the IP text;
                // unchecking leaves AddIsEnabled to whatever the other option's setter decides.
                if (ipIsChecked)
                {
                    if(!String.IsNullOrEmpty(ip))
                        AddIsEnabled = true;
                    else
                        AddIsEnabled = false;
                }
            }
        }

        public bool HostnameIsChecked
        {
            get
            {
                return hostnameIsChecked;
            }
            set
            {
                hostnameIsChecked = value;
                OnPropertyChanged("HostnameIsChecked");
                if(hostnameIsChecked)
                {
                    if (!String.IsNullOrEmpty(hostname))
                        AddIsEnabled = true;
                    else
                        AddIsEnabled = false;
                }
            }
        }

        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
                OnPropertyChanged("IP");
                // Updates AddIsEnabled from the IP text on every change, whichever option is
                // checked; the Hostname setter does the same with its own text.
                if(!String.IsNullOrEmpty(ip))
                    AddIsEnabled = true;
                else
                    AddIsEnabled = false;
            }
        }

        public string Hostname
        {
            get
            {
                return hostname;
            }
            set
            {
                hostname = value;
                OnPropertyChanged("Hostname");
                if (!String.IsNullOrEmpty(hostname))
                    AddIsEnabled = true;
                else
                    AddIsEnabled = false;
            }
        }

        public ObservableCollection<string> TargetList
        {
            get
            {
                return targetList;
            }
            set
            {
                targetList = value;
                OnPropertyChanged("TargetList");
            }
        }

        public string SelectedTarget
        {
            get
            {
                return selectedTarget;
            }
            set
            {
                selectedTarget = value;
                OnPropertyChanged("SelectedTarget");
            }
        }

        public bool NextIsEnabled
        {
            get
            {
                return nextIsEnabled;
            }
            set
            {
                nextIsEnabled = value;
                OnPropertyChanged("NextIsEnabled");
            }
        }

        public bool AddIsEnabled
        {
            get
            {
                return addIsEnabled;
            }
            set
            {
                addIsEnabled = value;
                OnPropertyChanged("AddIsEnabled");
            }
        }
        #endregion
        #region METHODS
        public void NextPage()
        {
            // Fetch IP addresses/host names to the WifiWindow parameters
            if (mainVM.WifiWindow.Parameters != null)
            {
                // Cleared first, so a second visit replaces the earlier targets. When Parameters
                // is null nothing is stored, but navigation still happens.
                mainVM.WifiWindow.Parameters.Addresses.Clear();
                foreach (string address in targetList)
                {
                    mainVM.WifiWindow.Parameters.Addresses.Add(address);
                }
            }

            mainVM.ChangeViewModel(new CommunicationSettingsViewModel(mainVM));
        }

        public void PrevPage()
        {
            mainVM.GoBack();
        }

        public void Add()
        {
            // Make sure to verify IP or hostname depending on which one is selected
            if(ipIsChecked)
            {
                // IP entries are stored in IPAddress.ToString() form, so 2001:0db8::0001 and
                // 2001:db8::1 count as one target.
                if(IPAddressValidator.CheckIsIP(ip))
                {
                    IPAddress.TryParse(ip, out IPAddress address);
                    // The duplicate test runs on the canonical text, not on what was typed.
                    if(targetList.Contains(address.ToString()))
                        MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPDUPLICATE);
                    else
                        targetList.Add(address.ToString());
                }
                else
                {
                    MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPVALUE);
                }
            }
            else
            {
                // Host names are checked for duplicates before validation, using exact
                // case-sensitive string equality, so Host and host are both accepted. A duplicate
                // shows the same message used for addresses.
                if(targetList.Contains(hostname))
                    MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPDUPLICATE);
                else if(NetUtil.ValidateHostName(hostname))
                    targetList.Add(hostname);
                else
                {
                    MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_HOSTNAMEVALUE);
                }
            }  

            // Once target list contains one of either allow navigation off of this page
            if(targetList.Count != 0)
                NextIsEnabled = true;
        }

        public void Remove()
        {
            if (selectedTarget != null)
            {
                // Removes the first equal string; without a selection nothing changes, but the
                // emptiness check still runs.
                targetList.Remove(selectedTarget);
            }

            if (targetList.Count == 0)
            {
                // Emptying the list disables Next, so leaving the page forward needs at least one
                // target.
                NextIsEnabled = false;
            }
        } 
        #endregion
    }
}
