// Stand-in for the SNMP proxy client library (SnmpProxyAPI) of the original installation: the data
// types that the project and the listener callbacks use. See SnmpApi.cs for how requests are
// answered.
using SnmpProxyAPI.MessageConstants;

namespace SnmpProxyAPI.MessageConstants
{
    /// <summary>
    /// Syntax of a varbind value; the numbers are the ASN.1/SNMP tags, so the two spellings of
    /// OCTET STRING (and of INTEGER) are the same value.
    /// </summary>
    public enum SnmpType
    {
        Integer = 0x02,
        ASN_INTEGER = 0x02,
        OctetString = 0x04,
        ASN_OCTET_STRING = 0x04,
        ASN_OBJECT_ID = 0x06,
        ASN_TIMETICKS = 0x43
    }
}

namespace SnmpProxyAPI
{
    /// <summary>
    /// One object of an SNMP message: its OID (dotted, with or without a leading dot), syntax and
    /// value.
    /// </summary>
    public class SnmpVarBind
    {
        public SnmpVarBind(string oid, SnmpType type, object value)
        {
            Oid = oid;
            Type = type;
            Value = value;
        }

        public string Oid { get; private set; }

        public SnmpType Type { get; private set; }

        public object Value { get; private set; }
    }

    /// <summary>
    /// One forwarding-table entry of a discovered switch: a MAC address seen on a port and, when
    /// known, the IP address that answered with that MAC ("" otherwise).
    /// </summary>
    public class SwitchPortData
    {
        public SwitchPortData(string mac, string ip, int port)
        {
            Mac = mac;
            Ip = ip;
            Port = port;
        }

        public string Mac { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }
    }

    /// <summary>
    /// Receives the answers of SnmpApi requests. Each call comes on a worker thread with the
    /// request id that was given to the request (0 for SnmpApi calls made without one).
    /// </summary>
    public interface SnmpApiListener
    {
        /// <summary>Answer of a discovery that reads the whole system group of every responder.</summary>
        void OnFullSnmpDiscovery(string[] ips, string[] macs, SnmpVarBind[][] varbinds, int requestId);

        /// <summary>Answer of SendSnmpQuery with isTable: one array of column values per table row.</summary>
        void OnSnmpTableGet(string ip, SnmpVarBind[][] varbinds, int errorCode, int requestId);

        /// <summary>A trap received from an agent.</summary>
        void OnSnmpTrap(string source, long timeReceived, SnmpVarBind[] parameters);

        /// <summary>Answer of SendSnmpCommand (SNMP set).</summary>
        void OnSnmpCommand(string ip, int errorCode, int requestId);

        /// <summary>Answer of SendSnmpQuery without isTable.</summary>
        void OnSnmpGet(string ip, SnmpVarBind[] varbinds, int errorCode, int requestId);

        /// <summary>Addresses (and their MACs) that answered an ICMP sweep.</summary>
        void OnIcmpDiscovery(string[] ips, string[] macs, int requestId);

        /// <summary>Addresses of a sweep that answered SNMP, with their system group.</summary>
        void OnSnmpDiscovery(string[] ips, string[] macs, SnmpVarBind[][] varbinds, int requestId);

        /// <summary>Forwarding tables of the named switches found by StartSpecificPbDiscovery.</summary>
        void OnSpecificPbDiscovery(string[] ips, SwitchPortData[][] switchesData, int requestId);

        /// <summary>The system group of the local agent was changed by a manager.</summary>
        void OnAgentChange(SnmpVarBind[] varbinds);
    }
}
