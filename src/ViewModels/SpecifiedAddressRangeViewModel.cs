/*
 * Dialog page where the user builds a list of IP address ranges for discovery, at most ten. Add
 * runs IsValid, which normalizes the typed addresses and rejects bad, mixed-family, backward,
 * empty or repeated ranges before a range is stored. Remove and Add keep NextIsEnabled tied to
 * whether the list has entries. NextPage copies the list into the parameters of the hosting window
 * and moves to the communication settings page through the shared MainDiscoveryWindowViewModel
 * stack. A column header sort command applies a custom comparer to a collection view over the same
 * list.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Fenvevo.Core.Common.Util;
using Fenvevo.Device.Applications.AddDeviceWizard;
using Jalrovik.CSharp.Common.Helpers;

namespace Jalrovik.CSharp.Common.ViewModels
{
    public class SpecifiedAddressRangeViewModel : ObservableObject, IPageViewModel
    {
        #region VARIABLES
        /// <summary>
        /// Direction for the next sort; it starts as Ascending, the enum default, and flips after
        /// each sort.
        /// </summary>
        ListSortDirection sortDirection;
        ObservableCollection<IPRange> ipRanges;
        /// <summary>
        /// Add refuses an eleventh range once the list holds this many.
        /// </summary>
        private const int MAX_NETWORKS_COUNT = 10;

        #region ICOMMANDS
        private ICommand nextPageCommand;
        private ICommand prevPageCommand;
        private ICommand addCommand;
        private ICommand removeCommand;
        private CommandStub sortList;
        #endregion

        /// <summary>
        /// View wrapper over ipRanges that sorting acts on; it is rebuilt whenever IPRanges is
        /// assigned.
        /// </summary>
        private CollectionViewSource ipRangesSource;
        /// <summary>
        /// Written only by Add, holding the most recently created range.
        /// </summary>
        private IPRange ipRange;
        private string startIPInput;
        private string endIPInput;
        private IPRange selectedRange;
        private bool nextIsEnabled;
        #endregion
        #region PROPERTIES
        MainDiscoveryWindowViewModel mainVM { get; set; }

        public SpecifiedAddressRangeViewModel(MainDiscoveryWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
            // Assigning through the property rather than the field also builds ipRangesSource,
            // which IPRangesSource and sorting read.
            IPRanges = new ObservableCollection<IPRange>();
        }

        public string Name
        {
            get
            {
                return "Specified Address Range Discovery Dialog";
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
        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on every read, and its parameter must be the Window to
                // close.
                return new RelayCommand(
                            o => ((Window)o).Close(), o => true);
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

        public ICommand SortList
        {
            get
            {
                if (sortList == null)
                {
                    sortList = new CommandStub();
                    // The handler is attached once, when the command is first created.
                    sortList.OnExecuting += new CommandStub.ExecutingEventHandler(sortList_OnExecuting);
                }
                return sortList;
            }
        }
        #endregion
        public ObservableCollection<IPRange> IPRanges
        {
            get
            {
                return ipRanges;
            }
            set
            {
                // Replacing the collection rebuilds the view source, so IPRangesSource follows the
                // new list; this setter raises no property-changed notification.
                ipRanges = value;
                ipRangesSource = new CollectionViewSource();
                ipRangesSource.Source = this.ipRanges;
            }
        }

        public ListCollectionView IPRangesSource
        {
            // The cast holds because WPF gives a CollectionViewSource over an ObservableCollection
            // a ListCollectionView.
            get { return (ListCollectionView)ipRangesSource.View; }
        }

        public string StartIPInput
        {
            get
            {
                return startIPInput;
            }
            set
            {
                startIPInput = value;
                OnPropertyChanged("StartIPInput");
            }
        }

        public string EndIPInput
        {
            get
            {
                return endIPInput;
            }
            set
            {
                endIPInput = value;
                OnPropertyChanged("EndIPInput");
            }
        }

        public IPRange SelectedRange
        {
            get
            {
                return selectedRange;
            }
            set
            {
                selectedRange = value;
                OnPropertyChanged("SelectedRange");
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
        #endregion
        #region METHODS
        public void NextPage()
        {
            // Fetch IPRanges to the WifiWindow parameters
            if (mainVM.WifiWindow.Parameters != null)
            {
                // Cleared first, so pressing Next again after coming back replaces the earlier
                // ranges instead of appending to them. When Parameters is null nothing is stored,
                // but navigation still happens.
                mainVM.WifiWindow.Parameters.Ranges.Clear();
                foreach (IPRange range in ipRanges)
                {
                    mainVM.WifiWindow.Parameters.Ranges.Add(range);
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
            // The count is checked before validation, so once ten ranges exist the limit error
            // appears even for invalid input.
            if (ipRanges.Count < MAX_NETWORKS_COUNT)
            {
                if (IsValid())
                {
                    // IsValid has already rewritten both inputs into canonical address text, so
                    // the range is built from normalized strings.
                    ipRange = new IPRange(startIPInput, endIPInput);
                    ipRanges.Add(ipRange);
                    NextIsEnabled = true;
                }
            }
            else
            {
                MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_MAX_NETWORKS_REACHED);
            }
        }

        public void Remove()
        {
            if (selectedRange != null)
            {
                // Without a selection nothing is removed, but the emptiness check below still
                // runs.
                ipRanges.Remove(selectedRange);
            }

            if (ipRanges.Count == 0)
            {
                NextIsEnabled = false;
            }
        }

        void sortList_OnExecuting(object parameter)
        {
            // Get Sorting command parameter
            string sortPropertyName = (string)parameter;

            // The parameter is the property name of the clicked column. Existing sort descriptions
            // are cleared so that only the custom comparer applies. Only StartingIP gets
            // network-segment ordering. Because the direction flips after each run, the first
            // click sorts ascending and the next one descending.
            ipRangesSource.SortDescriptions.Clear();

            // Setup Sort object with current values
            Sort srt = new Sort(sortDirection);

            // Start / End IP is a network segment that needs custom sorting
            srt.SetIsNetworkSegment(sortPropertyName == "StartingIP");

            // Apply sorting to the collection view
            this.IPRangesSource.CustomSort = srt;

            // Reverse the direction for next click
            sortDirection = (sortDirection == ListSortDirection.Ascending) ?
                                       ListSortDirection.Descending :
                                       ListSortDirection.Ascending;
        }

        /// <summary>
        /// Checks in this order, and each failure shows its own error: both strings pass CheckIsIP
        /// and parse, share an address family, form an ascending range of more than one address,
        /// and do not repeat an existing entry. A big range only adds an information message and
        /// still returns true. After a successful parse, StartIPInput and EndIPInput are rewritten
        /// in IPAddress.ToString() form, which the duplicate check and Add depend on.
        /// </summary>
        private bool IsValid()
        {
            bool res = false;
            if (IPAddressValidator.CheckIsIP(startIPInput) && IPAddressValidator.CheckIsIP(endIPInput))
            {
                IPAddress.TryParse(startIPInput, out IPAddress start);
                IPAddress.TryParse(endIPInput, out IPAddress end);
                if (start != null && end != null)
                {
                    // Normalizing makes, for example, 2001:0db8::0001 read 2001:db8::1, so
                    // differently written forms of one address compare equal later.
                    StartIPInput = start.ToString();
                    EndIPInput = end.ToString();
                    res = IsSameVersion(start, end);
                }
                else
                {
                    res = false;
                    MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPVALUE);
                }

                if (res)
                {
                    // IsValidRange runs only for same-family addresses, so both byte arrays have
                    // equal length. The duplicate test then compares the normalized strings with
                    // each entry's FirstIP and LastIP, so ranges that overlap without matching
                    // exactly are accepted.
                    res = IsValidRange(start, end);
                    if (res)
                    {
                        /// Compare the new iprange to ipranges already added. 
                        if (ipRanges.Any(x => x.FirstIP == startIPInput && x.LastIP == endIPInput))
                        {
                            res = false;
                            MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPRANGEDUPLICATE);
                        }
                        else
                        {
                            // The range stays valid; the big-range message is informational only.
                            res = true;
                            // Warn about too big ranges
                            if(WarnBigrange(start, end))
                                MessageDialog.ShowInfo(HelperClasses.Properties.Resources.INFO_BIG_RANGE_WARNING);
                        }
                    }
                }
            }
            else
            {
                MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPVALUE);
            }

            return res;
        }

        /// <summary>
        /// Family is judged by byte length, 4 for IPv4 and 16 for IPv6, so pairing one of each is
        /// rejected.
        /// </summary>
        private bool IsSameVersion(IPAddress start, IPAddress end)
        {
            var startBytes = start.GetAddressBytes();
            var endBytes = end.GetAddressBytes();
            bool same = false;

            if (startBytes.Length == endBytes.Length)
            {
                same = true;
            }
            else
            {
                MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_ADDRESSES_VERSION_DIFFER);
            }

            return same;

        }

        private bool IsValidRange(IPAddress start, IPAddress end)
        {
            bool res = true;

            if(start.Equals(end))
            {
                MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPRANGE);
                res = false;
            }
            else
            {
                // Check that segments doesn't go backwards
                // e.g xxx.xxx.135.21 - xxx.xxx.135.20 invalid and xxx.xxx.135.20 - xxx.xxx.135.21 valid
                var startBytes = start.GetAddressBytes();
                var endBytes = end.GetAddressBytes();

                // If every byte matched, the addresses would already have been caught as equal, so
                // the loop always reaches a differing byte.
                for (int i = 0; i < startBytes.Length; i++)
                {
                    if (startBytes[i] > endBytes[i])
                    {
                        MessageDialog.ShowError(HelperClasses.Properties.Resources.ERR_IPRANGE);
                        res = false;
                        break;
                    }
                    else if (startBytes[i] < endBytes[i])
                    {
                        break;
                    }
                }

            }

            return res;
        }

        // Warn if range yields ~ over an hour scan time in x.x.x.1 test
        public bool WarnBigrange(IPAddress start, IPAddress end)
        {
            var startBytes = start.GetAddressBytes();
            var endBytes = end.GetAddressBytes();
            bool warn = false;

            for(int i = 0; i < startBytes.Length; i++)
            {
                // Check from the first non-matching octet
                if (startBytes[i] != endBytes[i])
                {
                    // Calculate an exponent based on the octets beneath this point
                    int exp = (startBytes.Length - i - 1);
                    // Used to multiple a deviation
                    double deviation = (endBytes[i] - startBytes[i]);
                    // A value of the deviation multiplied by the power. E.g three octets: number * (256^2)
                    double size = deviation * Math.Pow(256, exp);
                    // Calculate an estimation of the hours it takes to scan the range
                    double hours = Math.Round(size / 5 / 3600);
                    // For IPv4 with the third byte differing, exp is 1. A deviation of 36 gives
                    // 9216 / 5 / 3600 ≈ 0.51, which rounds to 1 and warns, while 35 gives 8960 → ≈
                    // 0.498, which rounds to 0. Any difference in the first two bytes always
                    // warns, since one step there is already at least 65536 addresses.
                    if (hours >= 1)
                        warn = true;
                    break;
                }
            }
            return warn;
        }
        #endregion
    }
}
