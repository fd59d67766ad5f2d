/*
 * Runs network discovery as one shared instance. It opens an SNMP proxy connection on localhost
 * and keeps a locked list of pending requests, which callers add to and a 5-second timer polls.
 * Switch requests are queued with a send time and dispatched by that poll. ICMP requests either
 * probe at once or wait for the poll. A global request scans every enabled subnet for standalone
 * switches and cluster masters and arms a watchdog sized from the subnet address ranges. If the
 * watchdog fires before the request is removed, the scan restarts as a recovery run.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Timers;
using System.ServiceProcess;
using CommonServersLib;
using CommonServersLib.Translations;
using SnmpProxyAPI;
using ServerLogic.Models;
using ServerLogic.Utility;
using Switch = ServerLogic.Models.Switch;

namespace ServerLogic {
    public class DiscoveryManager : TimedJob {
        /// <summary>
        /// The constructor is private, so this field is the only instance; building it runs Init,
        /// which opens the SNMP connection and starts the polling timer.
        /// </summary>
        private static readonly DiscoveryManager _instanse = new DiscoveryManager();
        private const int COMM_PORT = 2243;
        public const int RETRIES = 2;
        /// <summary>
        /// Used as the millisecond timeout passed to SNMP and ICMP calls, and also as the poll
        /// limit in RestartService.
        /// </summary>
        public const int TIMEOUT = 2000;
        private const string BACKUP_JOB_NAME = "Discovery";
        public const int DELAY = 2;
        public const int ADD_NEW = 0;
        public const int AGING = 120;
        private const string DISCOVERY_SERVICE1 = "SNMP Proxy Service";
        private const string DISCOVERY_SERVICE2 = "Northbound Interface Service";
        public const string dot1qdTpFdbPort = ".1.3.6.1.2.1.17.7.1.2.2.1.2";
        public const string dot1qdTpFdbAddress = ".1.3.6.1.2.1.17.7.1.2.2.1.1";

        public DiscoveryListener Listener {
            get { return m_listener; }
            set { m_listener = value; }
        }

        public static DiscoveryManager Instance
        {
            get { return _instanse; }
        }
        private DiscoveryListener m_listener = new DiscoveryListener();
        private SnmpApi m_snmp;
        private List<Request> m_requests;
        private System.Timers.Timer m_discoveryTimer;
        private System.Timers.Timer _globalDiscoveryTimeout;

        private DiscoveryManager() {
            JobName = BACKUP_JOB_NAME;
            Init();
        }

	    /// <summary>
	    /// Opens the SNMP proxy connection on localhost:2243 and logs whether Open returned 0, then
	    /// starts the 5000 ms auto-resetting timer that drives HandleRequests. If the stored
	    /// IsDiscoveryStarted setting is "true", which ExecuteGlobal writes, a global discovery is
	    /// resumed as FromHw, so no new user log entry is written.
	    /// </summary>
	    private void Init() {
		    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "INIT DISCOVERY");

		    m_snmp = new SnmpApi(Listener);
		    int i = m_snmp.Open("localhost", COMM_PORT);
		    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Open connection to SnmpAPI " + (i == 0 ? "succeeded" : "failed"));

		    m_requests = new List<Request>();
		    m_discoveryTimer = new System.Timers.Timer();
		    m_discoveryTimer.Elapsed += HandleRequests;
		    m_discoveryTimer.Interval = 5000;
		    m_discoveryTimer.AutoReset = true;
		    m_discoveryTimer.Enabled = true;

		    ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);

		    if (ConfigWrapper.Instance.Read("IsDiscoveryStarted").ToString() == "true") {
			    ExecuteGlobal(RequestType.FromHw);
		    }
	    }


	    /// <summary>
	    /// Stops the named service if needed and starts it again, returning true once Start has
	    /// been called. After Stop, the status is refreshed every 100 ms for at most TIMEOUT (2000)
	    /// checks, so it gives up with false after roughly 200 seconds. A service already stopped
	    /// is simply started; any exception is logged and yields false.
	    /// </summary>
	    public bool RestartService(string serviceName) {
		    try {
			    ServiceController sc = new ServiceController();
			    sc.ServiceName = serviceName;
			    sc.Refresh();

			    if(sc.Status != ServiceControllerStatus.Stopped) {
				    sc.Stop();
				    int i = 0;

				    while(sc.Status != ServiceControllerStatus.Stopped) {
					    sc.Refresh();
					    Thread.Sleep(100);
					    i++;
					    if(i >= TIMEOUT) {
						    return false;
					    }
				    }
				    sc.Start();
				    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, serviceName + " started");

				    return true;
			    }
			    sc.Start();

			    return true;
		    } catch(Exception e) {
			    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
			    return false;
		    }
	    }

        /// <summary>
        /// Unlike RemoveRequest, this does not call Clear on the requests or stop the global
        /// watchdog timer.
        /// </summary>
        public void ClearRequests() {
            lock (m_requests) {
                m_requests.Clear();
            }
        }

        public void Close() {
            m_snmp.Close();
        }

        /// <summary>
        /// Runs on a timer thread every 5 s. The list is copied under the lock and processed
        /// outside it, so RemoveRequest, which takes the same lock, can be called inside the loop.
        /// </summary>
        private void HandleRequests(object sender, ElapsedEventArgs e) {
            List<Request> pending;
            lock (m_requests) {
                pending = m_requests.Where(d => d is SwitchRequest || d is IcmpRequest).ToList();
            }
            
            for (int i = 0; i < pending.Count; i++) {
                SwitchRequest sr = pending[i] as SwitchRequest;
                // A switch request is dispatched once its SendTime has passed; Started is set
                // first so later ticks skip it.
                if (sr != null && !sr.Started && sr.SendTime <= DateTime.Now) {
                    sr.Started = true;
                    ExecuteSwitch(sr);
                    continue;
                }
                IcmpRequest icmpRequest = pending[i] as IcmpRequest;
                // An ICMP request acts once its ActionTime has passed. For a non-connection
                // request, every MacIp row with that IP is deleted and the request is removed; a
                // failing delete is logged and the request is still removed.
                if (icmpRequest != null && icmpRequest.ActionTime <= DateTime.Now) {
                    if (!icmpRequest.Connection) {
                        using (var context = new WebEntityWrapper()) {

                            List<MacIp> macIps = context.Context.MacIps.Where(m => m.IP == icmpRequest.Ip).ToList();
                            try
                            {
                                foreach (var macIp in macIps)
                                {
                                    macIp.DeleteMacIp(null);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                            }
                        }
                        RemoveRequest(icmpRequest);
                    }
                    else {
                        // Setting ActionTime to DateTime.MaxValue keeps later ticks from starting
                        // the probe again; the request stays queued under its RequestId.
                        icmpRequest.ActionTime = DateTime.MaxValue;
                        m_snmp.StartIcmpDiscovery(icmpRequest.Ip, icmpRequest.Ip, TIMEOUT, DELAY, icmpRequest.RequestId);
                    }
                }
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        
        /// <summary>
        /// Matches on RequestId only and returns null when none is queued; the overload below also
        /// requires a SwitchRequest whose Id equals swId.
        /// </summary>
        public Request GetRequest(int requestId) {
            Request discoveryRequest = null;
            lock (m_requests) {
                discoveryRequest = m_requests.FirstOrDefault(r => r.RequestId == requestId);
            }
            return discoveryRequest;
        }
        
        public SwitchRequest GetRequest(int requestId, int swId) {
            SwitchRequest discoveryRequest = null;
            lock (m_requests) {
                discoveryRequest = m_requests.FirstOrDefault(r => r.RequestId == requestId && r is SwitchRequest && ((r as SwitchRequest).Id == swId)) as SwitchRequest;
            }
            return discoveryRequest;
        }
        
        /// <summary>
        /// For a global request, the watchdog is armed with the request's own Timeout plus the
        /// Timeout of every DiscoveryRequest already queued, summed under the lock before the
        /// request is added. Example: a global timeout of 2,042,000 ms with one queued request of
        /// 1,000,000 ms gives 3,042,000, to which StartGlobalDiscoveryTimeout adds 60,000.
        /// </summary>
        private void AddRequest(Request request) {
            lock (m_requests) {
                if (request is GlobalRequest)
                {
                    int additionalTime = 0;
	                foreach (Request r in m_requests) {
		                if (r is DiscoveryRequest) {
			                additionalTime += (r as DiscoveryRequest).Timeout;
		                }
	                }
	                StartGlobalDiscoveryTimeout((request as GlobalRequest).Timeout + additionalTime);
                }
                m_requests.Add(request);
            }
        }

        /// <summary>
        /// A non-master cluster member is replaced by its cluster's master, so requests are keyed
        /// by the master's EquipID and the request type. If a matching request is queued with a
        /// SendTime still in the future, that time is pulled in to 2 s from now; if its SendTime
        /// has passed, nothing changes. Otherwise a new SwitchRequest is queued with a one-switch
        /// timeout over the master's enabled subnets.
        /// </summary>
        public void AddSwitchRequest(Switch sw, RequestType type) {
            List<Cluster> clusters = sw.ClusterReference.CreateSourceQuery().Include("Switches").ToList();
            Switch masterSw = sw;
            if (sw.Cluster != null && !sw.IsMaster.Value) {
                 masterSw = sw.Cluster.Switches.FirstOrDefault(s => s.IsMaster == true);
            }
            SwitchRequest discoveryRequest = null;
            lock (m_requests) {
                discoveryRequest = m_requests.FirstOrDefault(r => r is SwitchRequest &&
                    ((r as SwitchRequest).Id == masterSw.EquipID && (r as SwitchRequest).Type == type)) as SwitchRequest;
            }
            if (discoveryRequest != null)
            {
                if ((discoveryRequest.SendTime - DateTime.Now).TotalSeconds > 0)
                {
                    discoveryRequest.SendTime = DateTime.Now.AddSeconds(2);
                }
            }
            else
            {
                var request = new SwitchRequest(type, masterSw);
                List<Subnet> subs = GetSwitchSubnets(masterSw);
                request.Timeout = CalculateTimeout(subs, 1);
                AddRequest(request);
            }
        }

        /// <summary>
        /// Loads all enabled subnets with their switches and keeps those whose switch list contains
        /// this EquipID; the list is empty when the switch is in no enabled subnet.
        /// </summary>
        private List<Subnet> GetSwitchSubnets(Switch sw)
        {
            using (var context = new WebEntityWrapper())
            {
                System.Collections.Generic.List<Subnet> subs = context.Context.Subnets.Include("Switches").Where(s => s.IsEnabled == true).ToList();
                List<Subnet> result = new List<Subnet>();
                foreach (Subnet subnet in subs) {
                    if (subnet.Switches.FirstOrDefault(s => s.EquipID == sw.EquipID) != null) {
                        result.Add(subnet);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Follows the panel port to its attached switch port; a null panel port or no attached
        /// switch port queues nothing.
        /// </summary>
        public void AddSwitchRequest(SmartPanelPort panelPort, RequestType type) {
            if (panelPort != null) {
                SwitchPort sp = panelPort.GetAttachedSwitchPort(true);
                if (sp != null) {
                    AddSwitchRequest(sp.GetSwitch(), type);
                }
            }
        }

        public void AddSwitchRequest(int switchId, RequestType type) {
            using (var context = new WebEntityWrapper()) {
                Switch sw = context.Context.RackEquipment.OfType<Switch>().FirstOrDefault(s => s.EquipID == switchId);
                AddSwitchRequest(sw, type);
            }
        }
        
        /// <summary>
        /// Clears the request's collected data before removing it from the list, and stops the
        /// watchdog when the request is global. Exceptions are logged, not thrown.
        /// </summary>
        public void RemoveRequest(Request request) {
            bool isGlobalRequest = false;
            try
            {
                if (request is GlobalRequest)
                {
                    LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Request is global = " + (request is GlobalRequest));
                    isGlobalRequest = true;
                }
                request.Clear();
                lock (m_requests)
                {
                    m_requests.Remove(request);
                }
                if (isGlobalRequest)
                {
                    StopGlogalDiscoveryTimeout();
                }
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }

        }

        /// <summary>
        /// Collects matches under the lock, then removes each one through RemoveRequest, which
        /// takes the lock again for each removal.
        /// </summary>
        public void ClearIcmpRequests(int swPortId) {
            List<Request> icmpRequests = new List<Request>();
            lock (m_requests) {
                icmpRequests = m_requests.Where(r => r is IcmpRequest && (r as IcmpRequest).SwPortId == swPortId).ToList();
            }
            for (int i = 0; i < icmpRequests.Count(); i++) {
                RemoveRequest(icmpRequests[i]);
            }
        }
        
        /// <summary>
        /// True only if one ICMP request matches all three of port id, IP and connection flag.
        /// </summary>
        internal bool IcmpRequestExists(int swPortId, string ip, bool isConnection) {
            lock (m_requests) {
                return m_requests.OfType<IcmpRequest>().FirstOrDefault(r => r.Ip == ip && r.Connection == isConnection && r.SwPortId == swPortId) != null;
            }
        }

        public void OpenSnmpAgent(SnmpVarBind[] varBinds) {
        }

        /// <summary>
        /// An empty IP sends nothing; the set uses community "private" with TIMEOUT and DELAY.
        /// </summary>
        public void SnmpSet(string ip, SnmpVarBind[] varBinds) {
            if (ip == "") {
                return;
            }
            m_snmp.SendSnmpCommand(ip, "private", TIMEOUT, DELAY, varBinds, 0);
        }

        /// <summary>
        /// Queries four fixed scalar OIDs with community "public" as one non-table query with
        /// request id 0.
        /// </summary>
        public void SnmpGet(string ip) {
             if (ip == "") {
                return;
            }
            
            m_snmp.SendSnmpQuery(ip, TIMEOUT, DELAY, "public", new[] { "1.3.6.1.2.1.1.5.0", "1.3.6.1.2.1.1.6.0", "1.3.6.1.2.1.1.4.0", "1.3.6.1.2.1.1.1.0" }, false, 0, 0);
        }

        public void SnmpGet(string ip, string community, string[] varbinds, bool isTable, int reqId) {
            if (ip == "") {
                return;
            }

            m_snmp.SendSnmpQuery(ip, TIMEOUT, DELAY, community, varbinds, isTable, 0, reqId);
        }

        /// <summary>
        /// A connection request gets ActionTime set to now, so the next HandleRequests tick, within
        /// about 5 s, starts its probe; any other request starts its ICMP probe immediately. Either
        /// way the request is queued under the RequestId its probe uses.
        /// </summary>
        public void StartIcmp(string ip, int id, bool isConn) {
            if (ip == "") {
                return;
            }

            using (var context = new WebEntityWrapper()) {
                var entityContext = context.Context;
                IcmpRequest icmpr = new IcmpRequest(id, ip, isConn);
                if (isConn) {
                    icmpr.ActionTime = DateTime.Now.AddSeconds(0);
                }
                else {
                    m_snmp.StartIcmpDiscovery(ip, ip, TIMEOUT, DELAY, icmpr.RequestId);
                }
                AddRequest(icmpr);
            }
        }
        
        #region Execute

        /// <summary>
        /// Runs from HandleRequests on the timer thread, so culture is set first. The request is
        /// removed without sending anything when the switch no longer exists, belongs to no enabled
        /// subnet, or is a FromHw request for a switch with no IP.
        /// </summary>
        private void ExecuteSwitch(SwitchRequest request) {
            ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);
            using (var context = new WebEntityWrapper()) {
                WebEntities entityContext = context.Context;
                Switch sw = SwitchManager.GetSwitch(request.Id, true);
                if (sw == null) {
                    Instance.RemoveRequest(request);
                    return;
                }

                List<Subnet> subs = entityContext.Subnets.Include("Switches").Where(s => s.IsEnabled == true).ToList();
                List<Subnet> relevantSubnets = new List<Subnet>();
                foreach (Subnet subnet in subs) {
                    if (subnet.Switches.FirstOrDefault(s => s.EquipID == sw.EquipID) != null) {
                        relevantSubnets.Add(subnet);
                    }
                }

                if (relevantSubnets.Count == 0)
                {
                    Instance.RemoveRequest(request);
                    return;
                }

                if (request.Type == RequestType.FromHw && string.IsNullOrEmpty(sw.IP))
                {
                    Instance.RemoveRequest(request);
                    return;
                }

                // IsFinished compares Count with SubnetsNum, so this must equal the number of
                // subnet scans sent below. Example: a switch in three enabled subnets gets three
                // StartSpecificPbDiscovery calls and is finished once Count reaches three.
                request.SubnetsNum = relevantSubnets.Count;
                sw.DiscoveryRunning = true;
                // A FromHw request for a switch with no IP was dropped above, so queries are sent
                // here.
                if (request.Type != RequestType.FromHw || (request.Type == RequestType.FromHw && !string.IsNullOrEmpty(sw.IP))) 
                {
                    foreach (Subnet subnet in relevantSubnets)
                    {
                        // Each subnet is scanned with the fixed TIMEOUT and DELAY and only this
                        // switch's name, under the request's RequestId.
                        int result = m_snmp.StartSpecificPbDiscovery(subnet.StartIp, subnet.LastIp, TIMEOUT, DELAY, subnet.Community.ToString(), new[] { sw.EquipName }, request.RequestId);
                        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, request.RequestId + ": Start Switch Discovery, subnets " + subnet.StartIp + " - " + subnet.LastIp + (result == 0 ? " succeeded" : " failed"));
                    }
                }
                if (request.Type == RequestType.Manual)
                {
	                LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled,"Request " + request.RequestId + " with " + relevantSubnets.Count + " subnets started");
                    LogManager.AddLog(Category.User, LogCategory.Discovery, String.Format(TranslationManager.GetLog("Log_SwitchDiscoveryStarted"), sw.EquipName), null, System.Diagnostics.TraceEventType.Information);
                    StatusLogManager.AddMessage(StatusLogCategory.SwitchDiscovery);
                }
                
	            // The request's own copy of the switch, not the one loaded above, has its IP and
	            // MAC blanked; if the request holds no switch with this EquipID, a
	            // NullReferenceException is thrown out of this method.
	            Switch swCopy = request.Switches.FirstOrDefault(s => s.EquipID == sw.EquipID);
	            if ( swCopy  == null) {
					throw new NullReferenceException("Execute switch failed, switch not found");
				}
				swCopy.IP = string.Empty;
				swCopy.MAC = string.Empty;
            }
        }

	    /// <summary>
	    /// Starts a scan of every enabled subnet unless a global request is already queued or no
	    /// subnet is enabled. Switch names occurring more than once, ignoring case, are collected
	    /// first and raised as alarms after the settings are saved. Exceptions are logged by
	    /// message and swallowed, and a forced collection always runs on exit.
	    /// </summary>
	    public void ExecuteGlobal(RequestType discoveryType, bool isRecovery = false) {
            try {
                ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);
                using (var context = new WebEntityWrapper()) {
                    WebEntities entityContext = context.Context;
                    List<Switch> switches = SwitchManager.GetSwitches(false);
                    List<string> duplicates = new List<string>();
                    foreach (Switch sw in switches) {
                        // A duplicated name is added once per switch carrying it, so switches
                        // named "Core" and "core" add both spellings; Distinct below removes only
                        // exact repeats, so both spellings raise an alarm.
                        if (switches.Count(s => s.EquipName.ToLower() == sw.EquipName.ToLower()) > 1) {
                            duplicates.Add(sw.EquipName);
                        }
                    }

                    lock (m_requests)
                    {
                        // Only one global request may be queued at a time; a second call returns
                        // here without starting anything.
                        if (m_requests.FirstOrDefault(r => r is GlobalRequest) != null)
                        {
                            return;
                        }
                    }
                    
                    List<Subnet> subnets = entityContext.Subnets.Where(s => s.IsEnabled == true).ToList();
                    if (subnets.Count == 0) {
                        return;
                    }

                    // Standalone switches, with no cluster key, and cluster masters take part;
                    // non-master cluster members are left out.
                    List<Switch> switchesList = switches.Where(s => (s.ClusterReference.EntityKey == null || s.ClusterReference.EntityKey != null && s.IsMaster == true)).ToList();
                    GlobalRequest request = new GlobalRequest(subnets.Count, switchesList);
	                foreach(Switch @switch in request.Switches) {
		                @switch.DiscoveryRunning = true;
	                }
	                request.Timeout = CalculateTimeout(subnets, switchesList.Count);
                    
	                // The request is queued, and the watchdog armed, before any subnet scan is
	                // sent.
	                AddRequest(request);
                    foreach (Subnet subnet in subnets) {
                        // Unlike ExecuteSwitch, each subnet's own Timeout and Retries are used,
                        // and every scan lists the distinct names of the same standalone and
                        // master switches.
                        int result = m_snmp.StartSpecificPbDiscovery(subnet.StartIp, subnet.LastIp, subnet.Timeout, subnet.Retries, subnet.Community.ToString(),
                                                                    switches.Where(s => (s.ClusterReference.EntityKey == null || s.ClusterReference.EntityKey != null && s.IsMaster == true)).Select(s => s.EquipName).Distinct().ToArray(), request.RequestId);
                        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, request.RequestId + ": Start specific Pb Discovery subnets " + subnet.StartIp + " - " + subnet.LastIp + (result == 0 ? " succeeded" : " failed"));
                    }


	                LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, "Request " + request.RequestId + " with " + subnets.Count + " subnets started ");
                    // Any type other than FromHw, when not a recovery run, writes a new user log
                    // entry and status message; FromHw and recovery runs instead move the
                    // timestamp of the newest "Log_DiscoveryStarted" discovery log entry to now.
                    if (discoveryType != RequestType.FromHw && !isRecovery)
                    {
                        LogManager.AddLog(Category.User, LogCategory.Discovery, TranslationManager.GetLog("Log_DiscoveryStarted"), null, System.Diagnostics.TraceEventType.Information);
	                    StatusLogManager.AddMessage(StatusLogCategory.GlobalDiscovery);
                    }
                    else
                    {
                        entityContext.Logs.OrderByDescending(m => m.LogID).FirstOrDefault(l => l.Category == (byte)LogCategory.Discovery && l.Message == TranslationManager.GetLog("Log_DiscoveryStarted")).Timestamp = DateTime.Now;
                    }
                    ConfigWrapper.Instance.Write("LastDiscovery", DateTime.Now.ToString());
                    // IsDiscoveryStarted stays "true" after this, and Init reads it at startup to
                    // resume a global discovery.
                    ConfigWrapper.Instance.Write("IsDiscoveryStarted", "true");
                    entityContext.SaveChanges();
                    duplicates = duplicates.Distinct().ToList();
                    foreach (string name in duplicates) {
                        NotifyManager.Instance.RaiseDiscoverySwitchAlarm(string.Format(TranslationManager.GetAlarm("Alarm_Discovery_DuplicateSwitch"), name), null);
                    }
                    // The switches' IP and MAC are blanked after SaveChanges, so these blanks are
                    // not written by that save.
                    foreach (Switch sw in request.Switches)
                    {
                        sw.IP = "";
                        sw.MAC = "";
                    }}

                return;
            } catch (Exception ex) {
                LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled, ex.Message);
                return;
            }
            finally {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// The interval is the given timeout plus 60,000 ms; the timer auto-resets by default, but
        /// the handler stops it on its first tick.
        /// </summary>
        private void StartGlobalDiscoveryTimeout(int timeout) {
            _globalDiscoveryTimeout = new System.Timers.Timer();
            _globalDiscoveryTimeout.Interval = 60000 + timeout;
            _globalDiscoveryTimeout.Start();
            _globalDiscoveryTimeout.Elapsed += GlobalDiscoveryTimeout_Elapsed;
        }

        /// <summary>
        /// Removes the queued global request under the lock without calling Clear on it. With that
        /// request gone, ExecuteGlobal's one-global check passes, and the scan restarts with the
        /// same type as a recovery run, which refreshes the existing start log entry instead of
        /// adding one.
        /// </summary>
        private void GlobalDiscoveryTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopGlogalDiscoveryTimeout();
            DiscoveryRequest dr = null;
	        lock(m_requests) {
		        dr = m_requests.FirstOrDefault(r => r is GlobalRequest) as DiscoveryRequest;
		        if (dr != null) {
			        m_requests.Remove(dr);
			        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled,"Request " + dr.RequestId + " timed out");
		        }
	        }

	        if (dr != null) {
		        ExecuteGlobal(dr.Type, true);
	        }
        }

        /// <summary>
        /// Called from RemoveRequest and the watchdog handler; the field stays null until the next
        /// global request arms a new timer.
        /// </summary>
        private void StopGlogalDiscoveryTimeout()
        {
            _globalDiscoveryTimeout.Stop();
            _globalDiscoveryTimeout = null;
        }

        private int CalculateTimeout(List<Subnet> subnets, int numOfSwitches)
        {
            int sum = 0;
            foreach (Subnet s in subnets)
            {
                string[] start = s.StartIp.Split('.');
                string[] end = s.LastIp.Split('.');
                int cnt = 0;
                for (int i = 1; i < 4; i++)
                {
                    cnt = cnt + int.Parse(end[i]) - int.Parse(start[i]);
                    if (i < 3)
                    {
                        cnt = cnt * 255;
                    }
                }
                sum += cnt;
            }

            return ((sum*4 + numOfSwitches*10)*1000);
        }
        #endregion
        
        /// <summary>
        /// Runs a global discovery as Scheduled; it starts nothing if a global request is already
        /// queued.
        /// </summary>
        protected override void Execute() {
            ExecuteGlobal(RequestType.Scheduled);
        }
    }
}
