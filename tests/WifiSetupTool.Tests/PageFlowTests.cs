/*
 * Drives the wizard's page view models without a UI. The main window view model starts on the
 * configuration choice page, and each NextPage or PrevPage replaces its CurrentPage, which Page
 * reads and type-checks. ThroughManualSetup walks the manual path to the configuration selection
 * through either the LAN or the Wi-Fi Direct branch. Discovery tests build a
 * MainDiscoveryWindowViewModel over the same main view model, so every page writes into
 * mainVM.Parameters. ConfirmDiscoveryViewModel builds its summary text from those parameters.
 * Where NextPage would create a page Mono cannot load, the test sets the parameters and switches
 * pages as that branch does.
 */
using System;
using System.Linq;
using Fenvevo.Device.Applications.AddDeviceWizard;
using Jalrovik.CSharp.Common.ViewModels;
using Xunit;

namespace WifiSetupTool.Tests
{
    /// <summary>
    /// The steps of each job that run without WPF, through the page view models joined as the program joins them.
    /// </summary>
    public class PageFlowTests
    {
        /// <summary>
        /// A new instance per test gives each test a fresh wizard standing on its first page.
        /// </summary>
        private readonly WifiSetupToolMainWindowViewModel mainVM = new WifiSetupToolMainWindowViewModel();

        private T Page<T>()
        {
            // Assert.IsType fails unless the page's type is exactly T, and returns the page
            // already cast.
            return Assert.IsType<T>(mainVM.CurrentPage);
        }

        private ManualConfigSelectionViewModel ThroughManualSetup(bool overLan)
        {
            WifiConfigSelectionViewModel start = Page<WifiConfigSelectionViewModel>();
            start.AutoIsChecked = false;
            start.ManualIsChecked = true;
            // NextPage reads the checked option to pick the next page; with manual checked it
            // leads to the manual information page.
            start.NextPage();
            Page<ManualSetupInformationViewModel>().NextPage();

            WifiSetupTypeSelectionViewModel type = Page<WifiSetupTypeSelectionViewModel>();
            type.LANIsChecked = overLan;
            type.WifiIsChecked = !overLan;
            // The two flags are set as an opposite pair, and the information page that follows
            // depends on which one is set.
            type.NextPage();
            if (overLan)
                Page<ConnectToLANInformationViewModel>().NextPage();
            else
                Page<WifiDirectInformationViewModel>().NextPage();
            return Page<ManualConfigSelectionViewModel>();
        }

        [Fact]
        public void AutomaticConfiguration_FinishesSetup_AndBackUndoesIt()
        {
            WifiConfigSelectionViewModel start = Page<WifiConfigSelectionViewModel>();
            start.AutoIsChecked = true;
            start.NextPage();
            // Choosing automatic configuration marks setup finished as soon as the next page is
            // shown.
            Assert.True(mainVM.SetupFinished);

            // Going back returns the very same start page instance and clears SetupFinished again.
            Page<AutoConfigInformationViewModel>().PrevPage();
            Assert.Same(start, mainVM.CurrentPage);
            Assert.False(mainVM.SetupFinished);
        }

        [Fact]
        public void ManualSetupOverLan_OffersEasySetup()
        {
            ManualConfigSelectionViewModel config = ThroughManualSetup(true);
            // Over LAN, easy setup is both enabled and preselected.
            Assert.True(config.EnableEasySetup);
            Assert.True(config.EasySetupIsChecked);
        }

        [Fact]
        public void ManualSetupOverWifiDirect_GoesToAdvancedSetup_WhichOpensTheDiscoveryWindow()
        {
            ManualConfigSelectionViewModel config = ThroughManualSetup(false);
            // Over Wi-Fi Direct, easy setup is disabled, leaving advanced setup as the checked
            // option.
            Assert.False(config.EnableEasySetup);
            Assert.True(config.AdvancedSetupIsChecked);

            int opened = 0;
            // Counts how often the main view model asks for a window; the discovery request must
            // ask exactly once.
            mainVM.OpenWindowEvent += (s, e) => opened++;
            // NextPage names DeviceSelectionViewModel, which Mono cannot load: its advanced branch is this call.
            config.ShowDiscovery();
            Assert.Equal(1, opened);
        }

        [Fact]
        public void ExpressDiscovery_SetsLocalIPv4_AndSummarisesIt()
        {
            MainDiscoveryWindowViewModel discovery = new MainDiscoveryWindowViewModel(mainVM);
            // ExpressPage skips the custom steps, fills in preset parameters and moves straight to
            // the confirmation page.
            Assert.IsType<DiscoveryModeSelectionViewModel>(discovery.CurrentPageViewModel).ExpressPage();

            Assert.True(mainVM.Parameters.IsExpress);
            Assert.Equal(DiscoveryMode.Local, mainVM.Parameters.Mode);
            Assert.Equal(LocalNetworkMode.IPv4, mainVM.Parameters.LocalMode);

            string summary = Assert.IsType<ConfirmDiscoveryViewModel>(discovery.CurrentPageViewModel).Information;
            Assert.Contains("Local network discovery", summary);
            // The line break right after IPv4 checks that no second discovery type is listed on
            // that line.
            Assert.Contains("Discovery types: IPv4" + Environment.NewLine, summary);
            Assert.Contains("SNMP version: SNMP v1", summary);
            Assert.Contains("Read community: public", summary);
        }

        [Fact]
        public void CustomLocalDiscovery_NeedsIPv4OrIPv6_AndWithBothAsksForAll()
        {
            MainDiscoveryWindowViewModel discovery = new MainDiscoveryWindowViewModel(mainVM);
            Assert.IsType<DiscoveryModeSelectionViewModel>(discovery.CurrentPageViewModel).CustomPage();
            // The custom path preselects local discovery on the method page.
            Assert.True(Assert.IsType<DiscoveryMethodSelectionViewModel>(discovery.CurrentPageViewModel).RbLocalIsChecked);
            // Its NextPage names SpecifiedAddressRangeViewModel, which Mono cannot load: its local branch.
            mainVM.Parameters.Mode = DiscoveryMode.Local;
            discovery.ChangeViewModel(new DiscoveryTypeSelectionViewModel(discovery));

            DiscoveryTypeSelectionViewModel type = Assert.IsType<DiscoveryTypeSelectionViewModel>(discovery.CurrentPageViewModel);
            type.IPv4Checked = false;
            // With IPv4 unchecked at this point the next command cannot run, so at least one type
            // must be chosen.
            Assert.False(type.NextPageCommand.CanExecute(null));
            type.IPv4Checked = true;
            type.IPv6Checked = true;
            type.NextPage();
            // Both types checked map to All rather than to one of them.
            Assert.Equal(LocalNetworkMode.All, mainVM.Parameters.LocalMode);
            Assert.IsType<CommunicationSettingsViewModel>(discovery.CurrentPageViewModel);
        }

        [Fact]
        public void SnmpV3Summary_ShowsUserStarsAndBothMethods_OrDisabled()
        {
            MainDiscoveryWindowViewModel discovery = new MainDiscoveryWindowViewModel(mainVM);
            // As CommunicationSettingsViewModel.NextPage sets them for SNMPv3.
            mainVM.Parameters.SnmpVersion = SnmpProtocolVersion.V3;
            mainVM.Parameters.UserName = "snmp-admin";
            mainVM.Parameters.Password = "12345678";
            mainVM.Parameters.AuthenticationEnabled = true;
            mainVM.Parameters.AuthenticationMethod = AuthenticationType.SHA1;
            mainVM.Parameters.EncryptionEnabled = true;
            mainVM.Parameters.EncryptionMode = EncryptionType.AES128;

            // The summary is built from the current parameters, so a new instance is created after
            // they change below.
            string summary = new ConfirmDiscoveryViewModel(discovery).Information;
            Assert.Contains("SNMP version: SNMP v3", summary);
            Assert.Contains("User name: snmp-admin", summary);
            // For this eight-character password the summary shows eight stars, and the line break
            // shows no more follow.
            Assert.Contains("Password: ********" + Environment.NewLine, summary);
            Assert.Contains("Authentication: SHA1", summary);
            Assert.Contains("Encryption: AES128", summary);

            mainVM.Parameters.AuthenticationEnabled = false;
            mainVM.Parameters.EncryptionEnabled = false;
            summary = new ConfirmDiscoveryViewModel(discovery).Information;
            Assert.Contains("Authentication: Disabled", summary);
            Assert.Contains("Encryption: Disabled", summary);
        }

        [Fact]
        public void SpecifiedAddresses_AddRemoveAndCopyToTheSummary()
        {
            MainDiscoveryWindowViewModel discovery = new MainDiscoveryWindowViewModel(mainVM);
            // DiscoveryMethodSelectionViewModel.NextPage names SpecifiedAddressRangeViewModel, which Mono cannot load:
            // its RbIPIsChecked branch.
            mainVM.Parameters.Mode = DiscoveryMode.SpecifiedAddress;
            SpecifiedAddressViewModel addresses = new SpecifiedAddressViewModel(discovery);
            discovery.ChangeViewModel(addresses);
            addresses.IP = "127.0.0.1";
            addresses.Add();
            addresses.IPIsChecked = false;
            addresses.HostnameIsChecked = true;
            addresses.Hostname = "printer.example";
            // One target is added by IP, then one by host name, switching modes between the two
            // adds.
            addresses.Add();
            Assert.True(addresses.NextIsEnabled);
            // TargetList keeps insertion order.
            Assert.Equal(new[] { "127.0.0.1", "printer.example" }, addresses.TargetList);

            // ToArray takes a copy because Remove changes TargetList while the loop runs.
            foreach (string target in addresses.TargetList.ToArray())
            {
                addresses.SelectedTarget = target;
                addresses.Remove();
            }
            Assert.False(addresses.NextIsEnabled);

            // The host name field still holds its value and host name mode is still on, so this
            // re-adds it before switching to IP mode re-adds the address.
            addresses.Add();
            addresses.IPIsChecked = true;
            addresses.Add();
            Assert.True(addresses.NextIsEnabled);

            addresses.NextPage();
            // NextPage copies TargetList into Parameters.Addresses in list order, here host name
            // first.
            Assert.Equal(new[] { "printer.example", "127.0.0.1" }, mainVM.Parameters.Addresses);
            string summary = new ConfirmDiscoveryViewModel(discovery).Information;
            // The summary lists each target on its own tab-indented line in the same order.
            Assert.Contains("\tprinter.example" + Environment.NewLine + "\t127.0.0.1", summary);
        }
    }
}
