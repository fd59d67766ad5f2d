/*
 * Scheduled job that stores a history snapshot with the scanner online and offline counts and then
 * pushes data to the dashboard, but only when a dashboard key is present.
 */
using System.Threading;
using ServerLogic.Managers;
using ServerLogic.Models;
using System.Linq;
using System;
using ServerLogic.SiteLicenseService;
using CommonServersLib;

#pragma warning disable 1591

namespace ServerLogic
{
    public class HistoryCollector : TimedJob
    {
        
        private const string HISTORY_JOB_NAME = "History";
        private static HistoryCollector m_Instanse = new HistoryCollector();
        public static int DEFAULT_FREQUENCY = 2;


        public static HistoryCollector Instance
        {
            get
            {
                return m_Instanse;
            }
        }

        public HistoryCollector()
        {
            JobName = HISTORY_JOB_NAME;
        }

        /// <summary>
        /// On-demand send, queued on the thread pool with the flag set to true, while the scheduled
        /// path passes false.
        /// </summary>
        public void SendDataToDashboard()
        {
            ThreadPool.QueueUserWorkItem(state => DashboardManager.SendDataToDashboard(state, true));
        }

        protected override void Execute()
        {
            try
            {
                string key = LicensingManager.Instance.GetDashboardKey();
                // A null or empty key ends the run without reaching the exception handler, so
                // TimedJob reschedules as normal.
                if (key == null || key.Length == 0)
                {
                    // not registered as dashboard. 
                    return;
                }
                using (WebEntityWrapper wrapper = new WebEntityWrapper())
                {
                    wrapper.Context.CommandTimeout = 180;
                    wrapper.Context.CollectHistoryData(ScannerManager.Instance.OnlineNum, ScannerManager.Instance.OfflineNum);
                }
                // Queued only after the snapshot was stored; exceptions inside the queued send are
                // outside this try block.
                ThreadPool.QueueUserWorkItem(state => DashboardManager.SendDataToDashboard(state, false));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }

        /// <summary>
        /// True only when the History schedule row exists and its Type is not 0.
        /// </summary>
        public bool GetDataCollectionState()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                ScheduledBackup schedule = wrapper.Context.ScheduledBackup.Where(sb => sb.JobName == HISTORY_JOB_NAME).FirstOrDefault();
                if (schedule != null)
                {
                    return schedule.Type == 0 ? false : true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
