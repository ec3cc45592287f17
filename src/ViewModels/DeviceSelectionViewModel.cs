/*
 * Lists the devices found by a network discovery run and lets the user filter, sort and pick one
 * before going on to the login page. The constructor starts discovery on a background thread, and
 * its AgentFound handler appends each device to a locked list. A 50 ms UI timer copies at most one
 * device per tick from that list into allWifiDevices and rebuilds the bound WifiDevices collection
 * through the text filter. NextPage and PrevPage stop both discovery and the timer, and
 * Reinitialize restarts the timer when the main view model returns to this page. The selected
 * device and the user token are shared through the main view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalrovik.CSharp.Common.Services;
using Jalrovik.CSharp.Common.Helpers;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using Jalrovik.CSharp.Common.Models;
using System.ComponentModel;
using HelperClasses.Properties;
namespace Jalrovik.CSharp.Common.ViewModels
{
    public class DeviceSelectionViewModel : ObservableObject, IPageViewModel
    {
        /// <summary>
        /// Filled by discovery callbacks under a lock on itself and read by the timer, which walks
        /// through it with ctr.
        /// </summary>
        List<Device> JalrovikDevices;
        private bool isEasy;

        private Discoverer discoverer;
        private DeviceController deviceController;
        /// <summary>
        /// Number of entries already copied from JalrovikDevices into allWifiDevices. It only
        /// grows, except for the rollback in the timer's catch block.
        /// </summary>
        private int ctr = 0;
        private DispatcherTimer dispatcherTimer;

        ListSortDirection sortDirection;
        /// <summary>
        /// The device held by the main view model when this page was last returned to, so that
        /// NextPage can tell that the user picked a different device and log out of the old one.
        /// </summary>
        Device previousSelectedDevice = null;
        LoggerService Log = null;

        /// <summary>
        /// Every device copied so far, unfiltered. WifiDevices is rebuilt from this list on each
        /// filter change and on each timer step.
        /// </summary>
        List<Device> allWifiDevices = null;
        /// <summary>
        /// Set by PrevPage so that a discovery completion arriving while the page is being left
        /// does not show the no-device message.
        /// </summary>
        bool changingScreen = false;

        public DeviceSelectionViewModel(WifiSetupToolMainWindowViewModel mainVM, bool isEasy)
        {
            this.mainVM = mainVM;
            this.isEasy = isEasy;

            // Must be non-null before the first UpdateDeviceList call, which lowercases it. An
            // empty string means no filtering.
            deviceFilter = "";
            allWifiDevices = new List<Device>();

            Log = new LoggerService(typeof(DeviceSelectionViewModel));

            // Assigned through the property so that its setter also builds the
            // CollectionViewSource that WifiDevicesSource reads.
            WifiDevices = new ObservableCollection<Device>();
            JalrovikDevices = new List<Device>();
            deviceController = new DeviceController();
            
            // Discover assigns the discoverer field on this thread, so StopDiscovery relies on
            // that assignment having happened.
            Thread discoverThread = new Thread(Discover);
            discoverThread.Start();

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Each tick moves at most one device, so ten found devices appear over about half a
            // second.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            dispatcherTimer.Start();

            changingScreen = false;
        }

        WifiSetupToolMainWindowViewModel mainVM { get; set; }
        bool screenReady = true;

        #region IPageViewModel Interface Implementations
        public string Name
        {
            get
            {
                return "Device List Dialog";
            }
        }

        /// <summary>
        /// Called by the main view model's GoBack when this page becomes current again. It records
        /// the main view model's device as the previous selection, re-enables the screen and
        /// restarts the timer, but it does not start discovery again.
        /// </summary>
        public void Reinitialize()
        {
            //RESET ALL UI and Variable
            previousSelectedDevice = mainVM.TargetDevice;
            ScreenReady = true;
            changingScreen = false;
            dispatcherTimer.Start();
        }

        #endregion

        #region ViewModel Props

        string deviceFilter;
        public string DeviceFilter
        {
            get
            {
                return deviceFilter;
            }
            set
            {
                if(deviceFilter != value)
                {
                    deviceFilter = value;
                    // The list is rebuilt before the change notification, so bindings already see
                    // the filtered list when they react.
                    UpdateDeviceList();
                    OnPropertyChanged("DeviceFilter");
                }
            }
        }

        Device device;
        public Device TargetDevice
        {
            get
            {
                return device;
            }
            set
            {
                if(device != value)
                {
                    device = value;
                    OnPropertyChanged("TargetDevice");
                }
            }
        }

        bool iscancel = false;
        public bool IsCancel
        {
            get { return iscancel; }
            set { iscancel = value; OnPropertyChanged("IsCancel"); }
        }
        #endregion

        #region Commands
        ICommand nextPageCommand;
        public ICommand NextPageCommand
        {
            get
            {
                // Created once, and it can run only while a device is selected.
                return nextPageCommand ??
                    (nextPageCommand = new RelayCommand(p => NextPage(), p => TargetDevice != null));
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


        ICommand stopDiscoveryCommand;
        public ICommand StopDiscoveryCommand
        {
            get
            {
                return stopDiscoveryCommand ??
                    (stopDiscoveryCommand = new RelayCommand(p => StopDiscovery()));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // A new command is made on every read. The parameter must be the Window to close,
                // because it is cast directly.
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

        CommandStub sortList;
        public ICommand SortList
        {
            get
            {
                // Created on first read and wired to sortList_OnExecuting, which receives the
                // column name as its parameter.
                if (sortList == null)
                {
                    sortList = new CommandStub();
                    sortList.OnExecuting += new CommandStub.ExecutingEventHandler(sortList_OnExecuting);
                }

                return sortList;
            }
        }

        #endregion

        #region Additional List Props

        ObservableCollection<Device> wifiDevices;
        public ObservableCollection<Device> WifiDevices
        {
            get
            {
                return wifiDevices;
            }
            set
            {
                wifiDevices = value;
                // Replacing the collection also replaces the view source, so a view taken earlier
                // from WifiDevicesSource keeps following the old collection.
                wifiDevicesSource = new CollectionViewSource();
                wifiDevicesSource.Source = wifiDevices;
            }
        }

        CollectionViewSource wifiDevicesSource;
        public ListCollectionView WifiDevicesSource
        {
            // Sort descriptions and the custom IP comparer act on this view, not on the underlying
            // collection.
            get { return (ListCollectionView)wifiDevicesSource.View; }
        }

        public bool ScreenReady
        {
            get
            {
                return screenReady;
            }
            set
            {
                screenReady = value;
                OnPropertyChanged("ScreenReady");
            }
        }
        #endregion

        #region "METHODS"
        public void NextPage()
        {
            ScreenReady = false;
            mainVM.ShowLoadingScreen();

            // Logs out of the earlier device only when a token exists and the user picked a
            // different device. Clearing the token means no token for the old device stays in the
            // main view model.
            if (mainVM.UserToken != null && previousSelectedDevice != null && previousSelectedDevice != TargetDevice)
            {
                deviceController.Logout(mainVM.UserToken, previousSelectedDevice.IP);
                mainVM.UserToken = null;
            }
            // Stored in the main view model before navigating, so that Reinitialize and
            // CloseHandler can use it later.
            mainVM.TargetDevice = TargetDevice;
            StopDiscovery();
            dispatcherTimer.Stop();
            // HideLoadingScreen queues its work on the UI dispatcher, so the loading screen
            // actually closes after this method returns.
            mainVM.HideLoadingScreen();
            mainVM.ChangeViewModel(new DeviceUserLoginViewModel(mainVM, TargetDevice, isEasy));
        }

        public void PrevPage()
        {
            // Set before StopDiscovery, so that OnDiscoverComplete skips the no-device message if
            // it runs during the cancel.
            changingScreen = true;
            StopDiscovery();
            dispatcherTimer.Stop();
            mainVM.GoBack();
        }

        /// <summary>
        /// Cancels the running discovery and raises IsCancel for the view. It depends on Discover
        /// having already assigned the discoverer field.
        /// </summary>
        public void StopDiscovery()
        {
            discoverer.Cancel();
            IsCancel = true;
        }

        /// <summary>
        /// Runs on the thread started in the constructor. The handlers are attached before Start so
        /// that no result is missed. The parameters come from the main view model, so the discovery
        /// mode must be set before this page is constructed.
        /// </summary>
        public void Discover()
        {
            discoverer = new Discoverer(mainVM.Parameters);
            discoverer.AgentFound += new EventHandler<FoundEventArgs>(OnAgentFound);
            discoverer.DiscoverComplete += new Discoverer.ChangedEventHandler(OnDiscoverComplete);
            discoverer.Start();
        }

        #endregion "METHODS"

        /// <summary>
        /// Replaces only the backing field. The CollectionViewSource built by the WifiDevices
        /// setter keeps its earlier source.
        /// </summary>
        public void SetWifiDevices(ObservableCollection<Device> wifiDevices)
        {
            this.wifiDevices = wifiDevices;
        }
        private void OnAgentFound(object sender, FoundEventArgs e)
        {
            // Locked because discovery events arrive off the UI thread while the timer reads the
            // same list.
            lock (JalrovikDevices)
            {
                JalrovikDevices.Add(new Device(e.Model, e.IP, e.Hostname));
            }
        }

        /// <summary>
        /// Makes sure the no-device message appears at most once for each instance of this page.
        /// </summary>
        bool noDeviceFoundFlag = false;
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            
            try
            {
                // Count is read outside the lock, and the catch block below handles an index that
                // is not valid yet.
                if (JalrovikDevices.Count > 0)
                {
                    if (ctr < JalrovikDevices.Count)
                    {
                        lock (JalrovikDevices)
                        {
                            // ctr++ increments before the indexer runs. For example, with ctr at
                            // 2, index 2 is read and ctr becomes 3 even if that read throws.
                            allWifiDevices.Add(JalrovikDevices[ctr++]);
                        }
                        UpdateDeviceList();
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {

                // Undoes the increment made by ctr++ so that the same index is tried again on the
                // next tick, without going below zero. For example, a failed read of index 3
                // leaves ctr at 4, and this line sets it back to 3.
                ctr -= (ctr <= 0 ? 0 : 1);

            }

        }

        #region Filter
        /// <summary>
        /// Rebuilds WifiDevices from allWifiDevices through the filter and keeps the selected
        /// device across the rebuild.
        /// </summary>
        void UpdateDeviceList()
        {
            Log.Info(">>>>> UpdateDeviceList()");
            Log.Info("UpdateDeviceList() - allWifiDevices count: " + allWifiDevices.Count);

            String str = DeviceFilter;
            // The filter, the model and the hostname are all lowercased before Contains is called,
            // so those matches ignore case, while the IP is compared as it is. For example, the
            // filter "Lab" becomes "lab" and matches the hostname "LAB-01".
            str = str.ToLower();

            // Saved first because clearing the collection can reset the bound selection.
            Device selectedDevice = this.TargetDevice;
            WifiDevices.Clear();
            foreach (Device dev in allWifiDevices)
            {
                if (str == "")
                {
                    WifiDevices.Add(dev);
                }
                else
                {
                    if (dev.Model.ToLower().Contains(str) || dev.IP.Contains(str) || dev.Hostname.ToLower().Contains(str)){
                        WifiDevices.Add(dev);
                    }
                }
            }

            // Restores the saved selection only when at least one device remains after filtering.
            if (WifiDevices.Count > 0 && selectedDevice != null)
            {
                TargetDevice = selectedDevice;
            }

            Log.Info("<<<<< UpdateDeviceList()");
        }

        #endregion

        #region Sorting
        /// <summary>
        /// The parameter is the column name. "IP" uses the custom Sort comparer, and any other name
        /// becomes a SortDescription on that property.
        /// </summary>
        private void sortList_OnExecuting(Object parameter)
        {
            string column = (string)parameter;
            wifiDevicesSource.SortDescriptions.Clear();

            if (column == "IP")
            {
                Sort sorter = new Sort(sortDirection);
                sorter.SetIsDevice();
                WifiDevicesSource.CustomSort = sorter;
            }
            else
            {
                WifiDevicesSource.SortDescriptions.Add(new SortDescription(column, this.sortDirection));
            }
            // The direction flips after every use. Ascending is the default enum value, so the
            // first click sorts ascending and the next one sorts descending.
            sortDirection = (this.sortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }
        #endregion

        /// <summary>
        /// Raised by the discoverer when a run ends. It stops discovery and, unless the page is
        /// being left, reports once when nothing was found.
        /// </summary>
        private void OnDiscoverComplete(object sender, EventArgs e)
        {
            StopDiscovery();

            if (!changingScreen)
            {
                if (!noDeviceFoundFlag)
                {
                    if (JalrovikDevices.Count == 0)
                    {
                        noDeviceFoundFlag = true;

                        // Posted to the UI dispatcher because the dialog must be shown on the UI
                        // thread.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageDialog.ShowInfo(Resources.INFO_NODEVICEDISCOVERED);
                        }));
                    }
                }

            }
        }
    }
}
