/*
 * Turns discovery callbacks from the SNMP proxy into database changes for switches, switch ports,
 * MAC/IP records and terminal equipment, and raises alarms when these change. A global or
 * single-switch request is looked up in DiscoveryManager by request id. OnSnmpDiscovery stores
 * switch IPs and MACs on the request and caches each device's SNMP varbinds. OnSpecificPbDiscovery
 * adds per-port data and calls FinishRequest once the request reports finished. FinishRequest can
 * first send extra SNMP table gets for switches that have no port data, and OnSnmpTableGet calls
 * it again when the last of those answers arrives. The final pass then updates each switch and
 * hands its port data to OnSwitchInClusterDiscovery, which adds and removes MAC/IP records per
 * port. Nearly every callback catches its own exceptions and logs them, so a failure ends only
 * that callback.
 */
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.Utility;
using SnmpProxyAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Xml.Linq;
using System.Data.Objects;
using ServerLogic.Discovery;

namespace ServerLogic
{
    public class DiscoveryListener : SnmpApiListener
    {
        #region snmp headers
        /// <summary>
        /// MIB-II system group scalars. Comparisons elsewhere use EndsWith (or Contains), so an OID
        /// reported with or without a leading dot still matches.
        /// </summary>
        public const string OID_SYSTEM_DESC       = "1.3.6.1.2.1.1.1.0";
        public const string OID_SYSTEM_OBJECTID   = "1.3.6.1.2.1.1.2.0";
        public const string OID_SYSTEM_UPTIME     = "1.3.6.1.2.1.1.3.0";
        public const string OID_SYSTEM_CONTACT    = "1.3.6.1.2.1.1.4.0";
        public const string OID_SYSTEM_NAME       = "1.3.6.1.2.1.1.5.0";
        public const string OID_SYSTEM_LOCATION   = "1.3.6.1.2.1.1.6.0";
        public const string OID_SYSTEM_SERVICES   = "1.3.6.1.2.1.1.7.0";
        #endregion

        #region switch starting port numbers
        /// <summary>
        /// Default first discovery-port number for each cluster member, indexed by the member's
        /// position after ordering by MemberNum. It is used only when that member has no SnmpNum.
        /// Consecutive members are 52 apart, so the member at position 1 numbers its ports from 55
        /// upward. The array covers positions 0 to 5.
        /// </summary>
        private int[] m_switchPorts = new int[] { SWITCH1_FIRST_PORT, SWITCH2_FIRST_PORT, SWITCH3_FIRST_PORT, SWITCH4_FIRST_PORT, SWITCH5_FIRST_PORT, SWITCH6_FIRST_PORT };
        private const int SWITCH1_FIRST_PORT = 3;
        private const int SWITCH2_FIRST_PORT = 55;
        private const int SWITCH3_FIRST_PORT = 107;
        private const int SWITCH4_FIRST_PORT = 159;
        private const int SWITCH5_FIRST_PORT = 211;
        private const int SWITCH6_FIRST_PORT = 263;
        #endregion

        /// <summary>
        /// SNMP varbinds of responding devices, keyed by IP. Only the first set seen for an IP is
        /// kept. OnSwitchInClusterDiscovery removes an entry once it has copied the values to the
        /// terminal equipment with that IP.
        /// </summary>
        private Dictionary<string, SnmpVarBind[]> m_snmpDeviceIps = new Dictionary<string, SnmpVarBind[]>();

        #region SNMP

        /// <summary>
        /// Full SNMP discovery results get exactly the same handling as plain SNMP discovery
        /// results.
        /// </summary>
        public void OnFullSnmpDiscovery(string[] ips, string[] macs, SnmpVarBind[][] varbinds, int requestId)
        {
            OnSnmpDiscovery(ips, macs, varbinds, requestId);
        }

        /// <summary>
        /// Handles the answers to the table gets sent by FinishRequest. Each row gives a MAC and
        /// port for the switch with this IP, which is added to that switch's PortsData. Each answer
        /// lowers GetSwitchesCount by one. The answer that brings the count to zero runs
        /// FinishRequest again against freshly read switches. Because the count is no longer -1 at
        /// that point, the table-get phase is not repeated.
        /// </summary>
        public void OnSnmpTableGet(string ip, SnmpVarBind[][] varbinds, int errorCode, int requestId)
        {
            LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, String.Format("OnSnmpTableGet - request " + requestId), null);
            try
            {
                DiscoveryRequest request = DiscoveryManager.Instance.GetRequest(requestId) as DiscoveryRequest;
                Switch sw = null;
                if (request != null)
                {
                    sw = request.Switches.FirstOrDefault(s=> s.IP == ip);
                    // The IP table is read once and reused for every row of this answer.
                    List<IPInfo> ipInfo = IPInfo.GetIPInfo();

                    foreach (SnmpVarBind[] row in varbinds)
                    {
                        // In each row, the first varbind's value is the port number, and the last
                        // six components of its OID are the MAC bytes in decimal.
                        int port = int.Parse(row[0].Value.ToString());
                        string mac = row[0].Oid;
                        mac = GetMacString(mac.Split(new char[] { '.' }));
                        // GetMacString gives upper-case, colon-separated hex, so it is turned into
                        // lower-case, dash-separated form before comparing. For example,
                        // 00:1B:21:0A:FF:01 becomes 00-1b-21-0a-ff-01. A MAC that is not in the
                        // table is stored with an empty IP.
                        IPInfo ipi = ipInfo.FirstOrDefault(i => i.MacAddress == mac.Replace(':', '-').ToLower());
                        string theIP = (ipi == null) ? "" : ipi.IPAddress;
                        sw.PortsData.Add(new SwitchPortData(mac, theIP, port));
                    }
                    request.GetSwitchesCount--;
                    if (request.GetSwitchesCount == 0)
                    {
                        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, String.Format("OnSnmpTableGet - finish request " + requestId), null);
                        using (Models.WebEntityWrapper dbHelper = new Models.WebEntityWrapper())
                        {
                            WebEntities context = dbHelper.Context;

                            List<Switch> switches = SwitchManager.GetSwitches(request.IsFinished);
                            FinishRequest(switches, request, context);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }

        /// <summary>
        /// SNMP traps reach this listener but are ignored.
        /// </summary>
        public void OnSnmpTrap(string source, long timeReceived, SnmpVarBind[] parameters)
        {
        }

        /// <summary>
        /// Command acknowledgements are ignored as well.
        /// </summary>
        public void OnSnmpCommand(string ip, int errorCode, int requestId)
        {
        }

        /// <summary>
        /// Copies sysName, sysLocation, sysContact and sysDescr from a GET answer into the terminal
        /// equipment record that has this IP. If no record has the IP, nothing is written. The
        /// error code is not checked, so whatever varbinds arrived are applied.
        /// </summary>
        public void OnSnmpGet(string ip, SnmpVarBind[] varbinds, int errorCode, int requestId)
        {
            try
            {
                using (Models.WebEntityWrapper dbHelper = new Models.WebEntityWrapper())
                {
                    WebEntities context = dbHelper.Context;
                    TerminalEquipmentData termEquip = context.TerminalEquipmentDatas.FirstOrDefault(d=> d.IP == ip);
                    if (termEquip != null)
                    {
                        foreach (SnmpVarBind varbind in varbinds)
                        {
                            if (varbind.Oid.EndsWith(OID_SYSTEM_NAME))
                            {
                                termEquip.SnmpName = varbind.Value.ToString();
                            }
                            else if (varbind.Oid.EndsWith(OID_SYSTEM_LOCATION))
                            {
                                termEquip.SnmpLocation = varbind.Value.ToString();
                            }
                            else if (varbind.Oid.EndsWith(OID_SYSTEM_CONTACT))
                            {
                                termEquip.SnmpContact = varbind.Value.ToString();
                            }
                            else if (varbind.Oid.EndsWith(OID_SYSTEM_DESC))
                            {
                                termEquip.SnmpDesc = varbind.Value.ToString();
                            }
                        }

                        // The change is recorded against the port linked to this terminal
                        // equipment, and then everything is saved in one call.
                        Port port = context.Ports.FirstOrDefault(item => item.TerminalEquipmentData.Id == termEquip.Id);
                        ChangeMonitor.Instance.SetChange(context, port);
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, exc);
            }
        }

        /// <summary>
        /// Handles ICMP reachability answers. For a discovery request, the answering IPs and MACs
        /// are added to the request. For an ICMP request that checks a single switch port's
        /// channel, the connect or disconnect result is applied. The same request id is looked up
        /// twice, once as each type, and the code acts on whichever lookup matches.
        /// </summary>
        public void OnIcmpDiscovery(string[] ips, string[] macs, int requestId)
        {
            try
            {
                // Runs first, so that all later work on this callback thread uses the configured
                // culture.
                ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);

                //avoid situation, when request is still not saved into DiscoveryManager
                DiscoveryRequest dRequest = DiscoveryManager.Instance.GetRequest(requestId) as DiscoveryRequest;
                if (dRequest != null)
                {
                    dRequest.AddIpsMacs(ips, macs);

                    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Get OnIcmpDiscovery request: " + requestId + " response num: " + dRequest.Count, null);
                }

                //avoid situation, when request is still not saved into DiscoveryManager
                IcmpRequest request = DiscoveryManager.Instance.GetRequest(requestId) as IcmpRequest;
                if (request == null)
                {
                    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "OnIcmpDiscovery - no ICMP request exists", null);
                    return;
                }
                WebEntities context;
                using (Models.WebEntityWrapper dbHelper = new Models.WebEntityWrapper())
                {
                    context = dbHelper.Context;
                    // Every port on the channel of the checked switch port. The three selections
                    // below split this list into the switch port itself, the scanned ports, and
                    // the terminal equipment.
                    List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(request.SwPortId, false);
                    var switchPort = channelPorts.OfType<ServerLogic.Models.SwitchPort>().FirstOrDefault(p => p.PortId == request.SwPortId);

                    var channelSmPorts = channelPorts.OfType<ServerLogic.Models.SmartPanelPort>().FirstOrDefault(c => c.PortId > 0);

                    // Scanned ports exclude terminal equipment and the checked switch port, and
                    // keep only ports with a positive id.
                    IEnumerable<IChannelScanned> channelScannedPorts = channelPorts.Where(c => c.PortId > 0 && c is IChannelScanned
                                                                                    && !(c is ITerminalEquip) && c.PortId != request.SwPortId).Select(p => p as IChannelScanned);
                    ITerminalEquip terminalEquip = channelPorts.Where(c => c.PortId > 0 && c is ITerminalEquip
                                                                                    && c.PortId != request.SwPortId).Select(p => p as ITerminalEquip).FirstOrDefault();

                    // Connection requests are removed once handled. Disconnection requests stay
                    // registered, and their ActionTime is moved.
                    if (request.Connection)
                    {
                        // No host answered, so the whole switch is queued for discovery again from
                        // hardware instead of guessing the port state.
                        if (ips.Count() == 0)
                        {
                            DiscoveryManager.Instance.AddSwitchRequest(switchPort.GetSwitch(), RequestType.FromHw);
                        }
                        else
                        {
                            // The device answered. An SNMP GET is sent to it, and the answer
                            // arrives later in OnSnmpGet.
                            DiscoveryManager.Instance.SnmpGet(request.Ip);
                            // The MacIps collections are loaded on first use. Enumerating or
                            // checking them before loading would see only what is already in
                            // memory.
                            if (!switchPort.MacIps.IsLoaded)
                                switchPort.MacIps.Load();

                            foreach (IChannelScanned smartPanPort in channelScannedPorts)
                            {
                                foreach (MacIp switchMacIp in switchPort.MacIps)
                                {
                                    if (!smartPanPort.MacIps.IsLoaded)
                                        smartPanPort.MacIps.Load();

                                    // The Contains check keeps a MAC/IP that is already linked
                                    // from being added to the same scanned port a second time.
                                    if (!smartPanPort.MacIps.Contains(switchMacIp))
                                        smartPanPort.MacIps.Add(switchMacIp);
                                }

                                if (smartPanPort is Port)
                                    ChangeMonitor.Instance.SetChange(context, smartPanPort as Port);
                                context.SaveChanges();
                            }

                            if (terminalEquip != null)
                            {
                                // add terminalEquip's mac and ip
                                if ((terminalEquip.MAC == "" || terminalEquip.MAC == null) && (terminalEquip.IP == "" || terminalEquip.IP == null))
                                {
                                    var inf = switchPort.MacIps.FirstOrDefault();
                                    if (inf != null)
                                    {
                                        terminalEquip.MAC = inf.Mac;
                                        terminalEquip.IP = inf.IP;
                                    }
                                }
                                ChangeMonitor.Instance.SetChange(context, terminalEquip as Port);
                                context.SaveChanges();
                            }

                            // The alarm goes to the last channel port that is neither the switch
                            // port nor the terminal equipment. FindLast gives null when no such
                            // port exists.
                            var endDevicePorts = channelPorts.FindLast(port => (port.PortId != switchPort.PortId) && ((terminalEquip == null) || (port.PortId != (terminalEquip as Port).PortId)));
                            // Only the first record with the request IP is passed on with the
                            // alarm.
                            List<MacIp> macIps = context.MacIps.Where(m => m.IP == request.Ip).ToList();
                            NotifyManager.Instance.RaiseDiscoveryAlarm(endDevicePorts, terminalEquip, macIps.FirstOrDefault(), "Alarm_DiscoveryEndDeviceConnected");
                        }

                        // finished
                        DiscoveryManager.Instance.RemoveRequest(request);
                    }
                    else
                        if (ips.Count() == 0)
                        {
                            // The next action is set to 120 seconds from now. For example, a call
                            // at 10:00:00 gives 10:02:00.
                            request.ActionTime = DateTime.Now;
                            request.ActionTime = request.ActionTime.AddSeconds(120);


                            // Unlike the connected case, this search does not exclude the switch
                            // port, so the switch port itself can become the alarm target.
                            var endDevicePorts = channelPorts.FindLast(port => (terminalEquip == null) || (port.PortId != (terminalEquip as Port).PortId));
                            List<MacIp> macIps = context.MacIps.Where(m => m.IP == request.Ip).ToList();
                            NotifyManager.Instance.RaiseDiscoveryAlarm(endDevicePorts, terminalEquip, macIps.FirstOrDefault(), "Alarm_DiscoveryEndDeviceDisconnected");
                            // Only the checked switch port is passed to DeleteMacIp, so the
                            // records are removed from that port alone.
                            List<Port> ports = new List<Port>() { switchPort };
                            foreach (var macIp in macIps)
                                macIp.DeleteMacIp(ports);
                        
                        }
                    // Saves any changes left from either branch. This includes the
                    // connection-false case with answering hosts, where nothing else runs.
                    context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }

        /// <summary>
        /// The arrays are parallel: ips[i], macs[i] and varbinds[i] describe the same device. Each
        /// device's varbinds are cached for later use, and its sysName is matched against switch
        /// names. When a stored switch has that name, every switch in the request with the same
        /// name gets this IP, and also this MAC when MACs were supplied.
        /// </summary>
        public void OnSnmpDiscovery(string[] ips, string[] macs, SnmpVarBind[][] varbinds, int requestId)
        {
            try
            {
                ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);

                //avoid situation, when request is still not saved into DiscoveryManager
                DiscoveryRequest dRequest = DiscoveryManager.Instance.GetRequest(requestId) as DiscoveryRequest;
                if (dRequest != null)
                {
                    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Get OnSnmpDiscovery request: " + requestId + " response num: " + dRequest.Count, null);
                }

                using (WebEntityWrapper dbHelper = new WebEntityWrapper())
                {
                    // All stored switches are read once and reused for every device in the loop.
                    List<Switch> dbSwitches = dbHelper.Context.RackEquipment.OfType<Switch>().ToList();
                    for (int i = 0; i < ips.Length; i++)
                    {
                        if (!m_snmpDeviceIps.ContainsKey(ips[i]))
                            m_snmpDeviceIps.Add(ips[i], varbinds[i]);

                        // The device's sysName is the key used to match it to a switch.
                        string swName = varbinds[i].FirstOrDefault(e => e.Oid.Contains(OID_SYSTEM_NAME)).Value.ToString();
                        if (dbSwitches.FirstOrDefault(s => s.EquipName == swName) != null)
                        {
                            foreach (Switch sw in dRequest.Switches)
                            {
                                if (sw.EquipName == swName)
                                {
                                    sw.IP = ips[i];
                                    // A null or empty MAC array leaves the MAC already on the
                                    // request switch unchanged.
                                    if (macs != null && macs.Count() > 0)
                                        sw.MAC = macs[i];
                                }
                            }
                        }



                    }
                }
                
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }

        /// <summary>
        /// Handles per-port MAC/IP tables from switches. The id can belong to a global request or a
        /// single-switch request, and each type has its own block. Each block finishes its request
        /// through FinishRequest once IsFinished is true. switchesData[i] holds the port data of
        /// the switch at ips[i].
        /// </summary>
        public void OnSpecificPbDiscovery(string[] ips, SwitchPortData[][] switchesData, int requestId)
        {
            LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Get OnSpecificPbDiscovery requestID " + requestId, null);

            GlobalRequest globalRequest = DiscoveryManager.Instance.GetRequest(requestId) as GlobalRequest;
            // single switch discovery
            SwitchRequest switchRequest = DiscoveryManager.Instance.GetRequest(requestId) as SwitchRequest;

            ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);

            try
            {
                using (Models.WebEntityWrapper dbHelper = new Models.WebEntityWrapper())
                {
                    WebEntities context = dbHelper.Context;

                    if (globalRequest != null)
                    {
                        // This switch list is read before the port data of this answer is added.
                        // It is passed to FinishRequest, which matches its entries by name.
                        List<Switch> switches = SwitchManager.GetSwitches(globalRequest.IsFinished);
                        if (ips.Count() > 0)
                        {
                            for (int i = 0; i < ips.Length; i++)
                            {
                                // Port data is attached only to a request switch whose IP matches.
                                // Data for an unknown IP is dropped.
                                Switch sw = globalRequest.Switches.FirstOrDefault(s => s.IP == ips[i]);
                                if (sw != null)
                                    sw.AddPortData(switchesData[i]);
                            }
                        }
                        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Request " + globalRequest.RequestId + ", result# " + globalRequest.Count + " from " + globalRequest.SubnetsNum, null);

                        if (globalRequest.IsFinished)
                            FinishRequest(switches, globalRequest, context);
                    }

                    if (switchRequest != null)
                    {
                        // The stored switch is read by the request's id. The copy held by the
                        // request is then found by EquipID, and it receives the data only when its
                        // IP equals the reported IP.
                        Switch sw = SwitchManager.GetSwitch(switchRequest.Id, switchRequest.IsFinished);

                        if (ips.Count() > 0)
                        {
                            for (int i = 0; i < ips.Length; i++)
                            {
                                Switch tmpSw = switchRequest.Switches.FirstOrDefault(s => s.EquipID == sw.EquipID);
                                if (tmpSw.IP == ips[i])
                                    tmpSw.AddPortData(switchesData[i]);
                            }
                        }

                        // Only manual switch requests write this progress line.
                        if (switchRequest.Type == RequestType.Manual)
                            LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Request " + switchRequest.RequestId + ", result# " + switchRequest.Count + " from " + switchRequest.SubnetsNum, null);

                        if (switchRequest.IsFinished)
                            FinishRequest(new List<Switch> { sw }, switchRequest, context);

                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }
        #endregion

        /// <summary>
        /// Runs in two phases controlled by GetSwitchesCount. On the first call the count is -1.
        /// The count then becomes 0 and is raised by one for each table get sent, or it is set to 0
        /// when no switch lacks port data. The reconciliation below runs only once the request
        /// reports that the switch gets are finished.
        /// </summary>
        private void FinishRequest(List<Switch> switches, DiscoveryRequest request, WebEntities context)
        {
            try
            {
                // For example, with three switches that have no port data, two of which have
                // matching address data, the count goes -1, then 0, then 2. Two table gets are
                // sent, and each answer in OnSnmpTableGet lowers the count by one.
                if (request.GetSwitchesCount == -1) //first time
                {
                    request.GetSwitchesCount++;
                    var emptySwitches = request.Switches.Where(s => s.PortsData.Count == 0).ToList();
                    var hwSwitches = request.Switches.Where(s => s.IP != "").ToList();
                    if (emptySwitches.Count > 0)
                    {
                        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Request " + request.RequestId + ", empty switches: " + emptySwitches.Count, null);

                        // These two OIDs are requested as one table. OnSnmpTableGet reads a port
                        // number from each row's first value and a MAC from that varbind's OID.
                        string[] oids = new string[] { ".1.3.6.1.2.1.17.7.1.2.2.1.2", ".1.3.6.1.2.1.17.7.1.2.2.1.1" };

                        foreach (var swToMap in emptySwitches)
                        {
                            // The match is by EquipID among the request switches that have an IP.
                            // It may be the same object as swToMap.
                            var hw = hwSwitches.FirstOrDefault(s => s.EquipID == swToMap.EquipID);
                            if (hw != null && hw.IP != "")
                            {
                                swToMap.IP = hw.IP;
                                swToMap.MAC = hw.MAC;
                                request.GetSwitchesCount++;
                                string community = hw.GetCommunityWoVlan();
                                // The request id is passed along so that OnSnmpTableGet can find
                                // this request again.
                                DiscoveryManager.Instance.SnmpGet(hw.IP, community, oids, true, request.RequestId);
                                LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Request " + request.RequestId + ", get switch table: " + hw.IP + " community " + community, null);
                            }
                        }
                    }
                    else
                        request.GetSwitchesCount = 0;
                }

                // When it stops here, OnSnmpTableGet makes the later call that does the remaining
                // work.
                if (!request.IsGetSwitchesFinished)
                    return;

                foreach (Switch sw in request.Switches)
                {
                    //check from the beginning: IP & MAC = ""

                    Switch dbSwitch = switches.FirstOrDefault(s => s.EquipName == sw.EquipName);
                    if (dbSwitch != null)
                    {
                        // The request switch has no IP and no MAC, so the switch is treated as
                        // disconnected.
                        if (sw.IP == "" && String.IsNullOrEmpty(sw.MAC))
                        {
                            // The alarm is raised only when the stored switch still had an IP or a
                            // MAC, so a switch that was already disconnected raises no second
                            // alarm.
                            if (dbSwitch.IP != string.Empty || !String.IsNullOrEmpty (dbSwitch.MAC))
                            {
                                NotifyManager.Instance.RaiseDiscoverySwitchAlarm(String.Format(TranslationManager.GetAlarm("Alarm_DiscoverySwitchDisconnected"), dbSwitch.EquipName, (dbSwitch.IP + "/" + dbSwitch.MAC)), dbSwitch);
                            }
                            dbSwitch.IP = "";
                            dbSwitch.MAC = "";
                            ChangeMonitor.Instance.SetChange(context, dbSwitch);
                            context.SaveChanges();

                            // A switch outside a cluster has its discovery data cleared at once. A
                            // cluster member is cleared only when the cluster's master switch has
                            // no IP and no MAC either.
                            if (dbSwitch.Cluster == null)
                                dbSwitch.ClearDiscoveryData(context);
                            else
                            {
                                Switch switchToClear = switches.FirstOrDefault(s => s.Cluster != null && s.Cluster.Id == dbSwitch.Cluster.Id && s.IsMaster == true);
                                if (switchToClear != null && switchToClear.IP == "" && (switchToClear.MAC == "" || switchToClear.MAC == null))
                                    dbSwitch.ClearDiscoveryData(context);
                            }
                        }
                        else
                        {
                            try
                            {
                                if (sw != null)
                                {
                                    // A stored switch with no address is a newly connected switch:
                                    // it gets both values and one connected alarm. Otherwise, an
                                    // IP change and a MAC change each raise their own alarm, with
                                    // flag true for IP and false for MAC.
                                    if (dbSwitch.IP == string.Empty && string.IsNullOrEmpty(dbSwitch.MAC))
                                    {
                                        dbSwitch.IP = sw.IP;
                                        dbSwitch.MAC = sw.MAC;
                                        NotifyManager.Instance.RaiseDiscoverySwitchAlarm(String.Format(TranslationManager.GetAlarm("Alarm_DiscoverySwitchConnected"), dbSwitch.EquipName,dbSwitch.IP + " / " + dbSwitch.MAC), dbSwitch);
                                    }
                                    else
                                    {                                        
                                        if (sw.IP != dbSwitch.IP)
                                        {
                                            dbSwitch.IP = sw.IP;
                                            NotifyManager.Instance.RaiseDiscoveryAlarm( dbSwitch, true);
                                        }
                                        if (sw.MAC != dbSwitch.MAC)
                                        {
                                            dbSwitch.MAC = sw.MAC;
                                            NotifyManager.Instance.RaiseDiscoveryAlarm(dbSwitch, false);
                                        }
                                    }

                                    ChangeMonitor.Instance.SetChange(context, dbSwitch);
                                    context.SaveChanges();

                                    // The file name joins the request id and the switch name, for
                                    // example Discovery12Core1.xml, in the application base
                                    // directory. WriteToLog writes it only when debug logging is
                                    // on.
                                    string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ("Discovery" + request.RequestId + sw.EquipName + ".xml"));
                                    WriteToLog(file, sw);
                                    request.MapMacToIp(sw);

                                    // Port reconciliation opens its own database context. Requests
                                    // that are not switch requests are handled as Scheduled.
                                    OnSwitchInClusterDiscovery(dbSwitch, sw.PortsData.ToArray(), (request is SwitchRequest) ? (request as SwitchRequest).Type : RequestType.Scheduled);

                                    // Port data is cleared after use, so a later pass over the
                                    // same request object starts empty.
                                    sw.ClearPortData();
                                }
                            }
                            catch (Exception e)
                            {
                                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                            }
                        }
                        // Set for every stored switch that matched by name, whichever branch ran.
                        dbSwitch.DiscoveryRunning = false;
                    }
                }

                // After reconciliation, MAC/IP records no longer linked to any port are deleted in
                // one save.
                List<MacIp> macIpsDel = context.MacIps.Include("Ports").Where(m => m.Ports.Count == 0).ToList();
                int macIpsDelNum = macIpsDel.Count();
                for (int i = 0; i < macIpsDelNum; i++)
                    context.DeleteObject(macIpsDel[i]);
                context.SaveChanges();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
            finally
            {
                // Requests are cleaned up even after an exception, but only once the switch gets
                // are finished, so a request that is still waiting for table answers stays
                // registered.
                if (request.IsGetSwitchesFinished)
                    ClearRequests(request);
            }
        }

        /// <summary>
        /// Brings the MAC/IP records of each port on this switch into line with the reported port
        /// data. Records that are no longer reported are deleted and new ones are added. Additions
        /// are copied to the scanned ports and terminal equipment on the port's channel, and the
        /// changes raise alarms.
        /// </summary>
        public void OnSwitchInClusterDiscovery(Switch sw, SwitchPortData[] switchData, RequestType type)
        {
            using (Models.WebEntityWrapper dbHelper = new Models.WebEntityWrapper())
            {
                WebEntities context = dbHelper.Context;

                List<MacIp> macIps = context.MacIps.Include("Ports").ToList();
                // A port offset shifts the reported port numbers. The check below cancels it: if
                // any non-zero reported port is lower than the offset, the offset is reset and
                // stored as 0, and an alarm is raised. For example, offset 48 with a reported port
                // 10 gives -38, so the offset is cleared.
                int offset = sw.PortOffset.HasValue ? sw.PortOffset.Value : 0;
                if (offset > 0)
                {
                    if (switchData.FirstOrDefault(p => p.Port != 0 && (p.Port - offset) < 0) != null)
                    {
                        offset = 0;
                        sw.PortOffset = 0;
                        ChangeMonitor.Instance.SetChange(context, sw);
                        NotifyManager.Instance.RaiseDiscoverySwitchAlarm(String.Format(TranslationManager.GetAlarm("Alarm_DiscoverySwitchOffset"), sw.EquipName), sw);
                    }
                }
                List<SwitchPort> orderedPorts = sw.Ports.OfType<SwitchPort>().ToList();
                List<Cluster> clusters = sw.ClusterReference.CreateSourceQuery().Include("Switches.Ports").ToList();
                if (sw.Cluster != null)
                {
                    // Cluster ports are matched through DiscoveryPort numbers instead, so the
                    // offset does not apply.
                    offset = 0;

                    orderedPorts = sw.Cluster.Switches.OrderBy(s => s.MemberNum).SelectMany(sp => sp.Ports.OfType<SwitchPort>()).ToList();
                    // Each member, in MemberNum order, numbers its ports in PortNum order,
                    // starting at SnmpNum or the default for its position. For example, the second
                    // member with no SnmpNum and ports 1 to 48 gets 55 to 102.
                    for (int i = 0; i < sw.Cluster.Switches.Count(); i++)
                    {
                        Switch tempSwitch = sw.Cluster.Switches.OrderBy(s => s.MemberNum).ElementAt(i);
                        int port = tempSwitch.SnmpNum.HasValue ? tempSwitch.SnmpNum.Value : m_switchPorts[i];

                        foreach (SwitchPort swPort in tempSwitch.Ports.OrderBy(p => p.PortNum))
                        {
                            swPort.DiscoveryPort = port++;
                        }
                    }
                }

                int portNum = 0;
                foreach (SwitchPort swPort in orderedPorts)
                {
                    if (sw.Cluster != null)
                    {
                        portNum = swPort.DiscoveryPort;
                    }
                    else
                    {
                        portNum = swPort.PortNum;
                    }

                    // The match is reported port minus offset equals portNum. With offset 100, a
                    // reported port 105 matches PortNum 5. With no offset, 5 matches 5.
                    IEnumerable<SwitchPortData> dataPerSwitchPort = switchData.Where(p => p.Port - offset == portNum);

                    IEnumerable<IChannelScanned> channelScannedPorts;
                    List<Port> channelPorts;
                    ITerminalEquip terminalEquip;
                    // Work orders are checked for completion only when this port has reported
                    // data.
                    GetChannelEquipment(swPort, out channelScannedPorts, out channelPorts, out terminalEquip, dataPerSwitchPort.Count() > 0, context);

                    List<MacIp> macIpsDeleted = new List<MacIp>();
                    List<MacIp> macIpsAdded = new List<MacIp>();
                    string oldMac = "";
                    // A copy is taken so that deleting records in the loop does not change the
                    // list being walked.
                    List<MacIp> swMacIps = swPort.MacIps.ToList();

                    for (int i = 0; i < swMacIps.Count; i++)
                    {
                        SwitchPortData dt = dataPerSwitchPort.FirstOrDefault(d => d.Ip == swMacIps[i].IP && d.Mac.ToLower() == swMacIps[i].Mac.ToLower());
                        if (dt == null)
                        {
                            // A record that is not reported on this port is deleted in two cases:
                            // when no ICMP check is pending for this port and IP, or when the same
                            // IP/MAC pair is reported on some other port of the switch.
                            if (!DiscoveryManager.Instance.IcmpRequestExists(swPort.PortId, swMacIps[i].IP, false) || switchData.FirstOrDefault(p => p.Ip == swMacIps[i].IP && p.Mac.ToLower() == swMacIps[i].Mac.ToLower()) != null)
                            {
                                macIpsDeleted.Add(swMacIps[i]);
                                if (terminalEquip != null)
                                {
                                    // If the deleted IP belonged to the terminal equipment, the
                                    // terminal equipment takes over another record on the same
                                    // port that has a different IP, when one exists.
                                    if (swMacIps[i].IP == terminalEquip.IP)
                                    {
                                        MacIp macToFind = swMacIps.FirstOrDefault(mp => mp.IP != swMacIps[i].IP);
                                        if (macToFind != null)
                                        {
                                            terminalEquip.IP = macToFind.IP;
                                            terminalEquip.MAC = macToFind.Mac;
                                            context.SaveChanges();
                                        }
                                    }

                                    if (oldMac == "")
                                        oldMac = (terminalEquip.IP != null ? terminalEquip.IP + "/" : "") + terminalEquip.MAC;
                                }

                                if (oldMac == "")
                                    oldMac = (swMacIps[i].IP != null ? swMacIps[i].IP + "/" : "") + swMacIps[i].Mac;

                                swMacIps[i].DeleteMacIp();
                            }
                        }
                    }
                    ChangeMonitor.Instance.SetChange(context, swPort);
                    context.SaveChanges();

                    bool isConnected = false;
                    // When exactly two switch ports are among the scanned channel ports, reported
                    // records stay on this switch port. They are not copied to the scanned ports
                    // or to the terminal equipment.
                    if (channelScannedPorts.OfType<SwitchPort>().Count() == 2)
                        isConnected = true;

                    if (dataPerSwitchPort.Count() > 0)
                    {
                        foreach (var portData in dataPerSwitchPort)
                        {
                            // The lookup uses the list read at the start. It only reuses a record
                            // that is already linked to this port, and MACs are compared without
                            // regard to case.
                            MacIp macIp = macIps.FirstOrDefault(m => m.IP == portData.Ip && m.Mac.ToLower() == portData.Mac.ToLower() && m.Ports != null && m.Ports.Contains(swPort));
                            if (macIp == null)
                            {
                                // New records store the MAC in lower case.
                                macIp = new MacIp(portData.Ip, portData.Mac.ToLower());

                                context.AddToMacIps(macIp);
                                macIpsAdded.Add(macIp);
                                try
                                {
                                    context.SaveChanges();
                                }
                                catch (Exception exc)
                                {
                                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, exc);
                                    // If saving the new record fails, the context is refreshed
                                    // with client values winning and saved again.
                                    context.Refresh(RefreshMode.ClientWins, context.Changes);
                                    context.SaveChanges();
                                }
                            }

                            // Links the record to the port only if the port does not already hold
                            // this IP and MAC, and records the insert for change tracking.
                            if (!swPort.IsMacIpExists(portData.Ip, portData.Mac))
                            {
                                swPort.MacIps.Add(macIp);
                                ChangeMonitor.Instance.SetChange(context, macIp, ChangeStatus.Insert);
                                ChangeMonitor.Instance.SetChange(context, swPort);
                            }

                            if (!isConnected)
                            {
                                foreach (IChannelScanned ip in channelScannedPorts)
                                {
                                    if (!ip.IsMacIpExists(portData.Ip, portData.Mac))
                                    {
                                        ip.MacIps.Add(macIp);
                                        if (ip is Port)
                                            ChangeMonitor.Instance.SetChange(context, ip as Port);
                                    }
                                }

                                // add terminalEquip's mac and ip
                                if (terminalEquip == null)
                                    continue;

                                // Each reported entry overwrites these fields in turn, so with two
                                // entries the terminal equipment ends up with the second one.
                                terminalEquip.MAC = portData.Mac;
                                terminalEquip.IP = portData.Ip;
                                if (terminalEquip is Port)
                                    ChangeMonitor.Instance.SetChange(context, terminalEquip as Port);
                            }

                            try
                            {
                                context.SaveChanges();
                            }
                            catch (Exception)
                            {
                                //if we have duplicate changes (for a 1.5, generated when a line is deleted in macips a switchport and a smartpanelports)
                                //and saved multiple times then op flag U is placed, so we delete it now
                                ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                            }

                        }

                        //Find sysname sysLocation and sysContact
                        if (terminalEquip != null && terminalEquip.IP != null)
                        {
                            // The cached system values are applied once and then removed. Another
                            // port whose terminal equipment has the same IP later finds no cached
                            // values.
                            if (m_snmpDeviceIps.ContainsKey(terminalEquip.IP))
                            {
                                foreach (SnmpVarBind varbind in m_snmpDeviceIps[terminalEquip.IP])
                                {
                                    if (varbind.Oid.EndsWith(OID_SYSTEM_NAME))
                                    {
                                        terminalEquip.SnmpName = varbind.Value.ToString();
                                    }
                                    else if (varbind.Oid.EndsWith(OID_SYSTEM_LOCATION))
                                    {
                                        terminalEquip.SnmpLocation = varbind.Value.ToString();
                                    }
                                    else if (varbind.Oid.EndsWith(OID_SYSTEM_CONTACT))
                                    {
                                        terminalEquip.SnmpContact = varbind.Value.ToString();
                                    }
                                    else if (varbind.Oid.EndsWith(OID_SYSTEM_DESC))
                                    {
                                        terminalEquip.SnmpDesc = varbind.Value.ToString();
                                    }
                                }
                                m_snmpDeviceIps.Remove(terminalEquip.IP);
                            }
                        }
                    }

                    try
                    {
                        context.SaveChanges();

                        // Hardware-triggered rediscovery changes data but raises no end-device
                        // alarms.
                        if (type != RequestType.FromHw)
                        {
                            if (macIpsDeleted.Count > 0 || macIpsAdded.Count > 0)
                            {
                                var endDevicePorts = channelPorts.FindLast(port => (port.PortId != swPort.PortId) && ((terminalEquip == null) || (port.PortId != (terminalEquip as Port).PortId)));

                                // One deletion together with one addition is reported as a single
                                // changed alarm. Any other mix raises one alarm per record, so two
                                // deletions and one addition give three alarms.
                                if (macIpsDeleted.Count == 1 && macIpsAdded.Count == 1) //ip-mac changed
                                {
                                    NotifyManager.Instance.RaiseDiscoveryAlarm(endDevicePorts, terminalEquip, macIpsAdded[0], "Alarm_DiscoveryEndDeviceIpMacChanged");
                                }
                                else
                                {
                                    foreach (var macIp in macIpsDeleted)
                                    {
                                        NotifyManager.Instance.RaiseDiscoveryAlarm(endDevicePorts, terminalEquip, macIp, "Alarm_DiscoveryEndDeviceIpMacDeleted");
                                    }
                                    foreach (var macIp in macIpsAdded)
                                    {
                                        NotifyManager.Instance.RaiseDiscoveryAlarm(endDevicePorts, terminalEquip, macIp, "Alarm_DiscoveryEndDeviceIpMacAdded");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // After a failure the context is refreshed with client values winning and
                        // saved again. Alarms after the failing point are not raised.
                        LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, exc);
                        context.Refresh(RefreshMode.ClientWins, context.Changes);
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same channel split as OnIcmpDiscovery. channelScannedPorts is a deferred query
        /// over channelPorts, so it is evaluated again every time it is enumerated.
        /// </summary>
        private void GetChannelEquipment(SwitchPort swPort, out IEnumerable<IChannelScanned> channelScannedPorts, out List<Port> channelPorts, out ITerminalEquip terminalEquip, bool completeWo, WebEntities context)
        {
            terminalEquip = null;
            channelPorts = ChannelManager.Instance.GetChannelPorts(swPort.PortId, false);
            channelScannedPorts = channelPorts.Where(c => c.PortId > 0 && c is IChannelScanned
                                                                        && !(c is ITerminalEquip) && c.PortId != swPort.PortId).Select(p => p as IChannelScanned);

            foreach (Port smPanPort in channelScannedPorts)
            {
                // When the port has reported data, each scanned port is passed on so that its open
                // work orders can be completed.
                if (completeWo)
                {
                    WorkOrdersManager.Instance.FindWorkOrdersToComplete(smPanPort, true, null, true);
                }
            }

            // The first terminal equipment on the channel other than the switch port itself, or
            // null if there is none.
            terminalEquip = channelPorts.Where(c => c.PortId > 0 && c is ITerminalEquip
                                                            && c.PortId != swPort.PortId).Select(p => p as ITerminalEquip).FirstOrDefault();
        }

        /// <summary>
        /// Removes a request only when it reports finished. For a global request it also writes a
        /// log entry, clears the global status message and writes IsDiscoveryStarted as false. For
        /// a switch request, the log entry and status clearing happen only when the request is
        /// Manual.
        /// </summary>
        private void ClearRequests(DiscoveryRequest request)
        {
                if (request != null && request is GlobalRequest && request.IsFinished)
                {
                    LogManager.AddLog(Category.User, LogCategory.Discovery, TranslationManager.GetLog("Log_DiscoveryFinished"), null, System.Diagnostics.TraceEventType.Information);
                    StatusLogManager.ClearMessage(StatusLogCategory.GlobalDiscovery);

                    DiscoveryManager.Instance.RemoveRequest(request);
                    ConfigWrapper.Instance.Write("IsDiscoveryStarted", "false");
                }
                else if (request != null && request is SwitchRequest && request.IsFinished)
                {
                    if ((request as SwitchRequest).Type == RequestType.Manual)
                    {
                        LogManager.AddLog(Category.User, LogCategory.Discovery, String.Format(TranslationManager.GetLog("Log_SwitchDiscoveryFinished"), (request as SwitchRequest).Name), null, System.Diagnostics.TraceEventType.Information);
                        StatusLogManager.ClearMessage(StatusLogCategory.SwitchDiscovery);
                    }
                    DiscoveryManager.Instance.RemoveRequest(request);
                }
              
                // Runs on every call, whether or not a request was removed: a full collection, a
                // wait for finalizers, then a second collection.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
        }

        /// <summary>
        /// Builds an agent from the name, location and contact varbinds and passes it on for
        /// update. sysDescr and other OIDs are ignored.
        /// </summary>
        public void OnAgentChange(SnmpVarBind[] varbinds)
        {
            SnmpAgent agent = new SnmpAgent();
            foreach (SnmpVarBind varbind in varbinds)
            {
                if (varbind.Oid.EndsWith(OID_SYSTEM_NAME))
                {
                    agent.SysName = varbind.Value.ToString();
                }
                else if (varbind.Oid.EndsWith(OID_SYSTEM_LOCATION))
                {
                    agent.SysLocation = varbind.Value.ToString();
                }
                else if (varbind.Oid.EndsWith(OID_SYSTEM_CONTACT))
                {
                    agent.SysContact = varbind.Value.ToString();
                }
            }

            SnmpAgentManager.Instance.UpdateSnmpAgent(agent, true);
        }

        /// <summary>
        /// Writes the switch's port data as XML only when debug logging is on. The root Switch
        /// element holds the name, IP and MAC separated by spaces, and each Port element carries a
        /// PortNum attribute with IP and MAC children. Save overwrites any existing file.
        /// </summary>
        private void WriteToLog(string filePath, Switch sw)
        {
            if (ConfigurationManager.Instance.IsDebugLogEnabled)
            {
                XElement element = new XElement("Switch", sw.EquipName + " " + sw.IP + " " + sw.MAC);

                foreach (var port in sw.PortsData)
                {
                    XElement portElement = new XElement("Port", new XAttribute("PortNum", port.Port), new XElement("IP", port.Ip), new XElement("MAC", port.Mac));
                    element.Add(portElement);
                }
                element.Save(filePath);
            }
        }

        /// <summary>
        /// Reads the format written by WriteToLog back into port data. PortNum is parsed as an
        /// integer, the first child is taken as the IP and the second as the MAC. A Port element
        /// without children gives empty IP and MAC.
        /// </summary>
        private SwitchPortData[] ReadLog(string filePath)
        {
            XElement element = XElement.Load(filePath);
            List<SwitchPortData> portsData = new List<SwitchPortData>();
            for (int i = 0; i < element.Elements().Where(e => e.Name == "Port").Count(); i++)
            {
                string port = element.Elements().Where(e => e.Name == "Port").ElementAt(i).Value;
                string portNum = element.Elements().Where(e => e.Name == "Port").ElementAt(i).Attribute("PortNum").Value;
                string ip = "", mac = "";
                if (element.Elements().Where(e => e.Name == "Port").ElementAt(i).HasElements)
                {
                    ip = element.Elements().Where(e => e.Name == "Port").ElementAt(i).Elements().ElementAt(0).Value;
                    mac = element.Elements().Where(e => e.Name == "Port").ElementAt(i).Elements().ElementAt(1).Value;
                }
                SwitchPortData portData = new SwitchPortData(mac, ip, Int32.Parse(portNum));
                portsData.Add(portData);
            }
            return portsData.ToArray();
        }

        /// <summary>
        /// Converts the last six OID components from decimal to hex. For example, 0.27.33.10.255.1
        /// becomes 00:1B:21:0A:FF:01. With fewer than six components, all of them are used. An
        /// empty array leaves the string empty, and the Substring call below then throws.
        /// </summary>
        private string GetMacString(string[] stArray)
        {
            List<string> macStr = stArray.Skip(stArray.Count() - 6).ToList();

            string mac = "";
            for (int i = 0; i < macStr.Count; i++)
            {
                // Uses upper-case hex with no padding, padded to two digits below. A value above
                // 255 gives more digits, for example 300 gives 12C. A part that is not a number
                // throws FormatException.
                string st = Convert.ToInt32(macStr[i]).ToString("X");
                if (st.Length == 1)
                    st = "0" + st;
                mac = mac + st + ":";
            }
            // Removes the colon left after the last byte.
            mac = mac.Substring(0, mac.Length - 1);

            return mac;
        }
    }
}
