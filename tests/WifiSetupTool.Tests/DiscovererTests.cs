/*
 * Runs the discoverer against a real snmpd agent that the SnmpAgent fixture starts on loopback. It
 * covers specified addresses, ranges, local mode, SNMPv3 credentials and cancellation. Tests build
 * parameters with Specified, which sets a one-second SNMP timeout, then Discover runs Start on the
 * test thread. Discover also checks that DiscoverComplete fired exactly once before the found
 * agents are inspected. Run gathers AgentFound events into a list and counts completions, so its
 * contents are final only after Start returns or its thread is joined.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using Fenvevo.Device.Applications.AddDeviceWizard;
using Jalrovik.CSharp.Common.Services;
using Xunit;

namespace WifiSetupTool.Tests
{
    /// <summary>
    /// The Discoverer as DeviceSelectionViewModel.Discover drives it, against snmpd on loopback only.
    /// </summary>
    public class DiscovererTests : IClassFixture<SnmpAgent>
    {
        /// <summary>
        /// Expected values the loopback agent reports for the model and host name.
        /// </summary>
        private const string Model = "Jalrovik LX-4200 Series";
        private const string Hostname = "jalrovik-lx4200";

        private class Run
        {
            /// <summary>
            /// Filled by the AgentFound handler; the cancellation test reads it and Completed only
            /// after joining the worker thread.
            /// </summary>
            public readonly List<FoundEventArgs> Found = new List<FoundEventArgs>();
            public int Completed;
            public readonly Discoverer Discoverer;

            public Run(DiscoveryParameters parameters)
            {
                Discoverer = new Discoverer(parameters);
                Discoverer.AgentFound += new EventHandler<FoundEventArgs>((s, e) => Found.Add(e));
                Discoverer.DiscoverComplete += new Discoverer.ChangedEventHandler((s, e) => Completed++);
            }
        }

        private static Run Discover(DiscoveryParameters parameters)
        {
            Run run = new Run(parameters);
            run.Discoverer.Start();
            // Checking Completed here requires Start to have raised DiscoverComplete before it
            // returns.
            Assert.Equal(1, run.Completed);
            return run;
        }

        private static DiscoveryParameters Specified(params string[] addresses)
        {
            // Callers that pass no address still use this helper for the timeout, then change Mode
            // themselves.
            DiscoveryParameters parameters = DiscoveryParameters.Default;
            parameters.Mode = DiscoveryMode.SpecifiedAddress;
            parameters.Addresses.AddRange(addresses);
            // One second per request keeps the cases with no reply, wrong community or wrong
            // password, short.
            parameters.SnmpTimeout = 1000;
            return parameters;
        }

        [Fact]
        public void SpecifiedAddress_V1_ReportsModelAndHostName()
        {
            FoundEventArgs agent = Assert.Single(Discover(Specified("127.0.0.1")).Found);
            Assert.Equal(Model, agent.Model);
            Assert.Equal("127.0.0.1", agent.IP);
            Assert.Equal(Hostname, agent.Hostname);
        }

        [Fact]
        public void WrongCommunity_ReportsNothing_AndCompletesOnce()
        {
            DiscoveryParameters parameters = Specified("127.0.0.1");
            parameters.ReadCommunity = "private";
            // No reply comes for an unknown community, so the run only ends through timeouts; one
            // retry bounds that wait.
            parameters.SnmpRetries = 1;
            Assert.Empty(Discover(parameters).Found);
        }

        [Fact]
        public void Range_ReportsTheOneAgentOfIt()
        {
            DiscoveryParameters parameters = Specified();
            parameters.Mode = DiscoveryMode.SpecifiedRange;
            parameters.Ranges.Add(new IPRange("127.0.0.1", "127.0.0.3"));
            Assert.Equal("127.0.0.1", Assert.Single(Discover(parameters).Found).IP);
        }

        /// <summary>
        /// Two rows with matching user, authentication and privacy settings, and one with a bad
        /// password that must find nothing.
        /// </summary>
        [Theory]
        [InlineData("sha-aes-user", AuthenticationType.SHA1, EncryptionType.AES128, "sha-aes-password", true)]
        [InlineData("md5-des-user", AuthenticationType.MD5, EncryptionType.DES, "md5-des-password", true)]
        [InlineData("sha-aes-user", AuthenticationType.SHA1, EncryptionType.AES128, "wrong-password", false)]
        public void V3_WithAuthenticationAndPrivacy_ReportsOnlyWithTheRightPassword(string user, AuthenticationType auth, EncryptionType privacy, string password, bool found)
        {
            DiscoveryParameters parameters = Specified("127.0.0.1");
            parameters.SnmpVersion = SnmpProtocolVersion.V3;
            parameters.UserName = user;
            parameters.Password = password;
            parameters.AuthenticationEnabled = true;
            parameters.AuthenticationMethod = auth;
            parameters.EncryptionEnabled = true;
            parameters.EncryptionMode = privacy;

            List<FoundEventArgs> agents = Discover(parameters).Found;
            // For the third row found is false, so zero agents are expected and the host name
            // check is skipped.
            Assert.Equal(found ? 1 : 0, agents.Count);
            if (found)
                Assert.Equal(Hostname, agents[0].Hostname);
        }

        [Theory]
        [InlineData(LocalNetworkMode.IPv4, "127.0.0.1")]
        [InlineData(LocalNetworkMode.IPv6, "::1")]
        public void Local_AsksTheConfiguredAddress(LocalNetworkMode mode, string ip)
        {
            // Never a real broadcast or multicast: the tests' App.config points both settings at loopback.
            Assert.Equal("127.0.0.1", ConfigurationManager.AppSettings["IPv4BroadcastAddress"]);
            Assert.Equal("::1", ConfigurationManager.AppSettings["IPv6AllNodesAddress"]);

            DiscoveryParameters parameters = Specified();
            parameters.Mode = DiscoveryMode.Local;
            parameters.LocalMode = mode;
            Assert.Equal(ip, Assert.Single(Discover(parameters).Found).IP);
        }

        [Fact]
        public void Cancel_EndsALongRangeEarly_WithOneDiscoverComplete()
        {
            DiscoveryParameters parameters = Specified();
            parameters.Mode = DiscoveryMode.SpecifiedRange;
            // About 65,000 addresses, none served by the agent, so the scan cannot finish within
            // the 1.5 second wait below.
            parameters.Ranges.Add(new IPRange("127.0.1.1", "127.0.255.254"));
            Run run = new Run(parameters);

            Stopwatch watch = Stopwatch.StartNew();
            Thread thread = new Thread(run.Discoverer.Start);
            thread.Start();
            // The pause lets the scan get well under way before Cancel is called from the test
            // thread.
            Thread.Sleep(1500);
            run.Discoverer.Cancel();

            // A join within 2 seconds and under 4 seconds in all means Cancel must stop
            // outstanding work rather than drain the range.
            Assert.True(thread.Join(2000));
            Assert.True(watch.ElapsedMilliseconds < 4000);
            // Cancelling must still raise DiscoverComplete, and only once.
            Assert.Equal(1, run.Completed);
        }
    }
}
