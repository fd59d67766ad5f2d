/*
 * Holds the data for one request derived from Request: a switch port id, an IP address and a
 * connection flag, all three set by the constructor, plus an ActionTime that a caller can assign
 * later.
 */
using System;
using System.Web;

namespace ServerLogic
{
    public class IcmpRequest : Request
    {
        private string m_ip;
        private int m_switchPortId;
        private bool m_isConn;
        /// <summary>
        /// This stays at DateTime.MaxValue, which is later than any real time, until ActionTime is
        /// assigned, because the constructor never sets it.
        /// </summary>
        private DateTime m_actionTime = DateTime.MaxValue;

        public string Ip
        {
            get { return m_ip; }
            set { m_ip = value; }
        }

        public int SwPortId
        {
            get { return m_switchPortId; }
            set { m_switchPortId = value; }
        }

        public bool Connection
        {
            get { return m_isConn; }
            set { m_isConn = value; }
        }

        public DateTime ActionTime
        {
            get { return m_actionTime; }
            set { m_actionTime = value; }
        }

        public IcmpRequest(int swPortId, string ip, bool isConn)
        {
            SwPortId = swPortId;
            Ip = ip;
            Connection = isConn;
        }
    }
}
