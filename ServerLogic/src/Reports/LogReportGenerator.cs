/*
 * Builds the log report on a Crystal Reports document. Generate is the entry point: it turns the
 * filter dictionary into LogFilters, queries Log rows through a WebEntityWrapper context, and
 * flattens each row into a LogReporter with a time-bucket label. It then suppresses the chart
 * sections that are not wanted and binds the rows to the document. The three chart methods set the
 * inherited _areGraphsShown flag, and ShowHideCharts reads that flag after they return. The same
 * document instance is changed in place on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonServersLib.Translations;
using ServerLogic.Models;

namespace ServerLogic.Reports
{
    public class LogReportGenerator : ReportGenerator
	{
        private LogReport _logReportDocument;
        public LogReportGenerator()
        {
            _category = ReportTemplateCategory.LogReportTemplate;
            _logReportDocument = new LogReport();
            // The .rpt path is resolved against the application base directory, so the file must
            // be deployed in a Reports subfolder there.
            _logReportDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Reports\LogReport.rpt"));
            
            // always show the reportheader
            _logReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
        }

        public override CrystalDecisions.CrystalReports.Engine.ReportDocument ReportDocument
        {
            get { return _logReportDocument; }
        }

        protected override string GetDefaultCharts()
        {
            // The format is semicolon-separated Key=Type pairs. The keys are the three that
            // IsValidLogReportCharts accepts.
            return "CountByCurrentFiltering=Line;DistributionByUser=Pie;DistributionByCategory=Pie;";
        }

        protected override CrystalDecisions.CrystalReports.Engine.ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
        {
            var logList = new List<LogReporter>();

            // These are inverted sentinels. If the query yields no rows they stay as they are, so
            // lastDate - firstDate is negative and neither the bucketing branches nor the days
            // flag apply.
            DateTime firstDate = DateTime.MaxValue;
            DateTime lastDate = DateTime.MinValue;

            // Null when any filter key is unknown; CreateQuery and CreateFilterText both handle
            // null.
            var logFilters = ParseFilters(filters);

            using (var entityWrapper = new WebEntityWrapper())
            {
                // The query is enumerated here, inside the using block, because the context is
                // disposed when the block ends.
                logList = EvaluateQuery(CreateQuery(logFilters, entityWrapper.Context), ref firstDate, ref lastDate);
                ShowFilterText(CreateFilterText(logFilters, entityWrapper.Context), _logReportDocument.Header);
            }

            // Chart decisions work on the materialized list and the date range, so they run after
            // the context is gone.
            ShowHideCharts(charts, logList, firstDate, lastDate);

            _logReportDocument.SetDataSource(logList);
            LocalizeCaptions();
            return _logReportDocument;
        }

        private LogFilters ParseFilters(Dictionary<string, string> filters)
        {
            // A single unrecognized key rejects the whole filter set rather than ignoring that
            // key.
            if (!IsValidLogReportFiltering(filters))
                return null;

            return new LogFilters
            {
                StartDate = ParseDate(filters, "StartDate"),
                EndDate = ParseDateTo(filters, "EndDate"),
                UserIds = ParseIntListWithNone(filters, "User"),
                CategoryIds = ParseIntList(filters, "Category")
            };
        }

        private static IQueryable<Log> CreateQuery(LogFilters logFilters, WebEntities context)
        {
            IQueryable<Log> query = context.Logs.Include("User");

            // With no valid filters, the query matches only LogID == -1 instead of applying any
            // criteria. This query is built without the User include.
            if (logFilters == null)
                return context.Logs.Where(l => l.LogID == -1);

            query = QueryBy(query, logFilters.StartDate, l => l.Timestamp >= logFilters.StartDate);
            query = QueryBy(query, logFilters.EndDate, l => l.Timestamp <= logFilters.EndDate);

            // Besides the user-ID selector, a second predicate selects logs that have no User.
            query = QueryBy(query, logFilters.UserIds, l => l.User.UserID, l => l.User == null);
            query = QueryBy(query, logFilters.CategoryIds, l => l.Category, false);

            return query;
        }

        private static string CreateFilterText(LogFilters logFilters, WebEntities context)
        {
            StringBuilder returnValue = new StringBuilder();

            if (logFilters == null)
                return returnValue.ToString();

            // Each helper appends its part of the text to the same builder, in the order date,
            // users, category.
            CreateFilterTextDate(returnValue, TranslationManager.GetCaption("CREATIONDATE"), logFilters.StartDate, logFilters.EndDate);
            CreateFilterTextUsers(context, returnValue, TranslationManager.GetCaption("USERS"), logFilters.UserIds);
            CreateFilterTextEnum(returnValue, TranslationManager.GetCaption("CATEGORY"), logFilters.CategoryIds, typeof(LogCategory));

            return returnValue.ToString();
        }

        private static List<LogReporter> EvaluateQuery(IQueryable<Log> query, ref DateTime firstDate, ref DateTime lastDate)
        {
            List<LogReporter> returnValue = new List<LogReporter>();

            // Enumerating the IQueryable is what runs the database query.
            foreach (Log log in query)
            {
                LogReporter logReporter = new LogReporter();

                logReporter.LogId = log.LogID;

                logReporter.Timestamp = log.Timestamp;
                // Drops only whole seconds. For example, 10:15:42.5 becomes 10:15:00.5, because
                // milliseconds are kept.
                logReporter.Timestamp = logReporter.Timestamp.AddSeconds(-logReporter.Timestamp.Second);

                // This minute-level label is kept only when the whole range spans 2 days or less.
                logReporter.TimestampDate = log.Timestamp.ToShortDateString() + " " + log.Timestamp.ToShortTimeString();
                logReporter.Category = ((LogCategory)log.Category).GetEnumValueName();
                logReporter.Message = log.Message;

                if (log.User != null)
                {
                    logReporter.FullName = log.User.FirstName + " " + log.User.LastName;
                }
                else
                {
                    // Logs without a user are attributed to the translated SYSTEM caption.
                    logReporter.FullName = TranslationManager.GetCaption("SYSTEM");
                }

                returnValue.Add(logReporter);

                // Extremes are tracked by date only, so the range below counts whole calendar
                // days.
                if (logReporter.Timestamp.Date < firstDate)
                    firstDate = logReporter.Timestamp.Date;

                if (logReporter.Timestamp.Date > lastDate)
                    lastDate = logReporter.Timestamp.Date;
            }

            // Label granularity follows the span. Over 60 days gives months, 21 to 60 gives weeks,
            // and 3 to 20 gives days. For example, a 73-day span labels every row "yyyy-MM".
            if ((lastDate - firstDate).Days > 60)
            {
                foreach (LogReporter log in returnValue)
                {
                    log.TimestampDate = log.Timestamp.ToString("yyyy-MM");
                }

            }
            else if ((lastDate - firstDate).Days > 20)
            {
                foreach (LogReporter log in returnValue)
                {
                    // DayOfWeek counts Sunday as 0, so a Wednesday steps back 3 days to Sunday and
                    // weekEnd is the following Saturday.
                    DateTime weekStart = log.Timestamp.AddDays(-(int)log.Timestamp.DayOfWeek);
                    DateTime weekEnd = weekStart.AddDays(6);

                    log.TimestampDate = weekStart.ToString("yyyy/MM/dd") + " - " + weekEnd.ToString("MM/dd");
                }
            }
            else if ((lastDate - firstDate).Days > 2)
            {
                foreach (LogReporter log in returnValue)
                {
                    log.TimestampDate = log.Timestamp.Date.ToString("yyyy/MM/dd");
                }
            }

            // Rows are sorted ascending by the seconds-truncated timestamp. OrderBy is stable, so
            // equal timestamps keep query order.
            return returnValue.OrderBy(d => d.Timestamp).ToList();
        }

        private void ShowHideCharts(Dictionary<string, string> charts, List<LogReporter> logList, DateTime firstDate, DateTime lastDate)
        {
            // Any unknown chart key discards every selection, which suppresses all chart sections.
            if (!IsValidLogReportCharts(charts))
                charts = new Dictionary<string, string>();

            // The days flag uses the same more-than-2-days threshold as the bucketing in
            // EvaluateQuery.
            ShowOrHideCountChartsInLogReport(charts, logList, (lastDate - firstDate).Days > 2);
            ShowOrHideUserChartsInLogReport(charts, logList);
            ShowOrHideCategoryChartsInLogReport(charts, logList);

            // If any chart is shown, the entries start on a new page. Otherwise the statistics
            // header section is hidden.
            if (_areGraphsShown)
            {
                _logReportDocument.ReportHeaderEntriesSection.SectionFormat.EnableNewPageBefore = true;
            }
            else
            {
                _logReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress = true;
            }
        }

        private static bool IsValidLogReportFiltering(Dictionary<string, string> filtering)
        {
            // Keys are compared with ordinal, case-sensitive Equals. An empty dictionary passes.
            foreach (string key in filtering.Keys.ToList())
            {
                if (!key.Equals("StartDate") &&
                    !key.Equals("EndDate") &&
                    !key.Equals("User") && 
                    !key.Equals("Category"))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsValidLogReportCharts(Dictionary<string, string> charts)
        {
            foreach (string key in charts.Keys.ToList())
            {
                if (!key.Equals("CountByCurrentFiltering") &&
                   !key.Equals("DistributionByUser") &&
                   !key.Equals("DistributionByCategory"))
                {
                    return false;
                }
            }
            return true;
        }

        private void ShowOrHideCountChartsInLogReport(Dictionary<string, string> charts, List<LogReporter> logList, bool days)
        {
            // Only the presence of the key matters here; the chart type value given for it is not
            // read.
            if (!charts.ContainsKey("CountByCurrentFiltering") || logList.Count < 1)
            {
                _logReportDocument.SectionLogbyStartDate.SectionFormat.EnableSuppress = true;
                _logReportDocument.SectionLogbyStartDateDays.SectionFormat.EnableSuppress = true;
                return;
            }

            // When the flag is true the day-based section stays visible; otherwise the plain
            // start-date section does.
            if (days)
                _logReportDocument.SectionLogbyStartDate.SectionFormat.EnableSuppress = true;
            else
                _logReportDocument.SectionLogbyStartDateDays.SectionFormat.EnableSuppress = true;

            _areGraphsShown = true;
        }

        private void ShowOrHideUserChartsInLogReport(Dictionary<string, string> charts, List<LogReporter> logList)
        {
            // Grouping by name and checking for fewer than one group is true exactly when logList
            // is empty.
            if (!charts.ContainsKey("DistributionByUser") || logList.GroupBy(l => l.FullName).Count() < 1)
            {
                _logReportDocument.SectionLogbyUserPie.SectionFormat.EnableSuppress = true;
                _logReportDocument.SectionLogbyUserBar.SectionFormat.EnableSuppress = true;
                return;
            }

            // A value other than Pie or Bar leaves both sections visible and still marks graphs as
            // shown.
            switch (charts["DistributionByUser"])
            {
                case "Pie":
                    _logReportDocument.SectionLogbyUserBar.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _logReportDocument.SectionLogbyUserPie.SectionFormat.EnableSuppress = true;
                    break;
            }

            _areGraphsShown = true;
        }

        private void ShowOrHideCategoryChartsInLogReport(Dictionary<string, string> charts, List<LogReporter> logList)
        {
            // As with users, this grouping check only fails when there are no rows at all.
            if (!charts.ContainsKey("DistributionByCategory") || logList.GroupBy(l => l.Category).Count() < 1)
            {
                _logReportDocument.SectionLogbyCategoryPie.SectionFormat.EnableSuppress = true;
                _logReportDocument.SectionLogbyCategoryBar.SectionFormat.EnableSuppress = true;
                return;
            }

            // Unrecognized chart types leave both category sections visible.
            switch (charts["DistributionByCategory"])
            {
                case "Pie":
                    _logReportDocument.SectionLogbyCategoryBar.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _logReportDocument.SectionLogbyCategoryPie.SectionFormat.EnableSuppress = true;
                    break;
            }

            _areGraphsShown = true;
        }
	}

    /// <summary>
    /// Holds the parsed filter values that CreateQuery turns into query conditions and
    /// CreateFilterText turns into header text.
    /// </summary>
    public class LogFilters
    {
        public DateTime? StartDate;
        public DateTime? EndDate;
        public List<int> UserIds;
        public List<int> CategoryIds;
    }
}
