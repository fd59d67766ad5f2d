/*
 * Singleton heartbeat for all timed jobs. A one-second auto-reset timer fires a handler that
 * enables alarms after the first minute of uptime, checks scanners, and calls ExecuteIfNeeded on
 * every job registered through AddJob.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ServerLogic.Models;
#pragma warning disable 1591

namespace ServerLogic
{
    public class ScheduledEventManager : IDisposable
    {
        private System.Timers.Timer m_schedulingTimer;
        private List<TimedJob> m_timedJobs;
        /// <summary>
        /// TimedJob's constructor calls AddJob on this instance, so it exists before any job is
        /// registered.
        /// </summary>
        private static ScheduledEventManager m_Instanse = new ScheduledEventManager();

        public static ScheduledEventManager Instance
        {
            get
            {
                return m_Instanse;
            }
        }

        private ScheduledEventManager()
        {
            m_timedJobs = new List<TimedJob>();
            m_schedulingTimer = new System.Timers.Timer();
            m_schedulingTimer.Elapsed += new ElapsedEventHandler(ScheduledActionHandler);

            m_schedulingTimer.Interval = 1000;
            // AutoReset with a 1000 ms interval raises a tick every second until Dispose disables
            // the timer.
            m_schedulingTimer.AutoReset = true;
            m_schedulingTimer.Enabled = true;

            System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            System.Web.Configuration.GlobalizationSection section = System.Web.Configuration.WebConfigurationManager.GetWebApplicationSection("system.web/globalization") as System.Web.Configuration.GlobalizationSection;

            // Sets the culture from the globalization section only on the thread running this
            // constructor; timer ticks run on thread-pool threads, and TimedJob sets the culture
            // again on its worker threads.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(section.Culture);
        }

        public void Dispose()
        {
            m_schedulingTimer.Enabled = false;
            m_schedulingTimer.Dispose();
        }

        public void AddJob(TimedJob timedJob)
        {
            m_timedJobs.Add(timedJob);
        }

        private void ScheduledActionHandler(object sender, ElapsedEventArgs e)
        {
            // AllowAlarms is switched on once more than 60 seconds have passed since UpTime and is
            // never switched off here.
            if (!ConfigurationManager.AllowAlarms)
            {
                // Allow needed after 60 seconds
                if ((DateTime.Now - ConfigurationManager.UpTime).TotalSeconds > 60)
                {
                    ConfigurationManager.AllowAlarms = true;
                }
            }


            // Scanner checks run on every tick, before any job is considered.
            ScannerManager.Instance.CheckScanners();

            foreach (TimedJob timedJob in m_timedJobs)
            {
                if (timedJob.GetJobName().Equals("History"))
                {
                    if (DateTime.Now.Minute%2 == 1)
                    {
                        Task.Delay(1000*60);
                    }
                }
                timedJob.ExecuteIfNeeded();
            }
        }
    }
}
