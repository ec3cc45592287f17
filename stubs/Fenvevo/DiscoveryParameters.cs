// Stand-in for the Fenvevo SDK (Fenvevo.Device.Applications.AddDeviceWizard), which cannot be had:
// only the members that the Wi-Fi Setup Tool calls.
using System.Collections.Generic;

namespace Fenvevo.Device.Applications.AddDeviceWizard
{
    public enum DiscoveryMode { Local, SpecifiedAddress, SpecifiedRange, Easy }

    public enum LocalNetworkMode { IPv4, IPv6, All, MACAddress }

    public enum SnmpProtocolVersion { V1, V3 }

    public enum AuthenticationType { SHA1, MD5 }

    public enum EncryptionType { AES128, DES }

    public class IPRange
    {
        public IPRange(string first, string last)
        {
            FirstIP = first;
            LastIP = last;
        }

        public string FirstIP { get; set; }

        public string LastIP { get; set; }
    }

    public class DiscoveryParameters
    {
        public DiscoveryMode Mode { get; set; }
        public LocalNetworkMode LocalMode { get; set; }
        public bool IsExpress { get; set; }
        public List<string> Addresses { get; set; }
        public List<IPRange> Ranges { get; set; }

        /// <summary>Time to wait for an answer, in milliseconds.</summary>
        public int SnmpTimeout { get; set; }
        public int SnmpRetries { get; set; }
        public SnmpProtocolVersion SnmpVersion { get; set; }
        public string ReadCommunity { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AuthenticationEnabled { get; set; }
        public AuthenticationType AuthenticationMethod { get; set; }
        public bool EncryptionEnabled { get; set; }
        public EncryptionType EncryptionMode { get; set; }

        /// <summary>A new instance with the values the Communication Settings page starts from.</summary>
        public static DiscoveryParameters Default
        {
            get
            {
                return new DiscoveryParameters
                {
                    Addresses = new List<string>(),
                    Ranges = new List<IPRange>(),
                    SnmpTimeout = 10000,
                    SnmpRetries = 0,
                    SnmpVersion = SnmpProtocolVersion.V1,
                    ReadCommunity = "public",
                    UserName = string.Empty,
                    Password = string.Empty
                };
            }
        }
    }
}
