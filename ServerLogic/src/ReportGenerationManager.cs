/*
 * Keeps one scheduled job per ScheduledBackup row whose JobName starts with RepGen, and each job
 * generates the report template whose schedule carries that name. The static list is the shared
 * registry. StartAllScheduling rebuilds it from the database, AddToSchedule, RemoveFromSchedule
 * and UpdateSchedule look entries up by JobName, and StopAllScheduling disables them all. Each
 * constructed instance is also registered with ScheduledEventManager by the TimedJob constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerLogic.Models;
using CommonServersLib;
#pragma warning disable 1591

namespace ServerLogic {
    public class ReportGenerationManager : TimedJob
    {
        private const string REPORT_GENERATION_JOB_NAME_PREFIX = "RepGen";

        private static List<ReportGenerationManager> _reportGenerationManagers = new List<ReportGenerationManager>();
        public static List<ReportGenerationManager> ReportGenerationManagers
        {
            get
            {
                return _reportGenerationManagers;
            }
        }

        private ReportGenerationManager(string jobName)
        {
            JobName = jobName;
        }

        public static void StartAllScheduling()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                List<ScheduledBackup> reportGenerationSchedules = wrapper.Context.ScheduledBackup.Where(s => s.JobName.StartsWith(REPORT_GENERATION_JOB_NAME_PREFIX)).ToList();
                // Drops earlier entries so repeated calls rebuild the list from the database
                // rather than append to it.
                _reportGenerationManagers.Clear(); 
                foreach (ScheduledBackup schedule in reportGenerationSchedules)
                {
                    ReportGenerationManager rgm = new ReportGenerationManager(schedule.JobName);
                    // Reads the matching schedule row and sets the first due date.
                    rgm.StartScheduler();
                    _reportGenerationManagers.Add(rgm);
                }
            }
        }

        public static void StopAllScheduling()
        {
            foreach (ReportGenerationManager rgm in _reportGenerationManagers)
            {
                rgm.StopScheduler();
            }
        }

        public static void AddToSchedule(ReportTemplate reportTemplate)
        {
            // A template without a schedule or with an empty job name is ignored.
            if (reportTemplate == null ||
                reportTemplate.Schedule == null ||
                string.IsNullOrEmpty(reportTemplate.Schedule.JobName))
            {
                return;
            }
            // check if already exists.
            bool isExists = false;
            foreach (ReportGenerationManager rgm in _reportGenerationManagers)
            {
                if (rgm.JobName == reportTemplate.Schedule.JobName)
                {
                    isExists = true;
                    break;
                }
            }
            // Only a job name not yet in the list gets a manager, so adding the same template
            // twice starts one scheduler.
            if (!isExists)
            {
                ReportGenerationManager rgm = new ReportGenerationManager(reportTemplate.Schedule.JobName);
                _reportGenerationManagers.Add(rgm);
                rgm.StartScheduler();
            }
        }

        public static void RemoveFromSchedule(string jobNameToRemove)
        {
            foreach (ReportGenerationManager rgm in _reportGenerationManagers)
            {
                if (rgm.JobName == jobNameToRemove)
                {
                    rgm.StopScheduler();
                    // Removing inside foreach works here only because break leaves the loop at
                    // once; continuing would make the enumerator throw.
                    _reportGenerationManagers.Remove(rgm);
                    break;
                }
            }
        }

        public static void UpdateSchedule(string jobName, SchedulingType type, int frequency, int monthInYear, DayOfWeek dayOfWeek, int dayInMonth, int hour)
        {
            foreach (ReportGenerationManager rgm in _reportGenerationManagers)
            {
                if (rgm.JobName == jobName)
                {
                    // Every entry with this name is updated; UpdateSchedulingTime saves the row
                    // and restarts the scheduler if it was enabled.
                    rgm.UpdateSchedulingTime(type, frequency, monthInYear, dayOfWeek, dayInMonth, hour);
                }
            }
        }

        protected override void Execute()
        {
            try
            {
                using (WebEntityWrapper wrapper = new WebEntityWrapper())
                {
                    // Include loads the schedule along with the template; if no template carries
                    // this job name, the run does nothing.
                    ReportTemplate templateToGenerate = wrapper.Context.ReportTemplates.Include("Schedule").FirstOrDefault(rt => rt.Schedule != null && rt.Schedule.JobName == JobName);
                    if (templateToGenerate != null)
                    {
                        Managers.ReportManager.Instance.GenerateReport(templateToGenerate.ReportTemplateID);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged and the exception is swallowed, so TimedJob treats
                // the run as finished and schedules the next one.
                LogDebug.WriteInfo(ConfigurationManager.Instance.IsDebugLogEnabled, e.Message);
            }
        }
    }
}
