/*
 * Holds one shared in-memory copy of the SNMP agent's system name, location and contact, loads it
 * from configuration when the singleton is built, and passes its varbinds to DiscoveryManager to
 * open the agent. An update made outside the MIB first sends the changed values as an SNMP set to
 * the local agent. Every update then overwrites the cached copy and writes it back to
 * configuration. It also records the change through ChangeMonitor in a database context, saves it,
 * and logs it against the current user.
 */
using System.Collections.Generic;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.Security;
using ServerLogic.Utility;
using SnmpProxyAPI;
using SnmpProxyAPI.MessageConstants;
using System.Diagnostics;
using CommonServersLib.Brands;

namespace ServerLogic.Discovery
{
    public class SnmpAgentManager
    {
        private const int COMM_PORT = 2243;

        private const string CONFIGURATION_FILE = "Configuration.xml";

        private static SnmpAgent m_snmpAgentData = new SnmpAgent();

        /// <summary>
        /// Static initializers run in textual order, so m_snmpAgentData already exists when this
        /// constructor calls LoadFromConfig; if this field came first, the later initializer would
        /// replace the loaded values with an empty SnmpAgent.
        /// </summary>
        private static SnmpAgentManager m_Instanse = new SnmpAgentManager();

        public static SnmpAgentManager Instance
        {
            get { return m_Instanse; }
        }

        private SnmpAgentManager()
        {
            Init();
        }
        
        /// <summary>
        /// Reloading replaces the cached object, so an SnmpAgent returned earlier by GetSnmpAgent
        /// no longer reflects later updates.
        /// </summary>
        public void Init()
        {
            LoadFromConfig();
            DiscoveryManager.Instance.OpenSnmpAgent(m_snmpAgentData.GetSnmpVarBinds());
        }

        /// <summary>
        /// Returns the live cached instance, so a caller who edits it changes shared state without
        /// it being saved to configuration.
        /// </summary>
        public SnmpAgent GetSnmpAgent()
        {
            return m_snmpAgentData;
        }

        /// <summary>
        /// When isFromMib is true, no SNMP set is sent; the cache, configuration, change record and
        /// log are still updated.
        /// </summary>
        public void UpdateSnmpAgent(SnmpAgent agent, bool isFromMib)
        {
            if (!isFromMib)
            {
                // Each field is compared with the cached value and becomes a varbind only if it
                // differs. The OIDs are MIB-II sysName, sysLocation and sysContact. For example,
                // if only the location changes, one varbind is sent. If nothing changes, SnmpSet
                // still receives an empty array.
                List<SnmpVarBind> varbinds = new List<SnmpVarBind>();
                if (m_snmpAgentData.SysName != agent.SysName)
                {
                    varbinds.Add(new SnmpVarBind("1.3.6.1.2.1.1.5.0", SnmpType.OctetString, agent.SysName));
                }
                if (m_snmpAgentData.SysLocation != agent.SysLocation)
                {
                    varbinds.Add(new SnmpVarBind("1.3.6.1.2.1.1.6.0", SnmpType.OctetString, agent.SysLocation));
                }
                if (m_snmpAgentData.SysContact != agent.SysContact)
                {
                    varbinds.Add(new SnmpVarBind("1.3.6.1.2.1.1.4.0", SnmpType.OctetString, agent.SysContact));
                }
                DiscoveryManager.Instance.SnmpSet("127.0.0.1", varbinds.ToArray());
            }
            // The comparisons above must run before these assignments, because afterwards the
            // cache already equals the incoming agent.
            m_snmpAgentData.SysName = agent.SysName;
            m_snmpAgentData.SysLocation = agent.SysLocation;
            m_snmpAgentData.SysContact = agent.SysContact;
            SaveToConfig();
            // The same context supplies the change record and the current user for the log, and it
            // is released when the wrapper is disposed.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                ChangeMonitor.Instance.SetChange(context, m_snmpAgentData, ChangeStatus.Update);
                context.SaveChanges();
                LogManager.AddLog(Category.User, LogCategory.SNMP, TranslationManager.GetLog("Log_SnmpAgentUpdated"), UserManager.GetCurrentUser(context), TraceEventType.Information);
            }
        }

        /// <summary>
        /// A key absent from the returned dictionary leaves that property at the default of a new
        /// SnmpAgent; the "ServerName" key maps to SysName.
        /// </summary>
        private void LoadFromConfig()
        {
            m_snmpAgentData = new SnmpAgent();
            Dictionary<string, string> dict = ConfigWrapper.Instance.Read("ServerName", "SysLocation", "SysContact");
            foreach (var item in dict)
            {
                if (item.Key == "ServerName")
                {
                    m_snmpAgentData.SysName = item.Value;
                }
                if (item.Key == "SysLocation")
                {
                    m_snmpAgentData.SysLocation = item.Value;
                }
                if (item.Key == "SysContact")
                {
                    m_snmpAgentData.SysContact = item.Value;
                }
            }
        }
        
        /// <summary>
        /// All three keys are written on every save, including the ones that did not change.
        /// </summary>
        private void SaveToConfig()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("ServerName", m_snmpAgentData.SysName);
            dict.Add("SysLocation", m_snmpAgentData.SysLocation);
            dict.Add("SysContact", m_snmpAgentData.SysContact);
            ConfigWrapper.Instance.Write(dict);
        }
    }
}
