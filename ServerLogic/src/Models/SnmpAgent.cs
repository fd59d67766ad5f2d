/*
 * Entity model of the server's single SNMP agent, exposing the MIB-II system group. Name, contact
 * and location are stored, while description, object id and services are computed on each read.
 * GetSnmpVarBinds packs all seven values into bindings, and the timestamp is reset on
 * deserialization.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using SnmpProxyAPI;
using SnmpProxyAPI.MessageConstants;
using CommonServersLib.Translations;
using CommonServersLib.Brands;
using ServerLogic.Discovery;

namespace ServerLogic.Models
{
    [DataContract]
    public class SnmpAgent : EntityObject
    {
        private const string CONFIGURATION_FILE = "Configuration.xml";
        /// <summary>
        /// Joined with the BrandName setting to form the translation key for SysDescription, so
        /// brand X reads message SNMP_DESC_X.
        /// </summary>
        private const string SYS_DESCRIPTION_PREFIX = "SNMP_DESC_";

        // id always must be 1 because we only have one snmp server
        private int m_id;
        private string m_sysName;
        private string m_sysContact;
        private string m_sysLocation;

        private DateTime m_timestamp;

        [DataMember]
        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        [DataMember]
        public string SysName
        {
            get { return m_sysName; }
            set { m_sysName = value; }
        }

        [DataMember]
        public string SysContact
        {
            get { return m_sysContact; }
            set { m_sysContact = value; }
        }

        [DataMember]
        public string SysLocation
        {
            get { return m_sysLocation; }
            set { m_sysLocation = value; }
        }

        [DataMember]
        public string SysDescription
        {
            get { return TranslationManager.GetMessage(SYS_DESCRIPTION_PREFIX + BrandConfManager.Instance.Read("BrandName")); }
            // The computed properties' setters drop the value. DataContractSerializer needs a
            // setter on each data-member property, and the value is recomputed on every read.
            set { }
        }

        [DataMember]
        public string SysObjectId
        {
            get 
            { 
                return BrandConfManager.Instance.Read("SnmpOID"); 
            }
            set { }
        }

        [DataMember]
        public int SysServices
        {
            get
            {
                // Fixed at 1, which in the system group's services field sets only the layer-1
                // bit.
                return 1;
            }
            set { }
        }

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public SnmpAgent()
        {
            m_id = 1;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContractSerializer fills objects without running the constructor, so this hook
            // is what stamps an arriving agent with the current UTC time.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Ignores both arguments and returns the agent held by SnmpAgentManager.
        /// </summary>
        public static SnmpAgent GetSnmpAgent(int id, WebEntities context)
        {
            return SnmpAgentManager.Instance.GetSnmpAgent();
        }

        public SnmpVarBind[] GetSnmpVarBinds()
        {
            // Bindings follow the system group OIDs .1 to .7, and uptime at .3 is always sent as 0
            // ticks. Description and object id are read afresh from brand configuration on each
            // call.
            return new SnmpVarBind[] {
                new SnmpVarBind("1.3.6.1.2.1.1.1.0", SnmpType.ASN_OCTET_STRING, SysDescription),
                new SnmpVarBind("1.3.6.1.2.1.1.2.0", SnmpType.ASN_OBJECT_ID, SysObjectId),
                new SnmpVarBind("1.3.6.1.2.1.1.3.0", SnmpType.ASN_TIMETICKS, 0),
                new SnmpVarBind("1.3.6.1.2.1.1.4.0", SnmpType.ASN_OCTET_STRING, SysContact),
                new SnmpVarBind("1.3.6.1.2.1.1.5.0", SnmpType.ASN_OCTET_STRING, SysName),
                new SnmpVarBind("1.3.6.1.2.1.1.6.0", SnmpType.ASN_OCTET_STRING, SysLocation),
                new SnmpVarBind("1.3.6.1.2.1.1.7.0", SnmpType.ASN_INTEGER, SysServices)};
        }
    }
}
