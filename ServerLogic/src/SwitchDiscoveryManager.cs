/*
 * Runs as a singleton timed job. On each Execute it queues a Scheduled discovery request in
 * DiscoveryManager for each switch returned by GetSwitches(false). Switches whose IP is null or
 * empty are skipped.
 */
using System.Linq;
using ServerLogic.Models;

namespace ServerLogic
{
    public class SwitchDiscoveryManager : TimedJob
    {
        private static SwitchDiscoveryManager m_Instanse = new SwitchDiscoveryManager();

        private const string DISCOVERY_JOB_NAME = "SwitchDiscovery";

        public static SwitchDiscoveryManager Instance
        {
            get { return m_Instanse; }
        }

        private SwitchDiscoveryManager()
        {
            // This name identifies the job to the TimedJob base.
            JobName = DISCOVERY_JOB_NAME;
        }

        protected override void Execute()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var switches = SwitchManager.GetSwitches(false).Where(s => s.IP != "" && s.IP != null);
                foreach (var sw in switches)
                {
                    DiscoveryManager.Instance.AddSwitchRequest(sw, RequestType.Scheduled);
                }
            }
        }
    }
}
