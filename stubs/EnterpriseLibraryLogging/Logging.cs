// Stand-in for Microsoft Enterprise Library Logging, which is not served as a package here.
// It holds only the members the project calls: LogEntry, Logger.Write, LogFormatter,
// CustomFormatterData and ConfigurationElementTypeAttribute. Logger.Write formats each entry with
// the formatter named by the appSetting "LoggingFormatter" (a LogFormatter type with a
// NameValueCollection constructor, as Enterprise Library creates custom formatters) and appends it
// to Logs\<category>.log under the application's base directory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>Names the configuration data type of a custom provider.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; private set; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>Configuration data of a custom formatter.</summary>
    public class CustomFormatterData
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    /// <summary>Turns a log entry into the text written by the listener.</summary>
    public abstract class LogFormatter
    {
        public abstract string Format(LogEntry log);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>One log record; process, machine and thread details are filled in when created.</summary>
    public class LogEntry
    {
        public LogEntry()
        {
            Categories = new List<string>();
            Priority = -1;
            Severity = TraceEventType.Information;
            Title = "";
            Message = "";
            TimeStamp = DateTime.UtcNow;
            MachineName = Environment.MachineName;
            AppDomainName = AppDomain.CurrentDomain.FriendlyName;
            Process process = Process.GetCurrentProcess();
            ProcessId = process.Id.ToString();
            ProcessName = process.ProcessName;
            Win32ThreadId = Thread.CurrentThread.ManagedThreadId.ToString();
            ManagedThreadName = Thread.CurrentThread.Name;
        }

        public ICollection<string> Categories { get; set; }
        public int EventId { get; set; }
        public int Priority { get; set; }
        public TraceEventType Severity { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
        public string MachineName { get; set; }
        public string AppDomainName { get; set; }
        public string ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string Win32ThreadId { get; set; }
        public string ManagedThreadName { get; set; }
    }

    /// <summary>Writes log entries to one file per category.</summary>
    public static class Logger
    {
        private static readonly object s_lock = new object();
        private static LogFormatter s_formatter;

        public static void Write(LogEntry log)
        {
            string text = GetFormatter().Format(log);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            lock (s_lock)
            {
                Directory.CreateDirectory(folder);
                foreach (string category in log.Categories.Count > 0 ? log.Categories : new List<string> { "General" })
                {
                    File.AppendAllText(Path.Combine(folder, category + ".log"), text + Environment.NewLine);
                }
            }
        }

        private static LogFormatter GetFormatter()
        {
            if (s_formatter == null)
            {
                string typeName = ConfigurationManager.AppSettings["LoggingFormatter"];
                Type type = typeName == null ? null : Type.GetType(typeName, true);
                s_formatter = type == null
                    ? new PlainFormatter()
                    : (LogFormatter)Activator.CreateInstance(type, new NameValueCollection());
            }
            return s_formatter;
        }

        private class PlainFormatter : LogFormatter
        {
            public override string Format(LogEntry log)
            {
                return log.TimeStamp.ToString("o") + " " + log.Severity + " " + log.Title + " " + log.Message;
            }
        }
    }
}
