/*
 * Request holds the counters shared by pending discovery requests, and DiscoveryRequest adds the
 * switches and the IP and MAC pairs gathered for them. Each AddIpsMacs call counts one received
 * batch, and the request is finished when that count equals SubnetsNum. MapMacToIp then fills
 * empty port IPs from the gathered pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerLogic.Models;
using SnmpProxyAPI;
using Switch = ServerLogic.Models.Switch;

namespace ServerLogic {
    public abstract class Request {
        private static Random random = new Random();
        private int m_requestId;
        private int m_count;
        private int m_subnetsNum;
	    /// <summary>
	    /// Starts at -1, so IsGetSwitchesFinished stays false until the count is set and then
	    /// reaches zero.
	    /// </summary>
	    private int m_switchesGetCount = -1;
	    
	    public int RequestId {
            get { return m_requestId; }
            set { m_requestId = value; }
        }

        public bool IsFinished {
            get { return m_count == m_subnetsNum; }
        }

        public bool IsGetSwitchesFinished {
            get { return m_switchesGetCount == 0; }
        }

        public int Count {
            get { return m_count; }
            set { m_count = value; }
        }

        public int SubnetsNum {
            get { return m_subnetsNum; }
            set { m_subnetsNum = value; }
        }

	    public int GetSwitchesCount {
		    get { return m_switchesGetCount; }
		    set { m_switchesGetCount = value; }
	    }

        /// <summary>
        /// Ids are drawn at random from 10 to 9,999,999; the constructor does no uniqueness check.
        /// </summary>
        public Request() {
            RequestId = random.Next(10, 10000000);
        }

        public virtual void Clear() {
            
        }
    }

    public class DiscoveryRequest : Request {
        private List<string> m_ips = new List<string>();
        private List<string> m_macs = new List<string>();
        private List<Switch> m_switches = new List<Switch>();
        private RequestType m_requestType;

        public List<Switch> Switches {
            get { return m_switches; }
            set { m_switches = value; }
        }

        public RequestType Type {
            get { return m_requestType; }
            set { m_requestType = value; }
        }

		public int Timeout { get; set; }

        public DiscoveryRequest() {

        }

        public DiscoveryRequest(int subnetsNum) {
            SubnetsNum = subnetsNum;
        }

        /// <summary>
        /// The IPs and MACs are kept as parallel lists, so both arrays must match in order and
        /// length for MapMacToIp to pair them correctly.
        /// </summary>
        public void AddIpsMacs(string[] ips, string[] macs) {
            Count++;
            m_ips.AddRange(ips);
            m_macs.AddRange(macs);
        }

        /// <summary>
        /// Only ports with a null or empty Ip are filled, using the IP at the index of the first
        /// matching MAC; ports whose MAC is not found are left as they are.
        /// </summary>
        public void MapMacToIp(Switch sw) {
            foreach (SwitchPortData portData in sw.PortsData) {
                if (portData.Ip == "" || portData.Ip == null) {
                    int index = m_macs.IndexOf(portData.Mac);
                    if (index >= 0) {
                        portData.Ip = m_ips.ElementAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Both lists and the switch list are set to null, so the request must not be used again
        /// after Clear.
        /// </summary>
        public override void Clear() {
            m_ips.Clear();
            m_ips = null;

            m_macs.Clear();
            m_macs = null;

            foreach (Switch sw in m_switches) {
                sw.ClearPortData();
            }
            m_switches.Clear();
            m_switches = null;
        }
    }
}
