/*
 * Starts snmpd as a foreground child process that reads only the configuration from stubs/. Its
 * log, pid file and persistent state all go into a fresh temporary directory. It then polls the
 * kernel's UDP tables until the agent is bound on both loopback addresses. Dispose kills the
 * process if it is still running and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WifiSetupTool.Tests
{
    /// <summary>
    /// Debian's snmpd on stubs/snmpd.conf, the printer's SNMP agent on 127.0.0.1 and ::1, port 161, for the tests of one class.
    /// </summary>
    public sealed class SnmpAgent : IDisposable
    {
        private readonly Process snmpd;
        private readonly string directory;

        public SnmpAgent()
        {
            // A new GUID per fixture keeps concurrent runs from sharing a directory.
            directory = Path.Combine(Path.GetTempPath(), "wifisetup-snmpd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);

            ProcessStartInfo start = new ProcessStartInfo("snmpd",
                "-f -C -c \"" + StubFile("snmpd.conf") + "\" -Lf \"" + Path.Combine(directory, "snmpd.log") + "\" -p \"" + Path.Combine(directory, "snmpd.pid") + "\"")
            {
                UseShellExecute = false
            };
            // Points the agent's persistent state into the temporary directory so it is removed
            // with it.
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = directory;
            snmpd = Process.Start(start);

            // Ready once it listens on UDP port 161 (0x00A1) of 127.0.0.1 and of ::1.
            for (int i = 0; i < 100 && !(File.ReadAllText("/proc/net/udp").Contains("0100007F:00A1") &&
                File.ReadAllText("/proc/net/udp6").Contains("00000000000000000000000001000000:00A1")); i++)
            {
                // An exited process ends the wait at once; otherwise the loop gives up after 100
                // polls of 100 ms, about 10 seconds, without throwing.
                if (snmpd.HasExited)
                    break;
                Thread.Sleep(100);
            }
            // Only an exited process throws, so an agent still running but not yet bound lets the
            // tests go ahead.
            if (snmpd.HasExited)
                throw new InvalidOperationException("snmpd did not start (is another agent on port 161?)");
        }

        public static string StubFile(string name)
        {
            // Walks up from the output folder through each parent, so stubs/ is found at whatever
            // depth the build places the tests.
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "stubs", name);
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException("stubs/" + name);
        }

        public void Dispose()
        {
            if (!snmpd.HasExited)
            {
                snmpd.Kill();
                snmpd.WaitForExit();
            }
            // The recursive delete also removes the log and pid files the agent wrote there.
            Directory.Delete(directory, true);
        }
    }
}
