/*
 * Stores report templates, their optional schedules and the reports generated from them, and
 * produces the reports the report page loads. Each database change opens its own WebEntityWrapper:
 * it saves the entity, records it with ChangeMonitor.SetChange and saves again. Scheduled jobs are
 * started, rescheduled or removed through ReportGenerationManager only after that context has been
 * disposed. Report contents come from a ReportGenerator chosen by template category. Stored
 * reports are read from their ReportData bytes. Immediate reports are exported to a temp file
 * named by a GUID, so GetImmediateReportAgain can load them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonServersLib.Translations;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using ServerLogic.Models;
using ServerLogic.Reports;

namespace ServerLogic.Managers
{
    /// <summary>
    /// Report templates (with their optional schedule), the reports generated from them, and the
    /// reports the report page shows. A report is passed around in the CrystalReport export format,
    /// which is what GeneratedReport.ReportData holds.
    /// </summary>
    public class ReportManager
    {
        #region "Constructors"

        /// <summary>
        /// Created by the static field initializer before first use. Instance state is never
        /// touched, but GenerateReport and the report-page methods are instance methods, so callers
        /// reach them through this object.
        /// </summary>
        static ReportManager m_Instance = new ReportManager();

        /// <summary>
        /// The static instance of the ReportManager.
        /// </summary>
        public static ReportManager Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Private, so code outside the class can only get the object through Instance.
        /// </summary>
        private ReportManager() { }

        #endregion

        /// <summary>
        /// Immediate reports are kept as report_[guid].tmp in the temp folder, where CleanupManager
        /// deletes them after an hour.
        /// </summary>
        private const string TEMP_REPORT_FILE_FORMAT = "report_{0}.tmp";

        #region Report templates

        /// <summary>
        /// All report templates with their schedules and generated reports (without the report data).
        /// </summary>
        public static List<ReportTemplate> GetAllReportTemplates()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                // The Include calls load schedules and generated reports with the templates, and
                // ToList runs the query before the context is disposed. ReportData is not
                // included.
                return wrapper.Context.ReportTemplates.Include("Schedule").Include("GeneratedReports").OrderBy(rt => rt.Name).ToList();
            }
        }

        /// <summary>
        /// Adds the template (and its schedule) and starts the schedule's job.
        /// </summary>
        public static ReportTemplate AddReportTemplate(ReportTemplate reportTemplate)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                // The name is checked before anything is added, so a duplicate name throws and
                // leaves the database unchanged.
                CheckNameIsFree(context, reportTemplate);

                context.AddToReportTemplates(reportTemplate);
                // The template and its schedule are saved first. The second SaveChanges then
                // stores the change record made from the saved entity.
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, reportTemplate, ChangeStatus.Insert);
                context.SaveChanges();
            }

            // The job is only started once both saves have succeeded, so a failed save leaves no
            // job running for a template that was never stored.
            ReportGenerationManager.AddToSchedule(reportTemplate);
            return reportTemplate;
        }

        /// <summary>
        /// Updates the template and its schedule: a removed schedule stops its job, a new or renamed
        /// one starts a job, a changed one reschedules its job.
        /// </summary>
        public static ReportTemplate UpdateReportTemplate(ReportTemplate reportTemplate)
        {
            ReportTemplate existingTemplate;
            string oldJobName;
            // Kept aside because this schedule belongs to the detached template that was sent in.
            // Its values are copied onto the tracked entity below.
            ScheduledBackup newSchedule = reportTemplate.Schedule;

            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                existingTemplate = ReportTemplate.GetReportTemplateById(reportTemplate.ReportTemplateID, context);
                CheckNameIsFree(context, reportTemplate);

                existingTemplate.Name = reportTemplate.Name;
                existingTemplate.Category = reportTemplate.Category;
                existingTemplate.Filtering = reportTemplate.Filtering;
                existingTemplate.Charts = reportTemplate.Charts;
                existingTemplate.Status = reportTemplate.Status;

                ScheduledBackup oldSchedule = existingTemplate.Schedule;
                // The old job name is remembered so the job changes below can be worked out after
                // the context is gone.
                oldJobName = oldSchedule != null ? oldSchedule.JobName : null;
                if (newSchedule == null)
                {
                    if (oldSchedule != null)
                    {
                        context.DeleteObject(oldSchedule);
                    }
                }
                else
                {
                    // The values are copied, since the sent schedule belongs to the sent (detached) template.
                    ScheduledBackup schedule = oldSchedule;
                    if (schedule == null)
                    {
                        // Only made when the template had no schedule. The assignments that follow
                        // then set every field on both new and existing schedules alike.
                        schedule = ScheduledBackup.CreateScheduledBackup(0, newSchedule.Type, newSchedule.Frequency, newSchedule.Hour, newSchedule.JobName);
                        existingTemplate.Schedule = schedule;
                    }
                    schedule.Type = newSchedule.Type;
                    schedule.Frequency = newSchedule.Frequency;
                    schedule.MonthInYear = newSchedule.MonthInYear;
                    schedule.DayOfWeek = newSchedule.DayOfWeek;
                    schedule.DayInMonth = newSchedule.DayInMonth;
                    schedule.Hour = newSchedule.Hour;
                    schedule.JobName = newSchedule.JobName;
                }
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, existingTemplate, ChangeStatus.Update);
                context.SaveChanges();
            }

            // Job changes by case: old "A" and no new schedule removes A. Old "A" and new "B"
            // removes A, then AddToSchedule starts B. Old "A" and new "A" reschedules A. No old
            // job and new "B" only adds B.
            if (oldJobName != null && (newSchedule == null || newSchedule.JobName != oldJobName))
            {
                ReportGenerationManager.RemoveFromSchedule(oldJobName);
            }
            if (newSchedule != null)
            {
                // A kept job name means the job already exists, so its timing is updated. Null
                // month, weekday and day fields become 0, and weekday 0 is DayOfWeek.Sunday.
                if (newSchedule.JobName == oldJobName)
                {
                    ReportGenerationManager.UpdateSchedule(newSchedule.JobName, (SchedulingType)newSchedule.Type, newSchedule.Frequency,
                        newSchedule.MonthInYear ?? 0, (DayOfWeek)(newSchedule.DayOfWeek ?? 0), newSchedule.DayInMonth ?? 0, newSchedule.Hour);
                }
                // Starts the job when there is none of this name yet.
                ReportGenerationManager.AddToSchedule(existingTemplate);
            }
            return existingTemplate;
        }

        /// <summary>
        /// Deletes the template, its schedule (stopping the job) and every report generated from it.
        /// </summary>
        public static void DeleteReportTemplateWithItsGeneratedReports(int reportTemplateId)
        {
            string jobName = null;
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                ReportTemplate reportTemplate = ReportTemplate.GetReportTemplateById(reportTemplateId, context);
                // The generated reports are loaded before deletion. ToList copies them, so
                // deleting entries does not change the collection while it is being enumerated.
                reportTemplate.GeneratedReports.Load();

                foreach (GeneratedReport generatedReport in reportTemplate.GeneratedReports.ToList())
                {
                    DeleteGeneratedReport(context, generatedReport);
                }
                if (reportTemplate.Schedule != null)
                {
                    jobName = reportTemplate.Schedule.JobName;
                    context.DeleteObject(reportTemplate.Schedule);
                }
                // The reports, their data, the schedule and the template are all removed in the
                // single SaveChanges below, together with their change records.
                context.DeleteObject(reportTemplate);

                ChangeMonitor.Instance.SetChange(context, reportTemplate, ChangeStatus.Delete);
                context.SaveChanges();
            }

            // The job is removed only after the deletions have been saved.
            if (jobName != null)
            {
                ReportGenerationManager.RemoveFromSchedule(jobName);
            }
        }

        #endregion

        #region Generated reports

        /// <summary>
        /// Generates the template's report now and stores it as a GeneratedReport named
        /// "[template]_[yyyy-MM-dd]_[HH-mm-ss]".
        /// </summary>
        public GeneratedReport GenerateReport(int reportTemplateId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                ReportTemplate reportTemplate = ReportTemplate.GetReportTemplateById(reportTemplateId, context);

                ReportGenerator generator = CreateGenerator((ReportTemplateCategory)reportTemplate.Category);
                // A template with no filtering is generated with an empty filter string.
                generator.Generate(reportTemplate.Filtering ?? String.Empty, reportTemplate.Charts);

                // One timestamp is used for both the name and CreationDate so they agree. At
                // 14:05:09 the name ends in "_14-05-09".
                DateTime now = DateTime.Now;
                string reportName = String.Format("{0}_{1}_{2}", reportTemplate.Name, now.ToString("yyyy-MM-dd"), now.ToString("HH-mm-ss"));
                GeneratedReport generatedReport = GeneratedReport.CreateGeneratedReport(0, reportName, now);
                context.AddToGeneratedReports(generatedReport);
                // The bytes from GetData are saved in a separate ReportData row, attached to the
                // report and stored by the same SaveChanges.
                ReportData reportData = ReportData.CreateReportData(0);
                reportData.Data = generator.GetData();
                generatedReport.ReportData = reportData;
                generatedReport.ReportTemplate = reportTemplate;

                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, generatedReport, ChangeStatus.Insert);
                context.SaveChanges();

                return generatedReport;
            }
        }

        /// <summary>
        /// Deletes a generated report and its data.
        /// </summary>
        public static void DeleteReport(int reportId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                GeneratedReport generatedReport = GeneratedReport.GetGeneratedReportById(reportId, context);
                // DeleteGeneratedReport deletes the report and its data and records the change.
                // This SaveChanges stores all of it together.
                DeleteGeneratedReport(context, generatedReport);
                context.SaveChanges();
            }
        }

        #endregion

        #region Reports of the report page

        /// <summary>
        /// Loads into reportDocument the stored report of that name, or else a report generated now
        /// from the template of that name.
        /// </summary>
        public void GetReportTemplateBasedReport(ReportDocument reportDocument, string reportName)
        {
            byte[] data;
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                // Generated names include a timestamp, but if several reports share a name, the
                // newest by CreationDate is used.
                GeneratedReport generatedReport = context.GeneratedReports.Include("ReportData")
                    .Where(r => r.Name == reportName).OrderByDescending(r => r.CreationDate).FirstOrDefault();
                // A report without stored data is treated as missing, and the code falls back to
                // generating one from a template with that name.
                if (generatedReport != null && generatedReport.ReportData != null && generatedReport.ReportData.Data != null)
                {
                    data = generatedReport.ReportData.Data;
                }
                else
                {
                    ReportTemplate reportTemplate = context.ReportTemplates.FirstOrDefault(rt => rt.Name == reportName);
                    if (reportTemplate == null)
                    {
                        // If no translation is found for the key, the English text is used as the
                        // format string.
                        throw new InvalidOperationException(
                            String.Format(TranslationManager.GetException("Report_TemplateNotExists") ?? "Report template '{0}' does not exist", reportName));
                    }
                    ReportGenerator generator = CreateGenerator((ReportTemplateCategory)reportTemplate.Category);
                    generator.Generate(reportTemplate.Filtering ?? String.Empty, reportTemplate.Charts);
                    data = generator.GetData();
                }
            }

            // A new GUID per call keeps concurrent loads from sharing a file. The finally block
            // deletes the file even if WriteAllBytes or Load throws.
            string fileName = GetTempReportFileName(Guid.NewGuid());
            try
            {
                File.WriteAllBytes(fileName, data);
                reportDocument.Load(fileName);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Generates a report of the category (a ReportTemplateCategory name or number, or the start
        /// of a name, e.g. "Alarm") with the filtering, keeps it under the GUID for
        /// GetImmediateReportAgain and loads it into reportDocument.
        /// </summary>
        public void GetImmediateReport(ReportDocument reportDocument, string reportCategory, string filtering, string reportGUID)
        {
            // If no GUID is given, a new one names the file. A GUID that is given is validated
            // first, because it becomes part of a file path.
            Guid guid = reportGUID == null ? Guid.NewGuid() : ParseReportGuid(reportGUID);

            ReportGenerator generator = CreateGenerator(ParseCategory(reportCategory));
            // Immediate reports are generated without charts.
            ReportDocument generatedDocument = generator.Generate(filtering ?? String.Empty, null);

            string fileName = GetTempReportFileName(guid);
            // The export is written to the temp file and left there, so GetImmediateReportAgain
            // can reload it with the same GUID.
            generatedDocument.ExportToDisk(ExportFormatType.CrystalReport, fileName);
            reportDocument.Load(fileName);
        }

        /// <summary>
        /// Loads into reportDocument the report GetImmediateReport kept under the GUID.
        /// </summary>
        public void GetImmediateReportAgain(ReportDocument reportDocument, string reportGUID)
        {
            string fileName = GetTempReportFileName(ParseReportGuid(reportGUID));
            // The file can be gone because it was deleted or was never written under that GUID.
            // Either way the call throws rather than loading nothing.
            if (!File.Exists(fileName))
            {
                throw new InvalidOperationException(String.Format("Report '{0}' is no longer available", reportGUID));
            }
            reportDocument.Load(fileName);
        }

        #endregion

        #region Private Methods

        private static void CheckNameIsFree(WebEntities context, ReportTemplate reportTemplate)
        {
            // The name makes the schedule's job name, so it must be unique.
            if (context.ReportTemplates.Any(rt => rt.Name == reportTemplate.Name && rt.ReportTemplateID != reportTemplate.ReportTemplateID))
            {
                // The check skips the template's own ID, so an update that keeps its name passes,
                // while another template holding the name throws.
                throw new InvalidOperationException(
                    String.Format(TranslationManager.GetException("Report_TemplateExists"), reportTemplate.Name));
            }
        }

        private static void DeleteGeneratedReport(WebEntities context, GeneratedReport generatedReport)
        {
            // The ReportData reference is loaded so the data row can be deleted along with the
            // report. Nothing is saved here; every caller calls SaveChanges afterwards.
            generatedReport.ReportDataReference.Load();
            if (generatedReport.ReportData != null)
            {
                context.DeleteObject(generatedReport.ReportData);
            }
            context.DeleteObject(generatedReport);
            ChangeMonitor.Instance.SetChange(context, generatedReport, ChangeStatus.Delete);
        }

        /// <summary>
        /// Maps each handled category to its generator. Any other value, including a number cast
        /// from a template's Category, throws ArgumentException.
        /// </summary>
        private static ReportGenerator CreateGenerator(ReportTemplateCategory category)
        {
            switch (category)
            {
                case ReportTemplateCategory.WorkOrdersReportTemplate:
                    return new WorkOrderReportGenerator();
                case ReportTemplateCategory.AlarmsReportTemplate:
                    return new AlarmReportGenerator();
                case ReportTemplateCategory.LogReportTemplate:
                    return new LogReportGenerator();
                case ReportTemplateCategory.RackEquipmentReportTemplate:
                    return new RackEquipmentReportGenerator();
                case ReportTemplateCategory.OutletsReportTemplate:
                    return new OutletReportGenerator();
                case ReportTemplateCategory.DevicesReportTemplate:
                    return new DeviceReportGenerator();
                case ReportTemplateCategory.ChannelsReportTemplate:
                    return new ChannelsReportGenerator();
                default:
                    throw new ArgumentException(TranslationManager.GetException("Reports_ReportCategoryIsMissing") ?? "Unknown report category");
            }
        }

        /// <summary>
        /// The category is matched in three steps. First as an enum name or number, case ignored. A
        /// number must be a defined value, so a parsed but undefined number moves on to the next
        /// step. Last, the first value in GetValues order whose name starts with the text, e.g.
        /// "alarm" matching AlarmsReportTemplate. Anything unmatched throws.
        /// </summary>
        private static ReportTemplateCategory ParseCategory(string reportCategory)
        {
            ReportTemplateCategory category;
            if (String.IsNullOrEmpty(reportCategory))
            {
                throw new ArgumentException(TranslationManager.GetException("Reports_ReportCategoryIsMissing") ?? "Unknown report category");
            }
            if (Enum.TryParse(reportCategory, true, out category) && Enum.IsDefined(typeof(ReportTemplateCategory), category))
            {
                return category;
            }
            foreach (ReportTemplateCategory value in Enum.GetValues(typeof(ReportTemplateCategory)))
            {
                if (value.ToString().StartsWith(reportCategory, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            throw new ArgumentException(TranslationManager.GetException("Reports_ReportCategoryIsMissing") ?? "Unknown report category");
        }

        /// <summary>
        /// The text must parse as a GUID, otherwise it throws. Whatever its format, the parsed
        /// value is rewritten in "N" form for the file name.
        /// </summary>
        private static Guid ParseReportGuid(string reportGUID)
        {
            Guid guid;
            // Only a GUID may name the temp file.
            if (!Guid.TryParse(reportGUID, out guid))
            {
                throw new ArgumentException("Invalid report GUID");
            }
            return guid;
        }

        private static string GetTempReportFileName(Guid guid)
        {
            // The "N" format gives 32 hex digits without hyphens, so the file is report_ followed
            // by those digits and .tmp in the process's temp folder.
            return Path.Combine(Path.GetTempPath(), String.Format(TEMP_REPORT_FILE_FORMAT, guid.ToString("N")));
        }

        #endregion
    }
}
