using System;
using System.Diagnostics;

namespace Jalrovik.CSharp.Common.Services
{
    /// <summary>
    /// Writes log lines through System.Diagnostics.Trace; App.config names the listener that writes the log file.
    /// </summary>
    public class LoggerService
    {
        private readonly string typeName;

        public LoggerService(Type type)
        {
            typeName = type.Name;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, typeName, message));
        }
    }
}
