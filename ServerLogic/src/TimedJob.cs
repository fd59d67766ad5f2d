/*
 * Base class for jobs driven by the one-second tick of ScheduledEventManager and timed by a
 * ScheduledBackup row matched on job name. StartScheduler computes the next due date from that row
 * and enables the job. On a tick after that date, ExecuteIfNeeded disables the job and runs
 * Execute on a thread-pool thread. If Execute returns normally, it then calls StartScheduler to
 * set the following date. m_lockObject guards the enabled flag that ExecuteIfNeeded clears before
 * queueing a run.
 */
using System;
using ServerLogic.Models;
using System.Linq;
using System.Threading;

namespace ServerLogic
{
    public abstract class TimedJob
    {
        private readonly object m_lockObject = new object(); 
        private DateTime m_eventDate;
        private string m_jobName;
        private bool m_isEnabled;

        protected abstract void Execute();

        /// <summary>
        /// Runs before the derived constructor, so each job is registered before its JobName is
        /// set.
        /// </summary>
        public TimedJob()
        {
            ScheduledEventManager.Instance.AddJob(this);
        }

        public void StartScheduler(bool isStartImmediately = false)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                ScheduledBackup schedule = wrapper.Context.ScheduledBackup.FirstOrDefault(s => s.JobName == m_jobName);
                // With no row for this job name, the enabled flag and due date are left unchanged.
                if (schedule != null)
                {
                    if (!isStartImmediately)
                    {
                        m_eventDate = schedule.CalculateScheduledDate();
                    }
                    else
                    {
                        // Immediate start means due 10 seconds from now; called at 12:00:00, the
                        // job runs on the first tick at or after 12:00:10.
                        m_eventDate = DateTime.Now.AddSeconds(10);
                    }
                    lock (m_lockObject)
                    {
                        m_isEnabled = true;
                    }
                }
            }
        }

        public void StopScheduler()
        {
            lock (m_lockObject)
            {
                m_isEnabled = false;
            }
        }

        public void ExecuteIfNeeded()
        {
            lock (m_lockObject)
            {
                if (m_isEnabled && m_eventDate <= DateTime.Now)
                {
                    // The lock is reentrant for the same thread, so StopScheduler can take it
                    // again here; clearing the flag first keeps later ticks from queueing another
                    // run.
                    StopScheduler();
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        // The configured culture is applied to the worker thread for each run.
                        ConfigurationManager.Instance.SetCulture(Thread.CurrentThread);
                        try
                        {
                            Execute();
                        }
                        catch (Exception ex)
                        {
                            CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                            // Returning skips StartScheduler, so after a failure the job stays
                            // disabled until something calls StartScheduler again.
                            return;
                        }
                        StartScheduler();
                    });
                }
            }
        }

        protected String JobName
        {
            get
            {
                return m_jobName;
            }
            set
            {
                m_jobName = value;
            }
        }

        public String GetJobName()
        {
            return m_jobName;
        }
        /// <summary>
        /// Saves the new schedule to the row and records the change. It then restarts only an
        /// enabled job so its due date is recomputed; a disabled job keeps its state.
        /// </summary>
        public void UpdateSchedulingTime(SchedulingType type, int frequency, int monthInYear = 0, DayOfWeek dayOfWeek = DayOfWeek.Sunday, int dayInMonth = 0, int hour = 0)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                ScheduledBackup schedule = context.ScheduledBackup.FirstOrDefault(s => s.JobName == m_jobName);
                if (schedule != null)
                {
                    schedule.UpdateSceduler(type, frequency, monthInYear, dayOfWeek, dayInMonth, hour);
                    ChangeMonitor.Instance.SetChange(context, schedule, ChangeStatus.Update);
                    context.SaveChanges();
                    lock (m_lockObject)
                    {
                        if (m_isEnabled)
                        {
                            StopScheduler();
                            StartScheduler();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no row has this job name.
        /// </summary>
        public ScheduledBackup GetScheduledBackup()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.ScheduledBackup.FirstOrDefault(s => s.JobName == m_jobName);
            }
        }
    }
}
