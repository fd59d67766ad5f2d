using System;
using System.IO;

namespace CommonServersLib
{
    /// <summary>
    /// Writes the program's debug log, Logs\Debug.log under the application's base directory. Each
    /// call is given the DebugLog setting of Configuration.xml and writes nothing while it is off.
    /// </summary>
    public static class LogDebug
    {
        private static readonly object s_lock = new object();

        public static void Write(bool isEnabled, Exception ex)
        {
            if (ex != null)
                Append(isEnabled, "ERROR", ex.ToString());
        }

        public static void WriteDebug(bool isEnabled, string message, Exception ex = null)
        {
            Append(isEnabled, "DEBUG", ex == null ? message : message + Environment.NewLine + ex);
        }

        public static void WriteInfo(bool isEnabled, string message)
        {
            Append(isEnabled, "INFO", message);
        }

        private static void Append(bool isEnabled, string level, string text)
        {
            if (!isEnabled)
                return;
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            lock (s_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "Debug.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + text + Environment.NewLine);
            }
        }
    }
}
