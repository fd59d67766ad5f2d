/*
 * Formats an Enterprise Library log entry as one CSV line of ten fields: timestamp, message,
 * severity, priority, machine, app domain, process id, process name, Win32 thread id and managed
 * thread name.
 */
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using System.Collections.Specialized;

namespace ServerLogic.Utility
{
    [ConfigurationElementType(typeof(CustomFormatterData))]
    public class CsvLoggerFormatter : LogFormatter
    {
        private NameValueCollection Attributes;

        /// <summary>
        /// Enterprise Library builds a custom formatter through this constructor, passing the
        /// attributes from its configuration.
        /// </summary>
        public CsvLoggerFormatter(NameValueCollection attributes)
        {
            Attributes = attributes;
        }

        public override string Format(LogEntry log)
        {
            StringBuilder sb = new StringBuilder();
            // Millisecond timestamp with a dash between date and time.
            sb.Append(log.TimeStamp.ToString("yyyy-MM-dd-HH:mm:ss.fff"));
            sb.Append(",");
            // Only the message is cleaned: commas become semicolons and line breaks spaces, so the
            // column count stays fixed; other fields are written as they are.
            sb.Append((log.Message ?? string.Empty).Replace(",", ";").Replace("\r", " ").Replace("\n", " "));
            sb.Append(",");
            sb.Append(log.Severity.ToString());
            sb.Append(",");
            sb.Append(log.Priority);
            sb.Append(",");
            sb.Append(log.MachineName);
            sb.Append(",");
            sb.Append(log.AppDomainName);
            sb.Append(",");
            sb.Append(log.ProcessId);
            sb.Append(",");
            sb.Append(log.ProcessName);
            sb.Append(",");
            sb.Append(log.Win32ThreadId);
            sb.Append(",");
            sb.Append(log.ManagedThreadName);

            return sb.ToString();
        }
    }
}
