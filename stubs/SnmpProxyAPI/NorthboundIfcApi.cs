// Stand-in for the northbound interface client of the original installation, which handed SNMP
// traps to the local trap service (localhost:2244) for sending to the trap recipients. This
// stand-in sends nothing: every trap it is asked to send is appended, with its recipients, trap OID
// and varbinds, to Logs/traps.log under the application's base directory.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SnmpProxyAPI.MessageConstants;

namespace SnmpProxyAPI
{
    /// <summary>Sends SNMP traps to managers (here: records them in Logs/traps.log).</summary>
    public class NorthboundIfcApi
    {
        private const int TRAP_PORT = 162;
        private static readonly object s_lock = new object();
        private bool m_isOpen;

        /// <summary>Returns 0 when connected; only a loopback host is accepted.</summary>
        public int Open(string host, int port)
        {
            m_isOpen = SnmpApi.IsLoopback(host);
            return m_isOpen ? 0 : -1;
        }

        /// <summary>
        /// Sends one trap with the given OID and varbinds to every address in ips. Returns 0 when it
        /// was recorded, -1 when the API is not open.
        /// </summary>
        public int SendSnmpTrap(string[] ips, string trapOid, SnmpVarBind[] varbinds)
        {
            if (!m_isOpen)
            {
                return -1;
            }

            StringBuilder text = new StringBuilder();
            text.AppendFormat(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}\ttrap {1} to {2}", DateTime.Now, trapOid ?? "(none)",
                              String.Join(", ", (ips ?? new string[0]).Select(ip => ip + ":" + TRAP_PORT)));
            text.AppendLine();
            foreach (SnmpVarBind varbind in varbinds ?? new SnmpVarBind[0])
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "\t{0} {1} = {2}", varbind.Oid, TypeName(varbind.Type), ValueText(varbind.Value));
                text.AppendLine();
            }

            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            lock (s_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "traps.log"), text.ToString());
            }
            return 0;
        }

        private static string TypeName(SnmpType type)
        {
            switch (type)
            {
                case SnmpType.Integer:
                    return "INTEGER";
                case SnmpType.OctetString:
                    return "STRING";
                case SnmpType.ASN_TIMETICKS:
                    return "TIMETICKS";
                default:
                    return ((int)type).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Dates as yyyy-MM-dd HH:mm:ss, numbers in invariant culture; line breaks kept on one line.</summary>
        private static string ValueText(object value)
        {
            string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                                             : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return text.Replace("\r", "").Replace("\n", " ");
        }
    }
}
