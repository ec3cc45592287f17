/*
 * Produces AccessPoint values from two sources. FetchWirelessNetworksFromDevice requests a
 * device's network list through DeviceController with the login token, parses the tab-separated
 * answer and raises WirelessNetworkListDiscoverComplete on the calling thread, with an empty list
 * when the request does not return OK. When not reading from a device, the constructor instead
 * queries the Native Wifi API once through P/Invoke, reading the connection data at fixed byte
 * offsets, and keeps the result for CurrentAccessPoint, which nothing in this class refreshes
 * later.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Jalrovik.CSharp.Common.Helpers.Wlan;
using Jalrovik.CSharp.Common.Models;
using Jalrovik.CSharp.Common.Services;

namespace WifiSetupTool.Services
{
    /// <summary>
    /// Reads wireless networks: those a device sees, over its HTTP interface, or the one this PC is connected to,
    /// with the Windows Native Wifi API.
    /// </summary>
    public class DeviceWifiSettingsService
    {
        private LoggerService Log = new LoggerService(typeof(DeviceWifiSettingsService));
        /// <summary>
        /// Set only by the constructor; stays null in device mode, when no interface reports a
        /// connection, or when the API is missing.
        /// </summary>
        private AccessPoint currentAccessPoint;

        public event EventHandler<FoundWirelessNetworkListArgs> WirelessNetworkListDiscoverComplete;

        /// <param name="fromDevice">True to read the networks a device sees; false to read this PC's connection.</param>
        public DeviceWifiSettingsService(bool fromDevice)
        {
            if (!fromDevice)
            {
                currentAccessPoint = ReadCurrentAccessPoint();
            }
        }

        /// <summary>The access point this PC is connected to; null when there is none.</summary>
        public AccessPoint CurrentAccessPoint
        {
            get { return currentAccessPoint; }
        }

        #region Device
        /// <summary>
        /// Asks the device for the networks it sees and raises WirelessNetworkListDiscoverComplete with them.
        /// Each line of the answer is SSID, BSSID, security and encryption, separated by tabs.
        /// </summary>
        public void FetchWirelessNetworksFromDevice(USERTOKEN_ENTRY token, string ip)
        {
            Log.Info(">>>>> FetchWirelessNetworksFromDevice()");
            List<AccessPoint> accessPoints = new List<AccessPoint>();
            string body;
            // Any status but OK leaves the list empty, and the event below is still raised.
            if (DeviceController.Send(ip, "wifi/networks", token, new NameValueCollection(), out body) == HttpStatusCode.OK)
            {
                // Splitting on both CR and LF with empty entries dropped accepts CRLF and LF line
                // ends alike.
                foreach (string line in body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = line.Split('\t');
                    Dot11AuthAlgorithm security;
                    Dot11CipherAlgorithm encryption;
                    // Lines without exactly four fields, or whose last two fields Enum.TryParse
                    // rejects as member names or numbers, are skipped without a log entry.
                    if (fields.Length == 4 && Enum.TryParse(fields[2], out security) && Enum.TryParse(fields[3], out encryption))
                    {
                        accessPoints.Add(new AccessPoint { SSID = fields[0], BSSID = fields[1], Security = security, Encryption = encryption });
                    }
                }
            }

            Log.Info("FetchWirelessNetworksFromDevice() - networks: " + accessPoints.Count);
            EventHandler<FoundWirelessNetworkListArgs> handler = WirelessNetworkListDiscoverComplete;
            if (handler != null)
            {
                handler(this, new FoundWirelessNetworkListArgs(accessPoints));
            }
        }
        #endregion

        #region Native Wifi
        private const int WlanClientVersion = 2;
        /// <summary>
        /// Opcode asking WlanQueryInterface for the current connection, the data the offsets below
        /// index into.
        /// </summary>
        private const int WlanIntfOpcodeCurrentConnection = 7;
        private const int InterfaceInfoSize = 532;
        /// <summary>
        /// Byte offsets read by hand from the returned connection data instead of marshalling a
        /// struct, so they must match that native layout exactly.
        /// </summary>
        private const int SsidOffset = 520;
        private const int BssidOffset = 560;
        private const int AuthOffset = 596;
        private const int CipherOffset = 600;
        /// <summary>
        /// Two cipher codes the Dot11CipherAlgorithm enum lacks; ToAccessPoint maps both to
        /// Dot11WEP.
        /// </summary>
        private const uint CipherWep40 = 0x01;
        private const uint CipherWep104 = 0x05;

        [DllImport("wlanapi.dll")]
        private static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, int opCode, IntPtr pReserved, out int pdwDataSize, out IntPtr ppData, IntPtr pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Reads the current connection of the first connected wireless interface (WLAN_CONNECTION_ATTRIBUTES).
        /// </summary>
        private AccessPoint ReadCurrentAccessPoint()
        {
            Log.Info(">>>>> ReadCurrentAccessPoint()");
            IntPtr client = IntPtr.Zero;
            IntPtr interfaces = IntPtr.Zero;
            try
            {
                uint version;
                // If opening fails, the enumeration is skipped by short-circuit; the finally block
                // releases whichever handle was obtained.
                if (WlanOpenHandle(WlanClientVersion, IntPtr.Zero, out version, out client) != 0 ||
                    WlanEnumInterfaces(client, IntPtr.Zero, out interfaces) != 0)
                {
                    return null;
                }

                // The list starts with an Int32 item count; entries begin 8 bytes in,
                // InterfaceInfoSize bytes apart, each starting with its 16-byte GUID.
                int count = Marshal.ReadInt32(interfaces);
                for (int i = 0; i < count; i++)
                {
                    byte[] guid = new byte[16];
                    Marshal.Copy(IntPtr.Add(interfaces, 8 + i * InterfaceInfoSize), guid, 0, 16);
                    Guid interfaceGuid = new Guid(guid);

                    int size;
                    IntPtr data;
                    // An interface whose current-connection query fails is skipped and the next
                    // one tried.
                    if (WlanQueryInterface(client, ref interfaceGuid, WlanIntfOpcodeCurrentConnection, IntPtr.Zero, out size, out data, IntPtr.Zero) != 0)
                        continue;

                    try
                    {
                        // The first interface that answers wins; the inner finally frees its data
                        // after the AccessPoint is built and before the method returns.
                        return ToAccessPoint(data);
                    }
                    finally
                    {
                        WlanFreeMemory(data);
                    }
                }
                return null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Log.Info("ReadCurrentAccessPoint() - no Native Wifi API: " + e.Message);
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns, so the interface list and the
                // client handle are released once.
                if (interfaces != IntPtr.Zero)
                    WlanFreeMemory(interfaces);
                if (client != IntPtr.Zero)
                    WlanCloseHandle(client, IntPtr.Zero);
            }
        }

        private static AccessPoint ToAccessPoint(IntPtr connection)
        {
            // Caps the SSID length at 32 so a larger stored length cannot make the copy run past
            // the SSID bytes, which follow the 4-byte length.
            int ssidLength = Math.Min(Marshal.ReadInt32(connection, SsidOffset), 32);
            byte[] ssid = new byte[ssidLength];
            Marshal.Copy(IntPtr.Add(connection, SsidOffset + 4), ssid, 0, ssidLength);

            byte[] bssid = new byte[6];
            Marshal.Copy(IntPtr.Add(connection, BssidOffset), bssid, 0, 6);

            // WEP codes are folded into the single WEP member before the cast; other codes are
            // cast as they are, even ones the enum does not name.
            uint cipher = (uint)Marshal.ReadInt32(connection, CipherOffset);
            if (cipher == CipherWep40 || cipher == CipherWep104)
                cipher = (uint)Dot11CipherAlgorithm.Dot11WEP;

            // The BSSID becomes upper-case hex pairs joined by colons, as in 0A:1B:2C:3D:4E:5F;
            // the SSID is decoded as UTF-8.
            return new AccessPoint
            {
                SSID = Encoding.UTF8.GetString(ssid),
                BSSID = BitConverter.ToString(bssid).Replace('-', ':'),
                Security = (Dot11AuthAlgorithm)(uint)Marshal.ReadInt32(connection, AuthOffset),
                Encryption = (Dot11CipherAlgorithm)cipher
            };
        }
        #endregion
    }
}
