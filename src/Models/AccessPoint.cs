/*
 * Holds one wireless network: its identity, the Native Wifi security and cipher values, and the
 * keys. DeviceController posts SSID, Security, Encryption, WepEncryptionIndex, WEPKey and
 * PreSharedKey to the device.
 */
using Jalrovik.CSharp.Common.Helpers.Wlan;

namespace Jalrovik.CSharp.Common.Models
{
    /// <summary>
    /// A wireless network and the settings to join it.
    /// </summary>
    public class AccessPoint
    {
        public string SSID { get; set; }
        public string BSSID { get; set; }
        public Dot11AuthAlgorithm Security { get; set; }
        public Dot11CipherAlgorithm Encryption { get; set; }
        public int NetworkAuthIndex { get; set; }
        public int EncryptionIndex { get; set; }
        public int WepEncryptionIndex { get; set; }
        public string WEPKey { get; set; }
        public string PreSharedKey { get; set; }
    }
}
