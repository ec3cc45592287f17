// The strongly typed access to Resources.resx, in the form of Visual Studio's ResXFileCodeGenerator:
// add a property here for each text added there.
using System.Globalization;
using System.Resources;

namespace HelperClasses.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("HelperClasses.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string APP_TITLE
        {
            get { return ResourceManager.GetString("APP_TITLE", resourceCulture); }
        }

        internal static string INFO_EXIT_CONFIRM
        {
            get { return ResourceManager.GetString("INFO_EXIT_CONFIRM", resourceCulture); }
        }

        internal static string ERR_ADDRESSES_VERSION_DIFFER
        {
            get { return ResourceManager.GetString("ERR_ADDRESSES_VERSION_DIFFER", resourceCulture); }
        }

        internal static string ERR_APINFO
        {
            get { return ResourceManager.GetString("ERR_APINFO", resourceCulture); }
        }

        internal static string ERR_HOSTNAMEVALUE
        {
            get { return ResourceManager.GetString("ERR_HOSTNAMEVALUE", resourceCulture); }
        }

        internal static string ERR_IPDUPLICATE
        {
            get { return ResourceManager.GetString("ERR_IPDUPLICATE", resourceCulture); }
        }

        internal static string ERR_IPRANGE
        {
            get { return ResourceManager.GetString("ERR_IPRANGE", resourceCulture); }
        }

        internal static string ERR_IPRANGEDUPLICATE
        {
            get { return ResourceManager.GetString("ERR_IPRANGEDUPLICATE", resourceCulture); }
        }

        internal static string ERR_IPVALUE
        {
            get { return ResourceManager.GetString("ERR_IPVALUE", resourceCulture); }
        }

        internal static string ERR_LOGIN
        {
            get { return ResourceManager.GetString("ERR_LOGIN", resourceCulture); }
        }

        internal static string ERR_MAX_NETWORKS_REACHED
        {
            get { return ResourceManager.GetString("ERR_MAX_NETWORKS_REACHED", resourceCulture); }
        }

        internal static string ERR_NOACCESSPOINT
        {
            get { return ResourceManager.GetString("ERR_NOACCESSPOINT", resourceCulture); }
        }

        internal static string ERR_TURNONWIFI
        {
            get { return ResourceManager.GetString("ERR_TURNONWIFI", resourceCulture); }
        }

        internal static string ERR_USER_NOT_ADMIN
        {
            get { return ResourceManager.GetString("ERR_USER_NOT_ADMIN", resourceCulture); }
        }

        internal static string ERR_USRPWEMPTY
        {
            get { return ResourceManager.GetString("ERR_USRPWEMPTY", resourceCulture); }
        }

        internal static string ERR_WIFICONFIGINVALID
        {
            get { return ResourceManager.GetString("ERR_WIFICONFIGINVALID", resourceCulture); }
        }

        internal static string INFO_BIG_RANGE_WARNING
        {
            get { return ResourceManager.GetString("INFO_BIG_RANGE_WARNING", resourceCulture); }
        }

        internal static string INFO_NODEVICEDISCOVERED
        {
            get { return ResourceManager.GetString("INFO_NODEVICEDISCOVERED", resourceCulture); }
        }

        internal static string IPv6_COMMUNICATION_RETRIES
        {
            get { return ResourceManager.GetString("IPv6_COMMUNICATION_RETRIES", resourceCulture); }
        }

        internal static string IPv6_COMMUNICATION_SETTINGS
        {
            get { return ResourceManager.GetString("IPv6_COMMUNICATION_SETTINGS", resourceCulture); }
        }

        internal static string IPv6_COMMUNICATION_TIMEOUT
        {
            get { return ResourceManager.GetString("IPv6_COMMUNICATION_TIMEOUT", resourceCulture); }
        }

        internal static string IPv6_DISABLED
        {
            get { return ResourceManager.GetString("IPv6_DISABLED", resourceCulture); }
        }

        internal static string IPv6_DISCOVERY_MODE
        {
            get { return ResourceManager.GetString("IPv6_DISCOVERY_MODE", resourceCulture); }
        }

        internal static string IPv6_DISCOVERY_TYPES
        {
            get { return ResourceManager.GetString("IPv6_DISCOVERY_TYPES", resourceCulture); }
        }

        internal static string IPv6_IPV4
        {
            get { return ResourceManager.GetString("IPv6_IPV4", resourceCulture); }
        }

        internal static string IPv6_IPV4_AND_IPV6
        {
            get { return ResourceManager.GetString("IPv6_IPV4_AND_IPV6", resourceCulture); }
        }

        internal static string IPv6_IPV6
        {
            get { return ResourceManager.GetString("IPv6_IPV6", resourceCulture); }
        }

        internal static string IPv6_LOCAL_NETWORK_DISCOVERY
        {
            get { return ResourceManager.GetString("IPv6_LOCAL_NETWORK_DISCOVERY", resourceCulture); }
        }

        internal static string IPv6_RANGES
        {
            get { return ResourceManager.GetString("IPv6_RANGES", resourceCulture); }
        }

        internal static string IPv6_READ_COMMUNITY
        {
            get { return ResourceManager.GetString("IPv6_READ_COMMUNITY", resourceCulture); }
        }

        internal static string IPv6_SECONDS_SUFFIX
        {
            get { return ResourceManager.GetString("IPv6_SECONDS_SUFFIX", resourceCulture); }
        }

        internal static string IPv6_SNMP_AUTHENTICATION
        {
            get { return ResourceManager.GetString("IPv6_SNMP_AUTHENTICATION", resourceCulture); }
        }

        internal static string IPv6_SNMP_ENCRYPTION
        {
            get { return ResourceManager.GetString("IPv6_SNMP_ENCRYPTION", resourceCulture); }
        }

        internal static string IPv6_SNMP_PASSWORD
        {
            get { return ResourceManager.GetString("IPv6_SNMP_PASSWORD", resourceCulture); }
        }

        internal static string IPv6_SNMP_USERNAME
        {
            get { return ResourceManager.GetString("IPv6_SNMP_USERNAME", resourceCulture); }
        }

        internal static string IPv6_SNMP_V1
        {
            get { return ResourceManager.GetString("IPv6_SNMP_V1", resourceCulture); }
        }

        internal static string IPv6_SNMP_V3
        {
            get { return ResourceManager.GetString("IPv6_SNMP_V3", resourceCulture); }
        }

        internal static string IPv6_SNMP_VERSION
        {
            get { return ResourceManager.GetString("IPv6_SNMP_VERSION", resourceCulture); }
        }

        internal static string IPv6_SPECIFIED_ADDRESS_DISCOVERY
        {
            get { return ResourceManager.GetString("IPv6_SPECIFIED_ADDRESS_DISCOVERY", resourceCulture); }
        }

        internal static string IPv6_SPECIFIED_RANGE_DISCOVERY
        {
            get { return ResourceManager.GetString("IPv6_SPECIFIED_RANGE_DISCOVERY", resourceCulture); }
        }

        internal static string IPv6_TARGETS
        {
            get { return ResourceManager.GetString("IPv6_TARGETS", resourceCulture); }
        }
    }
}
