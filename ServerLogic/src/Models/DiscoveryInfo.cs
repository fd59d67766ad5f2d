/*
 * Groups a list of subnets with a scheduling configuration. The constructor starts with an empty
 * subnet list, while SchedulingConfig stays null until it is set.
 */
using System.Collections.Generic;
using CommonServersLib;

namespace ServerLogic.Models
{
    public class DiscoveryInfo
    {
        private List<Subnet> m_subnets;

        private ScheduledBackup m_schedulingConfig;

        public List<Subnet> Subnets
        {
            get { return m_subnets; }
            set { m_subnets = value; }
        }

        public ScheduledBackup SchedulingConfig
        {
            get { return m_schedulingConfig; }
            set { m_schedulingConfig = value; }
        }

        public DiscoveryInfo()
        {
            m_subnets = new List<Subnet>();
        }
    }
}
