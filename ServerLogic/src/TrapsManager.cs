/*
 * Manages stored trap receivers and forwards alarms to them as SNMP traps. A single instance opens
 * one NorthboundIfcApi connection to localhost when the type is first used. Add, update and remove
 * each use their own context, record the change with ChangeMonitor, and then save. To send, an
 * alarm's filter is tested against every enabled client, and the trap goes to all matching IPs in
 * one call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Discovery;
using ServerLogic.Models;
using SnmpProxyAPI;
using ServerLogic.Security;

namespace ServerLogic
{
    public class TrapsManager
    {
        private const int COMM_PORT = 2244;

        /// <summary>
        /// The constructor runs during type initialization. If Open throws there, accessing
        /// Instance raises a TypeInitializationException.
        /// </summary>
        private static TrapsManager m_Instanse = new TrapsManager();
        private NorthboundIfcApi m_trapsApi;

        public static TrapsManager Instance
        {
            get { return m_Instanse; }
        }

        private TrapsManager()
        {
            m_trapsApi = new NorthboundIfcApi();
            m_trapsApi.Open("localhost", COMM_PORT);
        }

        /// <summary>
        /// The client is saved, then the insert is recorded and saved again. After that, a log
        /// entry with the client's IP is written.
        /// </summary>
        public TrapClient AddTrapClient(TrapClient trap, TrapClientFilter filter)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                // The filter is kept serialized, in Filtering, which Filter reads back.
                trap.Filtering = filter.SerializeFilter();
                context.AddToTrapClients(trap);
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, trap, ChangeStatus.Insert);
                context.SaveChanges();

                const LogCategory category = LogCategory.SNMP;
                LogManager.AddLog(
                    Category.User,
                    category,
                    string.Format(TranslationManager.GetLog("Log_TrapClientAdded"), trap.Ip),
                    UserManager.GetCurrentUser(context),
                    TraceEventType.Information);

                return trap;
            }
        }

        /// <summary>
        /// The log entry is written before the delete, using the IP read from the loaded entity. An
        /// unknown id does nothing.
        /// </summary>
        public void RemoveTrapClient(int id)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                var trapClient = context.TrapClients.FirstOrDefault(t => t.Id == id);
                if (trapClient != null)
                {
                    const LogCategory category = LogCategory.SNMP;
                    LogManager.AddLog(
                        Category.User,
                        category,
                        string.Format(TranslationManager.GetLog("Log_TrapClientRemoved"), trapClient.Ip),
                        UserManager.GetCurrentUser(context),
                        TraceEventType.Information);

                    context.DeleteObject(trapClient);
                    ChangeMonitor.Instance.SetChange(context, trapClient, ChangeStatus.Delete);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Only Ip, IsEnabled and the serialized filter are copied; other values on trap are
        /// ignored. No log entry is written. An unknown Id leaves t null, which throws a
        /// NullReferenceException.
        /// </summary>
        public TrapClient UpdateTrapClient(TrapClient trap, TrapClientFilter filter)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                var t = context.TrapClients.FirstOrDefault(tc => tc.Id == trap.Id);
                t.Ip = trap.Ip;
                t.IsEnabled = trap.IsEnabled;
                t.Filtering = filter.SerializeFilter();

                ChangeMonitor.Instance.SetChange(context, t, ChangeStatus.Update);
                context.SaveChanges();

                return t;
            }
        }

        public List<TrapClient> GetTrapClients()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                // ToList runs the query before the context is disposed.
                return wrapper.Context.TrapClients.OrderBy(trapClient => trapClient.Ip).ToList();
            }
        }

        public void SendTrap(Alarm alarm)
        {
            string[] ips = GetIpsByFilter(alarm);
            // When no client matches, no Trap is built and nothing is sent.
            if (ips.Count() > 0)
            {
                Discovery.Trap trap = new Discovery.Trap(alarm);
                SendTrap(trap, ips);
            }
        }

        /// <summary>
        /// The alarm's filter is built once and each enabled client's Filter is asked whether to
        /// send. An exception stops the loop and is written through LogDebug. The IPs collected so
        /// far are still returned. For example, if clients A, B and C are enabled and B throws,
        /// only A is returned and C is never checked.
        /// </summary>
        private string[] GetIpsByFilter(Alarm alarm)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                TrapClientFilter alarmFilter = alarm.BuildFilter();

                // The query runs only when foreach enumerates it, so a database error there also
                // lands in the catch.
                var trapClients = context.TrapClients.Where(t => t.IsEnabled == true);

                List<string> ips = new List<string>();
                try
                {
                    foreach (var tc in trapClients)
                    {
                        if (tc.Filter.IsShouldSendOrLog(alarmFilter))
                        {
                            ips.Add(tc.Ip);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                }

                return ips.ToArray();
            }
        }

        private void SendTrap(Discovery.Trap trap, string[] ips)
        {
            // One call sends the trap's OID and varbinds to all of the addresses.
            m_trapsApi.SendSnmpTrap(ips, trap.Oid, trap.Varbinds.ToArray());
        }
    }
}
