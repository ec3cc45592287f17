/*
 * Checks the Sort comparer in its two modes. SetIsDevice compares devices by IP address,
 * numerically for IPv4 and as text for IPv6. SetIsNetworkSegment compares ranges by their first
 * address when passed true and by their last when passed false. Descending direction flips the
 * sign of the result.
 */
using System.ComponentModel;
using Fenvevo.Device.Applications.AddDeviceWizard;
using Jalrovik.CSharp.Common.Helpers;
using Jalrovik.CSharp.Common.Models;
using Xunit;

namespace WifiSetupTool.Tests
{
    public class SortTests
    {
        [Fact]
        public void Devices_IPv4ByNumberNotByText_ReversedWhenDescending()
        {
            Device nine = new Device("A", "10.0.0.9", "a");
            Device ten = new Device("B", "10.0.0.10", "b");

            Sort ascending = new Sort(ListSortDirection.Ascending);
            ascending.SetIsDevice();
            Assert.True(ascending.Compare(nine, ten) < 0);
            // Equal addresses compare as 0 whatever the names differ in.
            Assert.Equal(0, ascending.Compare(ten, new Device("C", "10.0.0.10", "c")));

            Sort descending = new Sort(ListSortDirection.Descending);
            descending.SetIsDevice();
            Assert.True(descending.Compare(nine, ten) > 0);
        }

        [Fact]
        public void Devices_IPv6ByText()
        {
            Sort sort = new Sort(ListSortDirection.Ascending);
            sort.SetIsDevice();
            // "fe80::b" before "FE80::C" means case does not decide the order, so the comparison
            // is not ordinal.
            Assert.True(sort.Compare(new Device("A", "fe80::b", "a"), new Device("B", "FE80::C", "b")) < 0);
            // An IPv4 device sorts before an IPv6 one here.
            Assert.True(sort.Compare(new Device("A", "10.0.0.1", "a"), new Device("B", "fe80::1", "b")) < 0);
        }

        [Fact]
        public void Ranges_ByFirstOrByLastAddress()
        {
            IPRange low = new IPRange("192.168.0.2", "192.168.0.200");
            IPRange high = new IPRange("192.168.0.10", "192.168.0.20");

            Sort sort = new Sort(ListSortDirection.Ascending);
            sort.SetIsNetworkSegment(true);
            // By first address .2 < .10, so low comes first.
            Assert.True(sort.Compare(low, high) < 0);

            sort.SetIsNetworkSegment(false);
            // By last address .200 > .20, so the order flips.
            Assert.True(sort.Compare(low, high) > 0);
        }
    }
}
