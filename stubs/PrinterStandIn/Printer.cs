// Stand-in for a Jalrovik network printer (a device is not rebuilt): answers the HTTP requests of the
// Wi-Fi Setup Tool's DeviceController and DeviceWifiSettingsService, from the users and networks of a data file.
// Form fields in, a status code and plain text out; every request but the login needs a token from the login.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    public class Printer
    {
        private class User
        {
            public string Password;
            public bool Admin;
        }

        private class Network
        {
            public string SSID, BSSID, Security, Encryption, Key;
        }

        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly List<Network> networks = new List<Network>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private bool wifiOn;

        public Printer(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] f = line.Split('|');
                if (f[0] == "user" && f.Length == 4)
                    users[f[1]] = new User { Password = f[2], Admin = f[3] == "admin" };
                else if (f[0] == "network" && f.Length == 6)
                    networks.Add(new Network { SSID = f[1], BSSID = f[2], Security = f[3], Encryption = f[4], Key = f[5] });
            }
        }

        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.txt");
            Printer printer = new Printer(data);
            printer.Start(80, IPAddress.Loopback, IPAddress.IPv6Loopback);
            Console.WriteLine("Printer stand-in on port 80 of 127.0.0.1 and ::1; Enter stops it.");
            Console.ReadLine();
            printer.Stop();
        }

        public void Start(int port, params IPAddress[] addresses)
        {
            foreach (IPAddress address in addresses)
            {
                TcpListener listener = new TcpListener(address, port);
                listener.Start();
                listeners.Add(listener);
                new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            foreach (TcpListener listener in listeners)
                listener.Stop();
        }

        // One request a connection: the request line, the headers, a form body of Content-Length bytes.
        private void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string[] requestLine = ReadLine(stream).Split(' ');
                    int length = 0;
                    for (string header = ReadLine(stream); header.Length > 0; header = ReadLine(stream))
                    {
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(header.Substring(15).Trim());
                    }
                    byte[] content = new byte[length];
                    for (int read = 0; read < length;)
                        read += Math.Max(1, stream.Read(content, read, length - read));

                    string path = requestLine.Length > 1 ? requestLine[1].Trim('/') : string.Empty;
                    NameValueCollection form = ParseForm(Encoding.UTF8.GetString(content));
                    Console.WriteLine("{0} {1} {2}", client.Client.RemoteEndPoint, requestLine[0], path);

                    string body = string.Empty;
                    int status;
                    lock (this)
                        status = Answer(path, form, ref body);

                    byte[] data = Encoding.UTF8.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes(string.Format(
                        "HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                        status, status == 200 ? "OK" : "Refused", data.Length));
                    stream.Write(head, 0, head.Length);
                    stream.Write(data, 0, data.Length);
                }
            }
        }

        // Not System.Web's HttpUtility: under Mono it puts its own configuration in place of the process's App.config.
        private static NameValueCollection ParseForm(string body)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                form[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            return form;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        private int Answer(string path, NameValueCollection form, ref string body)
        {
            if (path == "login")
            {
                User user;
                if (!users.TryGetValue(form["user"] ?? string.Empty, out user) || user.Password != form["password"])
                    return 401;
                if (!user.Admin)
                    return 403;
                body = Guid.NewGuid().ToString("N");
                tokens.Add(body);
                return 200;
            }

            if (!tokens.Contains(form["token"] ?? string.Empty))
                return 401;

            switch (path)
            {
                case "logout":
                    tokens.Remove(form["token"]);
                    return 200;
                case "wifi/on":
                    wifiOn = true;
                    return 200;
                case "wifi/networks":
                    if (wifiOn)
                        body = string.Join("\n", networks.Select(n => string.Join("\t", n.SSID, n.BSSID, n.Security, n.Encryption)));
                    return 200;
                case "wifi/connect":
                    Network network = networks.FirstOrDefault(n => n.SSID == form["ssid"]);
                    if (!wifiOn || network == null || network.Security != form["security"])
                        return 409;
                    string key = network.Security.EndsWith("PSK") ? form["psk"] : network.Encryption == "Dot11WEP" ? form["wepkey"] : string.Empty;
                    return key == network.Key ? 200 : 409;
                default:
                    return 404;
            }
        }
    }
}
