// Stand-in for the SNMP proxy client library (SnmpProxyAPI) of the original installation. The
// original handed each request to the local SNMP proxy service (localhost:2243), which probed the
// subnets and switches and called the listener back. This stand-in sends nothing on the network:
// it answers every request from the network description file (Network.cs; SnmpNetwork.xml in the
// application's base directory, or the file the appSetting SnmpNetworkFile names) and calls the
// same SnmpApiListener callbacks on a worker thread. Addresses that would not answer are reported
// after the request's timeout has run out on every retry, as a real sweep waits for them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SnmpProxyAPI
{
    /// <summary>
    /// Sends SNMP gets, sets, table walks, ICMP sweeps and switch discoveries; every answer comes
    /// back through the listener given to the constructor.
    /// </summary>
    public class SnmpApi
    {
        private const int ERROR_NONE = 0;
        private const int ERROR_NO_SUCH_NAME = 2;
        private const int ERROR_NOT_WRITABLE = 17;
        private const int ERROR_TIMEOUT = -1;
        private const string OID_SYSTEM = "1.3.6.1.2.1.1.";

        private readonly SnmpApiListener m_listener;
        private readonly object m_deliveryLock = new object();
        private volatile bool m_isOpen;

        public SnmpApi(SnmpApiListener listener)
        {
            m_listener = listener;
        }

        /// <summary>
        /// Returns 0 when connected. Only a loopback host is accepted (the proxy service ran on this
        /// machine), and the connection fails while the description file is missing.
        /// </summary>
        public int Open(string host, int port)
        {
            m_isOpen = IsLoopback(host) && File.Exists(Network.FilePath);
            return m_isOpen ? 0 : -1;
        }

        /// <summary>Answers still pending after Close are dropped.</summary>
        public void Close()
        {
            m_isOpen = false;
        }

        /// <summary>
        /// SNMP set of the given varbinds; only sysContact, sysName and sysLocation are writable, and
        /// a set is applied whole or not at all. The new values are written to the description file.
        /// Answered with OnSnmpCommand.
        /// </summary>
        public int SendSnmpCommand(string ip, string community, int timeout, int retries, SnmpVarBind[] varbinds, int requestId)
        {
            if (!m_isOpen)
            {
                return -1;
            }
            Run(async () =>
            {
                Network network = Network.Load();
                NetworkNode node = network.Find(ip);
                if (node == null || !node.HasAgent || node.WriteCommunity != CommunityName(community))
                {
                    await Task.Delay(WaitTime(timeout, retries));
                    Deliver(() => m_listener.OnSnmpCommand(ip, ERROR_TIMEOUT, requestId));
                    return;
                }

                int errorCode = ERROR_NONE;
                List<SnmpVarBind> mib = node.GetMib(null);
                foreach (SnmpVarBind varbind in varbinds)
                {
                    string oid = Network.TrimOid(varbind.Oid);
                    if (!mib.Any(v => v.Oid == oid))
                    {
                        errorCode = ERROR_NO_SUCH_NAME;
                        break;
                    }
                    if (!Network.WritableOids.Contains(oid))
                    {
                        errorCode = ERROR_NOT_WRITABLE;
                        break;
                    }
                }
                if (errorCode == ERROR_NONE && varbinds.Length > 0)
                {
                    foreach (SnmpVarBind varbind in varbinds)
                    {
                        node.Element.SetAttributeValue(Network.SystemScalars[Network.TrimOid(varbind.Oid)], Convert.ToString(varbind.Value, CultureInfo.InvariantCulture));
                    }
                    network.Save();
                }
                Deliver(() => m_listener.OnSnmpCommand(ip, errorCode, requestId));
            });
            return 0;
        }

        /// <summary>
        /// SNMP get of the given OIDs (answered with OnSnmpGet; OIDs the agent lacks are left out),
        /// or with isTable a walk of the given table columns (answered with OnSnmpTableGet, one row
        /// per index of the first column; maxRows 0 means all). A community written "name@vlan"
        /// restricts the forwarding table to that VLAN.
        /// </summary>
        public int SendSnmpQuery(string ip, int timeout, int retries, string community, string[] oids, bool isTable, int maxRows, int requestId)
        {
            if (!m_isOpen)
            {
                return -1;
            }
            Run(async () =>
            {
                NetworkNode node = Network.Load().Find(ip);
                if (node == null || !node.HasAgent || node.Community != CommunityName(community))
                {
                    await Task.Delay(WaitTime(timeout, retries));
                    if (isTable)
                    {
                        Deliver(() => m_listener.OnSnmpTableGet(ip, new SnmpVarBind[0][], ERROR_TIMEOUT, requestId));
                    }
                    else
                    {
                        Deliver(() => m_listener.OnSnmpGet(ip, new SnmpVarBind[0], ERROR_TIMEOUT, requestId));
                    }
                    return;
                }

                List<SnmpVarBind> mib = node.GetMib(Vlan(community));
                if (isTable)
                {
                    SnmpVarBind[][] rows = WalkTable(mib, oids, maxRows);
                    Deliver(() => m_listener.OnSnmpTableGet(ip, rows, ERROR_NONE, requestId));
                }
                else
                {
                    SnmpVarBind[] values = oids.Select(o => mib.FirstOrDefault(v => v.Oid == Network.TrimOid(o))).Where(v => v != null).ToArray();
                    Deliver(() => m_listener.OnSnmpGet(ip, values, ERROR_NONE, requestId));
                }
            });
            return 0;
        }

        /// <summary>
        /// Pings every address from startIp to endIp; the addresses that answer and their MACs come
        /// back with OnIcmpDiscovery.
        /// </summary>
        public int StartIcmpDiscovery(string startIp, string endIp, int timeout, int retries, int requestId)
        {
            uint start, end;
            if (!m_isOpen || !TryParseRange(startIp, endIp, out start, out end))
            {
                return -1;
            }
            Run(async () =>
            {
                List<NetworkNode> answered = Network.Load().InRange(start, end).Where(n => n.AnswersIcmp).ToList();
                await Task.Delay(WaitTime(timeout, retries));
                Deliver(() => m_listener.OnIcmpDiscovery(Ips(answered), Macs(answered), requestId));
            });
            return 0;
        }

        /// <summary>
        /// Discovery of the named switches in one address range, answered with three callbacks in
        /// this order: OnIcmpDiscovery (addresses that answer ping), OnSnmpDiscovery (addresses whose
        /// agent answers the community, with their system group) and OnSpecificPbDiscovery (the
        /// forwarding tables of the agents that are switches with one of the names; an entry's IP is
        /// filled when an address of this range answered ping with that MAC). A community written
        /// "name@vlan" restricts the forwarding tables to that VLAN.
        /// </summary>
        public int StartSpecificPbDiscovery(string startIp, string endIp, int timeout, int retries, string community, string[] switchNames, int requestId)
        {
            uint start, end;
            if (!m_isOpen || !TryParseRange(startIp, endIp, out start, out end))
            {
                return -1;
            }
            string[] names = switchNames ?? new string[0];
            Run(async () =>
            {
                List<NetworkNode> range = Network.Load().InRange(start, end);
                List<NetworkNode> answered = range.Where(n => n.AnswersIcmp).ToList();
                List<NetworkNode> agents = range.Where(n => n.HasAgent && n.Community == CommunityName(community)).ToList();
                List<NetworkNode> switches = agents.Where(n => n.IsSwitch && names.Contains(n.SysName)).ToList();
                int? vlan = Vlan(community);

                SnmpVarBind[][] systemGroups = agents.Select(n => n.GetMib(null).Where(v => v.Oid.StartsWith(OID_SYSTEM)).ToArray()).ToArray();
                SwitchPortData[][] tables = switches.Select(s => s.Fdb.Where(e => vlan == null || e.Vlan == vlan.Value)
                                                                      .Select(e => new SwitchPortData(e.Mac, IpOf(e.Mac, answered), e.Port))
                                                                      .ToArray()).ToArray();

                await Task.Delay(WaitTime(timeout, retries));
                Deliver(() => m_listener.OnIcmpDiscovery(Ips(answered), Macs(answered), requestId),
                        () => m_listener.OnSnmpDiscovery(Ips(agents), Macs(agents), systemGroups, requestId),
                        () => m_listener.OnSpecificPbDiscovery(Ips(switches), tables, requestId));
            });
            return 0;
        }

        /// <summary>
        /// One row per index of the first column, holding each column's varbind at that index (a
        /// column without one is left out of the row).
        /// </summary>
        private static SnmpVarBind[][] WalkTable(List<SnmpVarBind> mib, string[] columns, int maxRows)
        {
            List<SnmpVarBind[]> rows = new List<SnmpVarBind[]>();
            if (columns == null || columns.Length == 0)
            {
                return rows.ToArray();
            }
            string[] prefixes = columns.Select(c => Network.TrimOid(c) + ".").ToArray();
            foreach (SnmpVarBind first in mib.Where(v => v.Oid.StartsWith(prefixes[0])))
            {
                string index = first.Oid.Substring(prefixes[0].Length);
                rows.Add(prefixes.Select(p => mib.FirstOrDefault(v => v.Oid == p + index)).Where(v => v != null).ToArray());
                if (maxRows > 0 && rows.Count == maxRows)
                {
                    break;
                }
            }
            return rows.ToArray();
        }

        /// <summary>Runs a request on a worker thread; its errors are traced, never thrown.</summary>
        private static void Run(Func<Task> request)
        {
            Task.Run(async () =>
            {
                try
                {
                    await request();
                }
                catch (Exception e)
                {
                    Trace.TraceError("SnmpProxyAPI: " + e);
                }
            });
        }

        /// <summary>
        /// Calls the listener one answer at a time, as answers arrived over the one connection to
        /// the service; the callbacks of one request come together, in the order given.
        /// </summary>
        private void Deliver(params Action[] callbacks)
        {
            lock (m_deliveryLock)
            {
                foreach (Action callback in callbacks)
                {
                    if (m_isOpen)
                    {
                        callback();
                    }
                }
            }
        }

        /// <summary>How long a request to a silent address waits: the timeout, once per try. A sweep
        /// takes this time too, whether or not every address answered.</summary>
        private static int WaitTime(int timeout, int retries)
        {
            return Math.Max(0, timeout) * (Math.Max(0, retries) + 1);
        }

        /// <summary>The address that answered ping with this MAC, as the sweep learnt it; "" if none.</summary>
        private static string IpOf(string mac, List<NetworkNode> answered)
        {
            NetworkNode node = answered.FirstOrDefault(n => n.Mac == mac);
            return node == null ? "" : node.Ip;
        }

        private static string[] Ips(List<NetworkNode> nodes)
        {
            return nodes.Select(n => n.Ip).ToArray();
        }

        private static string[] Macs(List<NetworkNode> nodes)
        {
            return nodes.Select(n => n.Mac).ToArray();
        }

        /// <summary>"public@10" gives "public".</summary>
        private static string CommunityName(string community)
        {
            int delimiter = (community ?? "").IndexOf('@');
            return delimiter > 0 ? community.Substring(0, delimiter) : community;
        }

        /// <summary>"public@10" gives 10; no VLAN gives null.</summary>
        private static int? Vlan(string community)
        {
            int delimiter = (community ?? "").IndexOf('@');
            int vlan;
            if (delimiter > 0 && Int32.TryParse(community.Substring(delimiter + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out vlan))
            {
                return vlan;
            }
            return null;
        }

        private static bool TryParseRange(string startIp, string endIp, out uint start, out uint end)
        {
            IPAddress startAddress, endAddress;
            start = end = 0;
            if (!IPAddress.TryParse(startIp ?? "", out startAddress) || !IPAddress.TryParse(endIp ?? "", out endAddress))
            {
                return false;
            }
            start = Network.ToUInt(startAddress);
            end = Network.ToUInt(endAddress);
            return start <= end;
        }

        internal static bool IsLoopback(string host)
        {
            IPAddress address;
            return String.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(host ?? "", out address) && IPAddress.IsLoopback(address));
        }
    }
}
