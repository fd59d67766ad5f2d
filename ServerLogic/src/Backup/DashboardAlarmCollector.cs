/*
 * Runs as the timed job "Alarm". When the licensing manager yields a non-empty dashboard key, it
 * asks the database context to collect dashboard alarms since the previous run, then queues
 * DashboardManager.SendAlarmToDashboard on the thread pool. The last-update time is the only state
 * kept between runs. Any exception from a run goes to the debug log and is not rethrown.
 */
using System;
using System.Threading;
using CommonServersLib;
using ServerLogic.Managers;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Backup
{
    public class DashboardAlarmCollector: TimedJob
    {
        public static int DEFAULT_FREQUENCY = 2;

        private const string ALARM_JOB_NAME = "Alarm";

        private static DashboardAlarmCollector m_Instanse = new DashboardAlarmCollector();
        public static DashboardAlarmCollector Instance { get { return m_Instanse; } }

        /// <summary>
        /// Handed to each collection, then moved to the time that collection started; the first
        /// run uses the creation time.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now;

        public DashboardAlarmCollector()
        {
            JobName = ALARM_JOB_NAME;
        }

        public void SendDataToDashboard()
        {
            ThreadPool.QueueUserWorkItem(DashboardManager.SendAlarmToDashboard);
        }

        protected override void Execute()
        {
            try
            {
                var key = LicensingManager.Instance.GetDashboardKey();
                if (string.IsNullOrEmpty(key)) return;

                using (var wrapper = new Models.WebEntityWrapper())
                {
                    // Taken before the collection so the next window starts where this run began.
                    // If the collection call throws, _lastUpdate keeps its old value and the same
                    // window is covered again on the next run.
                    var runStart = DateTime.Now;
                    wrapper.Context.CollectDashboardAlarms(_lastUpdate);
                    _lastUpdate = runStart;
                }

                ThreadPool.QueueUserWorkItem(DashboardManager.SendAlarmToDashboard);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }
    }
}
