using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Jalrovik.CSharp.Common.Helpers.Wlan;
using Jalrovik.CSharp.Common.Models;
using Jalrovik.CSharp.Common.Services;
using PrinterStandIn;
using WifiSetupTool.Services;
using Xunit;

namespace WifiSetupTool.Tests
{
    /// <summary>
    /// The printer stand-in of stubs/, on port 80 of 127.0.0.1 and ::1, for the tests of one class.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        /// <summary>
        /// The fixture owns this server for its whole lifetime, and Dispose stops it after the last
        /// test of the class.
        /// </summary>
        private readonly Printer printer;

        public PrinterFixture()
        {
            // BaseDirectory is the test output folder, so printer.txt must be copied beside the
            // test assembly for the server to find it.
            printer = new Printer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.txt"));
            // If Start throws, for example because port 80 is taken, xUnit fails each test of the
            // class with the fixture's exception.
            printer.Start(80, IPAddress.Loopback, IPAddress.IPv6Loopback);
        }

        public void Dispose()
        {
            printer.Stop();
        }
    }

    /// <summary>
    /// Login, Wi-Fi and access points through the calls the pages make, against the printer stand-in.
    /// </summary>
    public class DeviceControllerTests : IClassFixture<PrinterFixture>
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets its own controller
        /// while sharing the fixture's server.
        /// </summary>
        private readonly DeviceController controller = new DeviceController();

        private USERTOKEN_ENTRY Login(string ip, string user, string password, out DeviceController.LoginResult result)
        {
            return controller.LoginViaUserInput(ip, user, password, DeviceController.AuthMode.REMOTE, out result);
        }

        private static List<AccessPoint> FetchNetworks(USERTOKEN_ENTRY token, string ip)
        {
            List<AccessPoint> found = null;
            DeviceWifiSettingsService service = new DeviceWifiSettingsService(true);
            // The handler is attached before the fetch starts. The method returns whatever the
            // handler stored by the time the fetch call returns, so found stays null if the event
            // has not fired by then.
            service.WirelessNetworkListDiscoverComplete += (s, e) => found = e.AccessPoints;
            service.FetchWirelessNetworksFromDevice(token, ip);
            return found;
        }

        [Fact]
        public void Login_TellsAdministratorWrongPasswordAndOtherUserApart()
        {
            DeviceController.LoginResult result;
            Assert.NotNull(Login("127.0.0.1", "admin", "jalrovik-admin", out result));
            Assert.Equal(DeviceController.LoginResult.SUCCESSFUL, result);

            // Same user with a bad password gives a null token and FAILED, a separate outcome from
            // the non-admin case below.
            Assert.Null(Login("127.0.0.1", "admin", "wrong", out result));
            Assert.Equal(DeviceController.LoginResult.FAILED, result);

            // A valid account that is not an administrator is refused with its own result code
            // rather than FAILED.
            Assert.Null(Login("::1", "guest", "guest-password", out result));
            Assert.Equal(DeviceController.LoginResult.UNSUCCESSFUL_USER_NOT_ADMIN, result);
        }

        [Fact]
        public void WifiOn_ListsNetworks_ConnectsWithTheRightKey_AndLogoutEndsTheToken()
        {
            DeviceController.LoginResult result;
            USERTOKEN_ENTRY token = Login("::1", "admin", "jalrovik-admin", out result);
            Assert.True(controller.TurnOnWiFi(token, "::1", null));

            List<AccessPoint> networks = FetchNetworks(token, "::1");
            // Assert.Equal on sequences compares element by element, so the reported order of the
            // networks matters too.
            Assert.Equal(new[] { "Office", "Warehouse", "Lobby" }, networks.Select(n => n.SSID));
            Assert.Equal(Dot11AuthAlgorithm.RSNAPSK, networks[0].Security);
            Assert.Equal(Dot11CipherAlgorithm.Dot11CCMP, networks[0].Encryption);
            Assert.Equal(Dot11CipherAlgorithm.Dot11WEP, networks[2].Encryption);

            AccessPoint office = new AccessPoint { SSID = "Office", Security = Dot11AuthAlgorithm.RSNAPSK, Encryption = Dot11CipherAlgorithm.Dot11CCMP, PreSharedKey = "office-secret-key" };
            Assert.True(controller.ConnectWiFiAccessPoint("::1", token, office));
            // The same object is reused with only the key changed, so the false result depends on
            // the key alone.
            office.PreSharedKey = "not-the-key";
            Assert.False(controller.ConnectWiFiAccessPoint("::1", token, office));

            // Open authentication paired with the WEP cipher and a five-character WEP key,
            // matching the third listed network.
            AccessPoint lobby = new AccessPoint { SSID = "Lobby", Security = Dot11AuthAlgorithm.Open, Encryption = Dot11CipherAlgorithm.Dot11WEP, WEPKey = "abcde" };
            Assert.True(controller.ConnectWiFiAccessPoint("::1", token, lobby));

            controller.Logout(token, "::1");
            // After Logout the token no longer works, so TurnOnWiFi reports false for it.
            Assert.False(controller.TurnOnWiFi(token, "::1", null));
        }

        [Fact]
        public void DeviceThatDoesNotAnswer_FailsLoginAndListsNoNetwork()
        {
            DeviceController.LoginResult result;
            Assert.Null(Login("127.0.0.2", "admin", "jalrovik-admin", out result));
            Assert.Equal(DeviceController.LoginResult.FAILED, result);
            // Assert.Empty needs a non-null list, so on an unreachable device the completion event
            // must still fire with an empty list.
            Assert.Empty(FetchNetworks(new USERTOKEN_ENTRY("token"), "127.0.0.2"));
        }

        [Fact]
        public void ThisPCsConnection_IsNullWithoutTheNativeWifiApi()
        {
            // Easy setup then starts from a blank access point instead of failing.
            Assert.Null(new DeviceWifiSettingsService(false).CurrentAccessPoint);
        }
    }
}
