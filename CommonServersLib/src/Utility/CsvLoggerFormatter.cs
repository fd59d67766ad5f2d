/*
 * Enterprise Library log formatter that writes each LogEntry as one comma-separated line of ten
 * fields: timestamp, message, severity, priority, machine, app domain, process id, process name,
 * Win32 thread id and managed thread name.
 */
namespace CommonServersLib.Utility
{
    using System.Collections.Specialized;
    using System.Text;

    using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

    /// <summary>
    /// The attribute lets the formatter be named in logging configuration as a custom formatter,
    /// whose attributes reach the constructor.
    /// </summary>
    [ConfigurationElementType(typeof(CustomFormatterData))]
    public class CsvLoggerFormatter : LogFormatter
    {
        private NameValueCollection Attributes;
        public CsvLoggerFormatter(NameValueCollection attributes)
        {
            Attributes = attributes;
        }

        public override string Format(LogEntry log)
        {
            var sb = new StringBuilder();
            // Date and time are joined by a hyphen and carry milliseconds.
            sb.Append(log.TimeStamp.ToString("yyyy-MM-dd-HH:mm:ss.fff"));
            sb.Append(",");
            // A null message becomes empty. Commas turn into semicolons and line breaks into
            // spaces, so the record stays on one line with a fixed column count.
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
            // No trailing separator or newline is added.
            sb.Append(log.ManagedThreadName);

            return sb.ToString();
        }
    }
}
