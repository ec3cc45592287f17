/*
 * Sets up a device's Wi-Fi through HTTP form posts. The login returns a token, and the other calls
 * take that token, which Send adds as a form field. Every public method goes through Send, which
 * builds a URL-encoded form, posts it to port 80 and turns both normal and error replies into a
 * status code plus body text. A device that does not answer gives status 0 rather than an
 * exception, so callers work from status codes alone.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Fenvevo.Device.Applications.AddDeviceWizard;
using Jalrovik.CSharp.Common.Models;

namespace Jalrovik.CSharp.Common.Services
{
    /// <summary>
    /// Talks to a device over HTTP at its address, port 80: form fields in, a status code and plain text out.
    /// Each call after the login sends the token.
    /// </summary>
    public class DeviceController
    {
        public enum AuthMode { LOCAL, REMOTE }

        public enum LoginResult { SUCCESSFUL, FAILED, UNSUCCESSFUL_USER_NOT_ADMIN }

        /// <summary>
        /// In milliseconds, as HttpWebRequest.Timeout expects: 10 seconds.
        /// </summary>
        private const int RequestTimeout = 10000;
        private LoggerService Log = new LoggerService(typeof(DeviceController));

        #region Public methods
        /// <summary>
        /// Maps the reply. A 200 with a non-empty body is success, and the trimmed body becomes the
        /// token: a body of "abc\n" gives the token "abc". A 403 means the account is not an
        /// administrator. Anything else, such as 401, 0 for no answer, or a 200 with an empty body,
        /// is FAILED and returns null.
        /// </summary>
        public USERTOKEN_ENTRY LoginViaUserInput(string ip, string user, string password, AuthMode mode, out LoginResult result)
        {
            Log.Info(">>>>> LoginViaUserInput()");
            string body;
            // The mode goes as its enum name, "LOCAL" or "REMOTE".
            HttpStatusCode status = Send(ip, "login", null, new NameValueCollection
            {
                { "user", user },
                { "password", password },
                { "mode", mode.ToString() }
            }, out body);

            USERTOKEN_ENTRY token = null;
            if (status == HttpStatusCode.OK && body.Length > 0)
            {
                result = LoginResult.SUCCESSFUL;
                token = new USERTOKEN_ENTRY(body.Trim());
            }
            else if (status == HttpStatusCode.Forbidden)
            {
                result = LoginResult.UNSUCCESSFUL_USER_NOT_ADMIN;
            }
            else
            {
                result = LoginResult.FAILED;
            }

            Log.Info("<<<<< LoginViaUserInput() - " + result);
            return token;
        }

        /// <summary>
        /// True only on 200. A refusal and no answer both give false, so the caller cannot tell
        /// them apart.
        /// </summary>
        public bool TurnOnWiFi(USERTOKEN_ENTRY token, string ip, DiscoveryParameters parameters)
        {
            Log.Info(">>>>> TurnOnWiFi()");
            string body;
            return Send(ip, "wifi/on", token, new NameValueCollection(), out body) == HttpStatusCode.OK;
        }

        public bool ConnectWiFiAccessPoint(string ip, USERTOKEN_ENTRY token, AccessPoint ap)
        {
            Log.Info(">>>>> ConnectWiFiAccessPoint()");
            string body;
            // Security and Encryption go as enum names such as WPAPSK or Dot11CCMP, not as their
            // numbers. Null keys go as empty values (see Send).
            return Send(ip, "wifi/connect", token, new NameValueCollection
            {
                { "ssid", ap.SSID },
                { "security", ap.Security.ToString() },
                { "encryption", ap.Encryption.ToString() },
                { "wepindex", ap.WepEncryptionIndex.ToString() },
                { "wepkey", ap.WEPKey },
                { "psk", ap.PreSharedKey }
            }, out body) == HttpStatusCode.OK;
        }

        /// <summary>
        /// The reply is discarded, so a failed logout is not reported.
        /// </summary>
        public void Logout(USERTOKEN_ENTRY token, string ip)
        {
            Log.Info(">>>>> Logout()");
            string body;
            Send(ip, "logout", token, new NameValueCollection(), out body);
        }
        #endregion

        #region Request
        /// <summary>
        /// Posts the form to http://ip:80/path and returns the status code; 0 when the device does not answer.
        /// </summary>
        internal static HttpStatusCode Send(string ip, string path, USERTOKEN_ENTRY token, NameValueCollection fields, out string body)
        {
            body = string.Empty;
            // The token travels in the form body, not in a header. It is added to the caller's
            // collection itself.
            if (token != null)
                fields.Add("token", token.Token);

            StringBuilder form = new StringBuilder();
            foreach (string key in fields.AllKeys)
            {
                if (form.Length > 0)
                    form.Append('&');
                // Keys are appended unescaped and values are percent-encoded; a null value becomes
                // an empty one. For user "a b", password "x&y" and LOCAL mode the form is
                // user=a%20b&password=x%26y&mode=LOCAL.
                form.Append(key).Append('=').Append(Uri.EscapeDataString(fields[key] ?? string.Empty));
            }

            IPAddress address;
            string host = IPAddress.TryParse(ip, out address) && address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + ip + "]" : ip;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + host + ":80/" + path);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = RequestTimeout;
                // With no proxy, the request goes straight to the device.
                request.Proxy = null;
                // Sends the body with the headers, without waiting for a 100-Continue reply first.
                request.ServicePoint.Expect100Continue = false;
                byte[] data = Encoding.UTF8.GetBytes(form.ToString());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response, out body);
                }
            }
            catch (WebException e)
            {
                // HttpWebRequest throws on 4xx and 5xx replies. Those carry a response, which is
                // read like a success, so callers still see codes such as 403. Timeouts and
                // refused connections carry no response and give 0, which matches no named
                // HttpStatusCode member.
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response == null)
                    return 0;
                using (response)
                {
                    return Read(response, out body);
                }
            }
        }

        private static HttpStatusCode Read(HttpWebResponse response, out string body)
        {
            // The body is decoded as UTF-8 whatever charset the reply declares.
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            return response.StatusCode;
        }
        #endregion
    }
}
