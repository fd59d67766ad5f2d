/*
 * Defines two DiscoveryRequest kinds. GlobalRequest carries a subnet count and a batch of
 * switches. SwitchRequest copies one switch's id, name, IP and MAC when it is built, sets its
 * request type, and adds that switch to the inherited Switches list.
 */
using System;

namespace ServerLogic
{
    public class GlobalRequest : DiscoveryRequest
    {
        /// <summary>
        /// This leaves SubnetsNum and Switches at whatever DiscoveryRequest gives them.
        /// </summary>
        public GlobalRequest()
        {
        }

        public GlobalRequest(int subnetsNum, System.Collections.Generic.List<Models.Switch> switches)
        {
            SubnetsNum = subnetsNum;
            // Only the switch references are appended. A null list throws ArgumentNullException.
            Switches.AddRange(switches);
        }
    }

    public class SwitchRequest : DiscoveryRequest
    {
        private int m_id;
        private string m_name;
        private string m_ip;
        private string m_mac;
        private bool m_started;
        private DateTime m_sendTime;

        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Ip
        {
            get { return m_ip; }
            set { m_ip = value; }
        }

        public string Mac
        {
            get { return m_mac; }
            set { m_mac = value; }
        }

        public bool Started
        {
            get { return m_started; }
            set { m_started = value; }
        }

        public DateTime SendTime
        {
            get { return m_sendTime; }
            set { m_sendTime = value; }
        }

        public SwitchRequest(RequestType type, Models.Switch sw)
        {
            Id = sw.EquipID;
            Name = sw.EquipName;
            Ip = sw.IP;
            Mac = sw.MAC;
            Type = type;
            // Local time plus two seconds, so a request built at 10:00:00 gets a SendTime of
            // 10:00:02.
            SendTime = DateTime.Now.AddSeconds(2);
            Switches.Add(sw);
        }
    }
}
