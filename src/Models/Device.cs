namespace Jalrovik.CSharp.Common.Models
{
    /// <summary>
    /// A device found by the discovery.
    /// </summary>
    public class Device
    {
        public Device(string model, string ip, string hostname)
        {
            Model = model ?? string.Empty;
            IP = ip;
            Hostname = hostname ?? string.Empty;
        }

        public string Model { get; private set; }

        /// <summary>The address the device answered from.</summary>
        public string IP { get; private set; }

        public string Hostname { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Model, IP);
        }
    }
}
