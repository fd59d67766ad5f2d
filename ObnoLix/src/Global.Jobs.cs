using System;
using System.Globalization;
using System.Web;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Backup;
using ServerLogic.Managers;
using ServerLogic.SiteLicenseService;
using ServerLogic.Utility;

namespace ObnoLix
{
    public partial class WebApiApplication
    {
        private static bool m_jobsStarted;

        /// <summary>
        /// Loads Configuration.xml and starts what runs by itself: the singletons whose
        /// constructors start threads, timers and listeners, and the scheduled jobs.
        /// </summary>
        partial void StartJobs()
        {
            try
            {
                // Alarms are held back for the first 60 seconds after this time.
                ConfigurationManager.UpTime = DateTime.Now;
                try
                {
                    ConfigurationManager.Instance.LoadConfiguration();
                }
                catch (Exception)
                {
                    // A database server without the program's database gets it through the
                    // program's own creation path, the installer's work on the original host.
                    // The failed first use of the database stays in this application domain, so
                    // the application restarts and the next request finds the database.
                    string dbName = ConfigWrapper.Instance.Read(ConfigWrapper.DB_NAME);
                    if (ConfigurationManager.Instance.GetDatabases().Exists(db => db.Name == dbName))
                        throw;
                    ConfigurationManager.Instance.CreateNewDatabase(dbName);
                    HttpRuntime.UnloadAppDomain();
                    return;
                }
                MapsManager.Instance.IsDebugLogEnabled = ConfigurationManager.Instance.IsDebugLogEnabled;

                // Threads without a culture of their own (timers, pool threads) use the server
                // language, as the jobs do (TimedJob sets it on each run).
                CultureInfo culture = new CultureInfo(ConfigurationManager.Instance.CurrentCulture);
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;

                // The one-second tick first, then the singletons that start work when first used.
                GC.KeepAlive(ScheduledEventManager.Instance);
                GC.KeepAlive(LicensingManager.Instance);
                GC.KeepAlive(ScannerManager.Instance);
                GC.KeepAlive(DiscoveryManager.Instance);
                GC.KeepAlive(TrapsManager.Instance);
                GC.KeepAlive(WorkOrdersManager.Instance);
                GC.KeepAlive(AutoDetectionManager.Instance);
                m_jobsStarted = true;

                BackupManager.Instance.StartScheduler();
                CleanupManager.Instance.StartScheduler();
                DiscoveryManager.Instance.StartScheduler();
                SwitchDiscoveryManager.Instance.StartScheduler();
                HistoryCollector.Instance.StartScheduler();
                DashboardAlarmCollector.Instance.StartScheduler();
                SmtpManager.Instance.StartScheduler();
                UserSynchronizationManager.Instance.StartScheduler();
                ReportGenerationManager.StartAllScheduling();
            }
            catch (Exception ex)
            {
                // The site still answers (scanners, sign-in) when a job can't start; the cause is
                // written to Logs/Debug.log whatever the DebugLog setting.
                LogDebug.Write(true, ex);
            }
        }

        /// <summary>
        /// Stops the timers, threads and schedules StartJobs started.
        /// </summary>
        partial void StopJobs()
        {
            if (!m_jobsStarted)
                return;
            ScheduledEventManager.Instance.Dispose();
            ReportGenerationManager.StopAllScheduling();
            DiscoveryManager.Instance.Close();
            WorkOrdersManager.Instance.StopWOThread();
            AutoDetectionManager.Instance.StopThread();
            LicensingManager.Instance.StopTimer();
        }
    }
}
