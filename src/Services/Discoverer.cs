/*
 * Runs a single-threaded SNMP search for devices. Start drives Run, which draws targets lazily
 * from Targets, keeps at most MaxPending requests in flight in pending keyed by request id, and
 * alternates Receive, a short Select poll, with Expire, which retransmits or drops timed-out
 * requests. In SNMPv1 mode each target gets one community GetRequest; in SNMPv3 mode it first gets
 * an engine-discovery request whose Report supplies engine id, boots and time, then the real
 * request, authenticated and encrypted as configured. Error-free answers reach Report, which
 * raises AgentFound once per address.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Fenvevo.Device.Applications.AddDeviceWizard;

namespace Jalrovik.CSharp.Common.Services
{
    /// <summary>
    /// An agent that answered the discovery.
    /// </summary>
    public class FoundEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as passed; Report supplies empty strings when sysDescr.0 or sysName.0
        /// is missing or not an octet string.
        /// </summary>
        public FoundEventArgs(string model, string ip, string hostname)
        {
            Model = model;
            IP = ip;
            Hostname = hostname;
        }

        public string Model { get; private set; }
        public string IP { get; private set; }
        public string Hostname { get; private set; }
    }

    /// <summary>
    /// Finds devices with SNMP: asks each target of the discovery parameters for sysDescr.0 (the model)
    /// and sysName.0 (the host name), and reports each agent that answers once.
    /// </summary>
    public class Discoverer
    {
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        public event EventHandler<FoundEventArgs> AgentFound;
        public event ChangedEventHandler DiscoverComplete;

        #region PRIVATE MEMBERS
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string SysName = "1.3.6.1.2.1.1.5.0";
        /// <summary>
        /// Report OID an agent sends when a request's boots and time fall outside its time window;
        /// HandleV3 resynchronises once on it.
        /// </summary>
        private const string UsmStatsNotInTimeWindows = "1.3.6.1.6.3.15.1.1.2.0";
        private const int SnmpPort = 161;
        private const int MaxMessageSize = 65507;
        /// <summary>
        /// Cap on requests in flight; Run tops up as entries leave pending.
        /// </summary>
        private const int MaxPending = 64;
        /// <summary>
        /// A 100 ms Select wait, which bounds how late Cancel, timeouts and retransmissions are
        /// noticed.
        /// </summary>
        private const int PollMicroseconds = 100000;

        private readonly DiscoveryParameters parameters;
        private readonly LoggerService Log = new LoggerService(typeof(Discoverer));
        /// <summary>
        /// Keyed by the request id of the packet in flight; a broadcast query stays until it times
        /// out so several agents can answer the same id.
        /// </summary>
        private readonly Dictionary<int, Query> pending = new Dictionary<int, Query>();
        private readonly HashSet<string> reported = new HashSet<string>();
        /// <summary>
        /// Addresses that already answered a broadcast engine discovery, so repeated reports from
        /// one agent, such as answers to a retransmitted broadcast, start only one exchange.
        /// </summary>
        private readonly HashSet<string> contacted = new HashSet<string>();
        /// <summary>
        /// One UDP socket per address family, created on first send and closed by Start.
        /// </summary>
        private readonly Dictionary<AddressFamily, Socket> sockets = new Dictionary<AddressFamily, Socket>();
        /// <summary>
        /// Shared receive buffer; the Tlv positions Handle works with index into it, so each
        /// message is parsed fully before the next ReceiveFrom.
        /// </summary>
        private readonly byte[] buffer = new byte[65536];
        private volatile bool cancelled;
        /// <summary>
        /// Each Send takes a fresh id; retransmissions reuse the id of the packet they repeat.
        /// </summary>
        private int nextId;
        /// <summary>
        /// Advances for each encrypted request, so each one passes a different counter value to
        /// Usm.Salt.
        /// </summary>
        private long saltCounter;
        /// <summary>
        /// Derived from the password once, on first need, then localised per engine.
        /// </summary>
        private byte[] passwordKey;

        /// <summary>One target's exchange: the packet in flight, its deadline, and for SNMPv3 the agent's engine.</summary>
        private class Query
        {
            public IPEndPoint Target;
            public bool Broadcast;
            public int RetriesLeft;
            public DateTime Deadline;
            public byte[] Packet;
            /// <summary>
            /// True while the engine-discovery request is outstanding; false once the real request
            /// is built.
            /// </summary>
            public bool Discovering;
            public byte[] EngineId;
            public int Boots;
            public int Time;
            public byte[] Key;
            /// <summary>
            /// Allows only one resend after a not-in-time-window report.
            /// </summary>
            public bool TimeSynced;
        }
        #endregion

        public Discoverer(DiscoveryParameters parameters)
        {
            this.parameters = parameters;
            Random random = new Random();
            // Starting in the lower half leaves over a billion ids before the counter overflows.
            nextId = random.Next(1, int.MaxValue / 2);
            saltCounter = ((long)random.Next() << 32) | (uint)random.Next();
        }

        private bool IsV3
        {
            get { return parameters.SnmpVersion == SnmpProtocolVersion.V3; }
        }

        #region Public methods
        /// <summary>
        /// Runs the search on the calling thread until every target has answered or timed out, or until Cancel;
        /// then raises DiscoverComplete.
        /// </summary>
        public void Start()
        {
            Log.Info(">>>>> Start() - mode: " + parameters.Mode + ", SNMP " + parameters.SnmpVersion);
            try
            {
                Run();
            }
            finally
            {
                // In finally, so sockets close and DiscoverComplete fires after cancellation or an
                // exception; the exception still propagates after the event.
                foreach (Socket socket in sockets.Values)
                {
                    socket.Close();
                }
                sockets.Clear();
                Log.Info("<<<<< Start() - agents found: " + reported.Count);

                ChangedEventHandler handler = DiscoverComplete;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public void Cancel()
        {
            cancelled = true;
        }
        #endregion

        #region Search loop
        private void Run()
        {
            // Targets are produced only as slots free up, so large ranges are never held in memory
            // and DNS lookups happen inside the loop.
            IEnumerator<Query> targets = Targets().GetEnumerator();
            bool more = true;
            while (!cancelled)
            {
                while (more && pending.Count < MaxPending && !cancelled)
                {
                    more = targets.MoveNext();
                    if (more)
                    {
                        Query query = targets.Current;
                        // Each target starts with the configured retries and, in SNMPv3 mode, with
                        // engine discovery.
                        query.RetriesLeft = parameters.SnmpRetries;
                        query.Discovering = IsV3;
                        Send(query);
                    }
                }

                // Finished when the targets are exhausted and nothing is in flight; Cancel ends
                // the loop earlier with requests still pending.
                if (!more && pending.Count == 0)
                    break;

                Receive();
                Expire();
            }
        }

        private IEnumerable<Query> Targets()
        {
            DiscoveryMode mode = parameters.Mode;
            if (mode == DiscoveryMode.Local || mode == DiscoveryMode.Easy)
            {
                // Easy mode always uses the IPv4 broadcast; Local mode adds IPv4 unless IPv6-only,
                // and IPv6 all-nodes for IPv6 or All, so Local with All yields two queries.
                if (mode == DiscoveryMode.Easy || parameters.LocalMode != LocalNetworkMode.IPv6)
                    yield return NewQuery(IPAddress.Parse(Setting("IPv4BroadcastAddress", "255.255.255.255")), true);
                if (mode == DiscoveryMode.Local && (parameters.LocalMode == LocalNetworkMode.IPv6 || parameters.LocalMode == LocalNetworkMode.All))
                    yield return NewQuery(IPAddress.Parse(Setting("IPv6AllNodesAddress", "ff02::1")), true);
            }
            else if (mode == DiscoveryMode.SpecifiedAddress)
            {
                foreach (string address in parameters.Addresses)
                {
                    // Names that do not resolve give null and are skipped.
                    IPAddress ip = Resolve(address);
                    if (ip != null)
                        yield return NewQuery(ip, false);
                }
            }
            else if (mode == DiscoveryMode.SpecifiedRange)
            {
                foreach (IPRange range in parameters.Ranges)
                {
                    IPAddress first, last;
                    // Ranges with an unparsable end or mixed address families are logged and
                    // skipped.
                    if (!IPAddress.TryParse(range.FirstIP, out first) || !IPAddress.TryParse(range.LastIP, out last) ||
                        first.AddressFamily != last.AddressFamily)
                    {
                        Log.Error("Targets() - bad range: " + range.FirstIP + " - " + range.LastIP);
                        continue;
                    }

                    byte[] end = last.GetAddressBytes();
                    for (byte[] current = first.GetAddressBytes(); Compare(current, end) <= 0;)
                    {
                        yield return NewQuery(new IPAddress(current), false);
                        // Stops instead of wrapping when the last address is all ones, such as
                        // 255.255.255.255.
                        if (!Increment(current))
                            break;
                    }
                }
            }
        }

        private static Query NewQuery(IPAddress address, bool broadcast)
        {
            return new Query { Target = new IPEndPoint(address, SnmpPort), Broadcast = broadcast };
        }

        private void Send(Query query)
        {
            int id = nextId++;
            // SNMPv1 requests and engine discovery need no engine data; the full SNMPv3 request
            // needs EngineId, Boots, Time and Key from the report.
            query.Packet = query.Discovering || !IsV3 ? BuildPlainRequest(id, query.Discovering) : BuildV3Request(id, query);
            // Registered before sending so Transmit can drop it when the send fails.
            pending[id] = query;
            Transmit(id, query);
        }

        private void Transmit(int id, Query query)
        {
            // The deadline restarts at each transmission, so with R retries and timeout T a silent
            // target leaves pending after about (R + 1) × T.
            query.Deadline = DateTime.UtcNow.AddMilliseconds(parameters.SnmpTimeout);
            try
            {
                GetSocket(query.Target.AddressFamily).SendTo(query.Packet, query.Target);
            }
            catch (SocketException e)
            {
                Log.Error("Transmit() - " + query.Target + ": " + e.Message);
                // A send error ends the query without retries.
                pending.Remove(id);
            }
        }

        private void Receive()
        {
            // A copy, because Select trims the list to the sockets that have data, leaving it
            // empty on timeout.
            List<Socket> readable = sockets.Values.ToList();
            if (readable.Count == 0)
                return;

            Socket.Select(readable, null, null, PollMicroseconds);
            foreach (Socket socket in readable)
            {
                EndPoint from = new IPEndPoint(socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    // An unreachable target reported by ICMP: its query times out.
                    continue;
                }

                try
                {
                    Handle(length, (IPEndPoint)from);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is System.Security.Cryptography.CryptographicException)
                {
                    Log.Error("Receive() - bad message from " + from + ": " + e.Message);
                }
            }
        }

        private void Expire()
        {
            DateTime now = DateTime.UtcNow;
            // A snapshot, because Transmit may remove entries while the loop runs.
            foreach (KeyValuePair<int, Query> entry in pending.Where(p => p.Value.Deadline <= now).ToList())
            {
                if (entry.Value.RetriesLeft > 0)
                {
                    entry.Value.RetriesLeft--;
                    // The same packet goes out again, so an SNMPv3 retry keeps its boots, time and
                    // salt.
                    Transmit(entry.Key, entry.Value);
                }
                else
                {
                    pending.Remove(entry.Key);
                }
            }
        }
        #endregion

        #region Messages
        private static byte[] GetRequestPdu(int id, bool withVarBinds)
        {
            // Discovery sends an empty variable-binding list; otherwise sysDescr.0 and sysName.0
            // are requested with Null values.
            byte[][] varBinds = withVarBinds ?
                new[] { Ber.Encode(Ber.Sequence, Ber.Oid(SysDescr), Ber.Encode(Ber.Null)), Ber.Encode(Ber.Sequence, Ber.Oid(SysName), Ber.Encode(Ber.Null)) } :
                new byte[0][];
            // Request id, then error-status and error-index, both zero in a request.
            return Ber.Encode(Ber.GetRequest, Ber.Int(id), Ber.Int(0), Ber.Int(0), Ber.Encode(Ber.Sequence, varBinds));
        }

        /// <summary>An SNMPv1 request with the community, or the SNMPv3 engine discovery (RFC 3414 4).</summary>
        private byte[] BuildPlainRequest(int id, bool discovery)
        {
            if (!discovery)
                return Ber.Encode(Ber.Sequence, Ber.Int(0), Ber.Octets(parameters.ReadCommunity), GetRequestPdu(id, true));

            byte[] none = new byte[0];
            // Empty engine id, zero boots and time, and empty user, digest and salt fields.
            byte[] security = Ber.Encode(Ber.Sequence, Ber.Octets(none), Ber.Int(0), Ber.Int(0), Ber.Octets(none), Ber.Octets(none), Ber.Octets(none));
            // Flags 0x04 alone: neither authenticated nor encrypted; context engine id and name
            // are empty.
            return V3Message(id, 0x04, security, Ber.Encode(Ber.Sequence, Ber.Octets(none), Ber.Octets(none), GetRequestPdu(id, false)));
        }

        private byte[] BuildV3Request(int id, Query query)
        {
            bool auth = parameters.AuthenticationEnabled;
            // Encryption is applied only together with authentication.
            bool priv = auth && parameters.EncryptionEnabled;
            byte[] data = Ber.Encode(Ber.Sequence, Ber.Octets(query.EngineId), Ber.Octets(new byte[0]), GetRequestPdu(id, true));
            byte[] salt = new byte[0];
            if (priv)
            {
                salt = Usm.Salt(parameters.EncryptionMode, query.Boots, saltCounter++);
                // The encrypted scoped PDU then travels as an octet string.
                data = Ber.Octets(Usm.Encrypt(parameters.EncryptionMode, query.Key, query.Boots, query.Time, salt, data));
            }

            byte[] security = Ber.Encode(Ber.Sequence, Ber.Octets(query.EngineId), Ber.Int(query.Boots), Ber.Int(query.Time),
                Ber.Octets(parameters.UserName), Ber.Octets(new byte[auth ? Usm.DigestLength : 0]), Ber.Octets(salt));
            byte[] message = V3Message(id, (byte)(0x04 | (auth ? 0x01 : 0) | (priv ? 0x02 : 0)), security, data);
            if (auth)
            {
                byte[] digest = Usm.Digest(parameters.AuthenticationMethod, query.Key, message, message.Length);
                // DigestField parses the built message to find where the zero bytes sit.
                digest.CopyTo(message, DigestField(message, message.Length).Offset);
            }
            return message;
        }

        private static byte[] V3Message(int id, byte flags, byte[] security, byte[] data)
        {
            byte[] header = Ber.Encode(Ber.Sequence, Ber.Int(id), Ber.Int(MaxMessageSize), Ber.Octets(new[] { flags }), Ber.Int(3));
            // Version 3, header, security parameters wrapped in an octet string, then the scoped
            // PDU or its encrypted octet string.
            return Ber.Encode(Ber.Sequence, Ber.Int(3), header, Ber.Octets(security), data);
        }

        /// <summary>The msgSecurityParameters of an SNMPv3 message, decoded from its octet string.</summary>
        private static List<Ber.Tlv> SecurityParameters(byte[] message, int length)
        {
            // The third element of the message is the octet string whose content is itself the
            // security-parameters sequence, read again at its offset.
            Ber.Tlv field = Ber.Children(message, Ber.Read(message, 0, length))[2];
            return Ber.Children(message, Ber.Read(message, field.Offset, field.End));
        }

        private static Ber.Tlv DigestField(byte[] message, int length)
        {
            return SecurityParameters(message, length)[4];
        }

        private void Handle(int length, IPEndPoint from)
        {
            Ber.Tlv top = Ber.Read(buffer, 0, length);
            List<Ber.Tlv> parts = Ber.Children(buffer, top);
            long version = Ber.ToInt(buffer, parts[0]);
            // Answers whose version does not match the configured mode are ignored.
            if (version == 0 && !IsV3)
            {
                Ber.Tlv pdu = parts[2];
                List<Ber.Tlv> fields = Ber.Children(buffer, pdu);
                int id = (int)Ber.ToInt(buffer, fields[0]);
                Query query;
                // Only a Response whose id is pending counts.
                if (pdu.Tag != Ber.Response || !pending.TryGetValue(id, out query))
                    return;

                // A broadcast stays pending so further agents can answer until it times out; a
                // unicast query ends with its first answer.
                if (!query.Broadcast)
                    pending.Remove(id);
                // A non-zero error-status ends the query but reports nothing.
                if (Ber.ToInt(buffer, fields[1]) == 0)
                    Report(buffer, fields[3], from);
            }
            else if (version == 3 && IsV3)
            {
                HandleV3(length, parts, from);
            }
        }

        private void HandleV3(int length, List<Ber.Tlv> parts, IPEndPoint from)
        {
            List<Ber.Tlv> header = Ber.Children(buffer, parts[1]);
            int id = (int)Ber.ToInt(buffer, header[0]);
            // First byte of msgFlags: 0x01 authenticated, 0x02 encrypted.
            byte flags = buffer[header[2].Offset];
            Query query;
            // Answers to no pending id are dropped before further parsing.
            if (!pending.TryGetValue(id, out query))
                return;

            List<Ber.Tlv> security = SecurityParameters(buffer, length);
            byte[] engineId = Ber.ToBytes(buffer, security[0]);
            int boots = (int)Ber.ToInt(buffer, security[1]);
            int time = (int)Ber.ToInt(buffer, security[2]);
            Ber.Tlv digestField = security[4];

            if ((flags & 0x01) != 0)
            {
                // An authenticated message is accepted only with a key and a digest of
                // DigestLength bytes.
                if (query.Key == null || digestField.Length != Usm.DigestLength)
                    return;
                byte[] received = Ber.ToBytes(buffer, digestField);
                // The digest is recomputed over a copy with the field zeroed, the same form
                // BuildV3Request signs, and must match the received bytes; any mismatch drops the
                // message silently.
                byte[] copy = new byte[length];
                Array.Copy(buffer, copy, length);
                Array.Clear(copy, digestField.Offset, Usm.DigestLength);
                if (!Usm.Digest(parameters.AuthenticationMethod, query.Key, copy, length).SequenceEqual(received))
                    return;
            }

            // From here Tlv positions refer to scoped, which is the receive buffer or, when
            // encrypted, the decrypted bytes.
            byte[] scoped = buffer;
            Ber.Tlv scopedPdu = parts[3];
            if ((flags & 0x02) != 0)
            {
                if (query.Key == null || scopedPdu.Tag != Ber.OctetString)
                    return;
                // The salt comes from the sixth security parameter.
                scoped = Usm.Decrypt(parameters.EncryptionMode, query.Key, boots, time, Ber.ToBytes(buffer, security[5]), Ber.ToBytes(buffer, scopedPdu));
                scopedPdu = Ber.Read(scoped, 0, scoped.Length);
            }

            Ber.Tlv pdu = Ber.Children(scoped, scopedPdu)[2];
            List<Ber.Tlv> fields = Ber.Children(scoped, pdu);
            if (pdu.Tag == Ber.Report && query.Discovering)
            {
                // The agent told its engine: ask it, with the keys localised to that engine.
                if (query.Broadcast)
                {
                    // Per broadcast, each answering address is contacted once; it gets its own
                    // Query aimed at the address and port the report came from, while the
                    // broadcast stays pending for others.
                    if (!contacted.Add(from.Address.ToString()))
                        return;
                    query = new Query { Target = from, RetriesLeft = parameters.SnmpRetries };
                }
                else
                {
                    // A unicast query gives up its discovery id; Send registers it again under a
                    // new one.
                    pending.Remove(id);
                }

                query.Discovering = false;
                query.EngineId = engineId;
                query.Boots = boots;
                query.Time = time;
                if (parameters.AuthenticationEnabled)
                {
                    if (passwordKey == null)
                        passwordKey = Usm.PasswordToKey(parameters.AuthenticationMethod, parameters.Password);
                    // The localised key depends on the engine id, so each agent gets its own.
                    query.Key = Usm.Localize(parameters.AuthenticationMethod, passwordKey, engineId);
                }
                Send(query);
            }
            else if (pdu.Tag == Ber.Report && !query.TimeSynced && ReportedOid(scoped, fields) == UsmStatsNotInTimeWindows)
            {
                pending.Remove(id);
                query.TimeSynced = true;
                query.Boots = boots;
                query.Time = time;
                Send(query);
            }
            else if (!query.Discovering)
            {
                // A response, or a report that refuses the request (unknown user, wrong digest): the exchange ends.
                pending.Remove(id);
                // Only an error-free Response is reported.
                if (pdu.Tag == Ber.Response && Ber.ToInt(scoped, fields[1]) == 0)
                    Report(scoped, fields[3], from);
            }
        }

        private static string ReportedOid(byte[] message, List<Ber.Tlv> fields)
        {
            List<Ber.Tlv> varBinds = Ber.Children(message, fields[3]);
            // Null for a report without variable bindings.
            return varBinds.Count == 0 ? null : Ber.ToOid(message, Ber.Children(message, varBinds[0])[0]);
        }

        private void Report(byte[] message, Ber.Tlv varBindList, IPEndPoint from)
        {
            string model = string.Empty;
            string hostname = string.Empty;
            foreach (Ber.Tlv varBind in Ber.Children(message, varBindList))
            {
                List<Ber.Tlv> pair = Ber.Children(message, varBind);
                // Only octet-string values are read; other types leave model or hostname empty.
                if (pair[1].Tag != Ber.OctetString)
                    continue;
                string oid = Ber.ToOid(message, pair[0]);
                string value = Encoding.UTF8.GetString(message, pair[1].Offset, pair[1].Length);
                if (oid == SysDescr)
                    model = value;
                else if (oid == SysName)
                    hostname = value;
            }

            string ip = from.Address.ToString();
            // An address is reported only once, however many queries it answers.
            if (!reported.Add(ip))
                return;

            Log.Info("Report() - agent at " + ip + ": " + model);
            EventHandler<FoundEventArgs> handler = AgentFound;
            if (handler != null)
            {
                handler(this, new FoundEventArgs(model, ip, hostname));
            }
        }
        #endregion

        #region Addresses
        private string Setting(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        private IPAddress Resolve(string address)
        {
            IPAddress ip;
            if (IPAddress.TryParse(address, out ip))
                return ip;
            try
            {
                // First IPv4 or IPv6 address, or null when there is none.
                return Dns.GetHostAddresses(address).FirstOrDefault(a =>
                    a.AddressFamily == AddressFamily.InterNetwork || a.AddressFamily == AddressFamily.InterNetworkV6);
            }
            catch (SocketException e)
            {
                Log.Error("Resolve() - " + address + ": " + e.Message);
                return null;
            }
        }

        private Socket GetSocket(AddressFamily family)
        {
            Socket socket;
            if (!sockets.TryGetValue(family, out socket))
            {
                socket = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
                // Bound to any local address on a system-chosen port; only IPv4 sockets get
                // broadcast enabled.
                socket.Bind(new IPEndPoint(family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
                if (family == AddressFamily.InterNetwork)
                    socket.EnableBroadcast = true;
                sockets[family] = socket;
            }
            return socket;
        }

        private static int Compare(byte[] a, byte[] b)
        {
            // Expects arrays of equal length, which Targets ensures by rejecting mixed families.
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            }
            return 0;
        }

        /// <summary>Adds one to the address; false when it wraps around.</summary>
        private static bool Increment(byte[] address)
        {
            for (int i = address.Length - 1; i >= 0; i--)
            {
                if (++address[i] != 0)
                    return true;
            }
            return false;
        }
        #endregion
    }
}
