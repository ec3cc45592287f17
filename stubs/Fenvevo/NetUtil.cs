// Stand-in for the Fenvevo SDK (Fenvevo.Core.Common.Util), which cannot be had:
// only the members that the Wi-Fi Setup Tool calls.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Fenvevo.Core.Common.Util
{
    public static class NetUtil
    {
        private static readonly Regex Label = new Regex(@"^[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$");

        /// <summary>True for a DNS host name by RFC 1123: labels of 1-63 letters, digits and inner hyphens, 253 characters at most.</summary>
        public static bool ValidateHostName(string hostName)
        {
            if (string.IsNullOrEmpty(hostName) || hostName.Length > 253)
                return false;

            foreach (string label in hostName.Split('.'))
            {
                if (!Label.IsMatch(label))
                    return false;
            }
            return true;
        }
    }

    public static class IPAddressValidator
    {
        /// <summary>True for a whole IPv4 dotted quad or an IPv6 address.</summary>
        public static bool CheckIsIP(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;

            IPAddress parsed;
            if (address.Contains(":"))
                return IPAddress.TryParse(address, out parsed) && parsed.AddressFamily == AddressFamily.InterNetworkV6;

            string[] parts = address.Split('.');
            if (parts.Length != 4)
                return false;
            foreach (string part in parts)
            {
                int value;
                if (part.Length == 0 || part.Length > 3 || !int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out value) || value > 255)
                    return false;
            }
            return true;
        }
    }
}
