/*
 * Builds the work-order report: a string-keyed filter dictionary becomes typed filters, then a
 * database query whose matching orders are flattened into row objects and bound to a loaded report
 * document. A second dictionary decides which chart sections stay visible. Generate runs the
 * sequence: parse the filters; query, evaluate and write the filter text inside one data context;
 * then toggle charts, bind the rows and localize captions. EvaluateQuery returns the earliest and
 * latest start dates through ref parameters. That span sets both each row's graph bucket label and
 * which count-chart section is kept. The chart helpers share the inherited _areGraphsShown flag,
 * which decides at the end whether the statistics header is suppressed or the entries section
 * starts on a new page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CommonServersLib.Translations;
using CrystalDecisions.CrystalReports.Engine;
using ServerLogic.Models;
using ServerLogic.Utility;

namespace ServerLogic.Reports
{
    /// <summary>
    /// Report generator for the work-orders template category; it owns one report document that
    /// every Generate call on the instance configures and returns.
    /// </summary>
    public class WorkOrderReportGenerator : ReportGenerator
    {
        /// <summary>
        /// Loaded once in the constructor and mutated by each Generate call. The chart helpers only
        /// ever set EnableSuppress to true, so sections hidden by one call on this instance remain
        /// hidden in later calls.
        /// </summary>
        private WorkOrderReport _woReportDocument;
        public static int scannerId { get; set; }

        /// <summary>
        /// Loads the .rpt layout and makes the section named by the inherited _brandHeaderName
        /// visible. _category is set first so the base class sees the work-orders template
        /// category.
        /// </summary>
        public WorkOrderReportGenerator()
        {
            _category = ReportTemplateCategory.WorkOrdersReportTemplate;

            _woReportDocument = new WorkOrderReport();
            // The layout path is resolved against the application base directory, not the process
            // working directory.
            _woReportDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Reports\WorkOrderReport.rpt"));
            _woReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
        }

        /// <summary>
        /// Returns the same instance that Generate fills and returns.
        /// </summary>
        public override ReportDocument ReportDocument
        {
            get { return _woReportDocument; }
        }

        /// <summary>
        /// Chart spec as semicolon-terminated key=value pairs, with one pair for each key
        /// IsValidWorkOrdersReportCharts accepts. The count chart's value ("Line") is never read,
        /// because ShowOrHideCountChartsInWorkOrdersReport only checks that the key is present.
        /// </summary>
        protected override string GetDefaultCharts()
        {
            return
                "CountByCurrentFiltering=Line;DistributionByStatus=Pie;DistributionByType=Pie;DistributionByScannerID=Pie;DistributionByCreatorUser=Pie;DistributionByAssignedUser=Pie;";
        }

        /// <summary>
        /// firstDate starts at MaxValue and lastDate at MinValue, so the first row overwrites both.
        /// With no rows they stay put, lastDate - firstDate is negative, and every "Days &gt; n"
        /// test downstream is false.
        /// </summary>
        protected override ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
        {
            List<WorkOrderRoporter> workOrderList = null;
            var firstDate = DateTime.MaxValue;
            var lastDate = DateTime.MinValue;
            WorkOrderFilters woFilters = ParseFilters(filters);
            // The query must be enumerated before the context is disposed, which EvaluateQuery's
            // foreach does. CreateFilterText also needs the context to look up user names.
            // Everything after the using block works only on the in-memory list.
            using (var context = new WebEntityWrapper())
            {
                var query = CreateQuery(woFilters, context.Context);
                workOrderList = EvaluateQuery(query, ref firstDate, ref lastDate);
                string filtering = CreateFilterText(woFilters, context.Context);
                ShowFilterText(filtering, _woReportDocument.Header);
            }
            // Charts are toggled before binding because the count-chart choice needs the date span
            // computed by EvaluateQuery.
            ShowHideCharts(charts, workOrderList, firstDate, lastDate);
            _woReportDocument.SetDataSource(workOrderList);
            LocalizeCaptions();
            return _woReportDocument;
        }

        /// <summary>
        /// Any key outside the accepted set makes the whole filter null rather than skipping that
        /// key, and CreateQuery then turns null into a query that only matches WoID -1. Creator,
        /// assigned-user and scanner IDs go through the WithNone parser, and CreateQuery pairs
        /// those lists with predicates for orders that have no such entity.
        /// </summary>
        private WorkOrderFilters ParseFilters(Dictionary<string, string> filters)
        {
            if (!IsValidWorkOrdersReportFiltering(filters)) return null;
            return new WorkOrderFilters
                {
                    StartDateFrom = ParseDate(filters, "StartDateFrom"),
                    StartDateTo = ParseDateTo(filters, "StartDateTo"),
                    CompDateFrom = ParseDate(filters, "CompDateFrom"),
                    CompDateTo = ParseDateTo(filters, "CompDateTo"),
                    CreatorUserIds = ParseIntListWithNone(filters, "CreatorUser"),
                    AssignedUserIds = ParseIntListWithNone(filters, "AssignedUser"),
                    ScannerIds = ParseIntListWithNone(filters, "ScannerID"),
                    StatusIds = ParseIntList(filters, "Status"),
                    Types = ParseStringList(filters, "Type")
                };
        }

        /// <summary>
        /// Builds the filtered query without executing it; every Include is named by string path,
        /// so a renamed navigation property fails only when the query runs.
        /// </summary>
        private static IQueryable<WorkOrder> CreateQuery(WorkOrderFilters woFilters, WebEntities context)
        {
            if (woFilters == null) return context.WorkOrders.Where(wo => wo.WoID == -1);
            context.RackEquipment.ToList();
            // Take(20000) is applied after the filters below, so the report holds at most the
            // newest 20000 matching orders by WoID.
            IQueryable<WorkOrder> query = context.WorkOrders
                .Include("ScannerPort")
                .Include("PortConnection.Port1")
                .Include("PortConnection.Port2")
                .Include("CreatedUser")
                .Include("AssignedUser");
            // The four date predicates test StartDate and CompletionDate against the filter bounds
            // captured from woFilters. The From bounds use >= and the To bounds use <=, so both
            // ends are inclusive at the instant compared.
            query = QueryBy(query, woFilters.StartDateFrom, wo => wo.StartDate >= woFilters.StartDateFrom.Value);
            query = QueryBy(query, woFilters.StartDateTo, wo => wo.StartDate <= woFilters.StartDateTo);
            // The predicate itself rejects orders whose CompletionDate is null, so any
            // completion-date bound excludes unfinished orders.
            query = QueryBy(query, woFilters.CompDateFrom, wo => wo.CompletionDate != null && wo.CompletionDate >= woFilters.CompDateFrom);
            query = QueryBy(query, woFilters.CompDateTo, wo => wo.CompletionDate != null && wo.CompletionDate <= woFilters.CompDateTo);
            // For each ID list QueryBy gets a key selector plus a predicate describing orders that
            // lack the related entity; here that means orders with no creator.
            query = QueryBy(query, woFilters.CreatorUserIds, wo => wo.CreatedUser.UserID, wo => wo.CreatedUser == null);
            query = QueryBy(query, woFilters.AssignedUserIds, wo => wo.AssignedUser.UserID, wo => wo.AssignedUser == null);
            // Scanners are matched by their license's hardware ID. An order with no scanner, or a
            // scanner without a license, falls under the "none" predicate.
            query = QueryBy(query, woFilters.ScannerIds, wo => wo.Scanner.ScannerLicense.ScannerHWID, wo => wo.Scanner == null || wo.Scanner.ScannerLicense == null);
            // Status has no "none" case, so false is passed in place of a null-match predicate.
            query = QueryBy(query, woFilters.StatusIds, wo => wo.Status, false);
            // The selected types are combined with OR into a single predicate. For example, Types
            // = ["WorkOrderBB_PanelPanel", "Foo"] yields just "wo is WorkOrderBB_PanelPanel";
            // "Foo" is skipped. If no name matches a case, typePredicate stays null and no type
            // filter is applied at all.
            if (woFilters.Types != null)
            {
                Expression<Func<WorkOrder, bool>> typePredicate = null;
                foreach (string type in woFilters.Types)
                {
                    Expression<Func<WorkOrder, bool>> typeConditionOld = null;
                    switch (type)
                    {
                        case "ScannerPortPanelWorkOrder":
                            // Expression.TypeIs builds an "is" test on the entity subtype, which
                            // the query provider turns into an inheritance type check instead of a
                            // string comparison.
                            var wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(ScannerPortPanelWorkOrder)), wo);
                            break;
                        case "WorkOrderBB_PanelOutlet":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderBB_PanelOutlet)), wo);
                            break;
                        case "WorkOrderFF_SmartPatchCord":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderFF_SmartPatchCord)), wo);
                            break;
                        case "WorkOrderFB_EndDevicePanel":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderFB_EndDevicePanel)), wo);
                            break;
                        case "WorkOrderFF_OutletDevice":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderFF_OutletDevice)), wo);
                            break;
                        case "WorkOrderFF_EndDevicePanel":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderFF_EndDevicePanel)), wo);
                            break;
                        case "WorkOrderBB_PanelPanel":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderBB_PanelPanel)), wo);
                            break;
                        case "WorkOrderFF_PanelPanel":
                            wo = Expression.Parameter(typeof(WorkOrder), "wo");
                            typeConditionOld = Expression.Lambda<Func<WorkOrder, bool>>(Expression.TypeIs(wo, typeof(WorkOrderFF_PanelPanel)), wo);
                            break;
                        default:
                            // An unrecognised type name skips the Or call, so it neither widens
                            // nor narrows the result.
                            continue;
                    }
                    // typePredicate is null on the first matched type, so Or receives null as its
                    // second argument there.
                    typePredicate = typeConditionOld.Or(typePredicate);
                }
                if (typePredicate != null) query = query.Where(typePredicate);
            }
            query = query.OrderByDescending(wo => wo.WoID).Take(20000);
            return query;
        }

        /// <summary>
        /// Writes one localized caption per filter group into a single string for the report
        /// header. Null filters give an empty string, matching the empty result CreateQuery
        /// produces for them.
        /// </summary>
        private static string CreateFilterText(WorkOrderFilters woFilters, WebEntities context)
        {
            if (woFilters == null) return string.Empty;
            var sb = new StringBuilder();
            CreateFilterTextDate(sb, TranslationManager.GetCaption("STARTDATE"), woFilters.StartDateFrom, woFilters.StartDateTo);
            CreateFilterTextDate(sb, TranslationManager.GetCaption("COMPLETIONDATE"), woFilters.CompDateFrom, woFilters.CompDateTo);
            CreateFilterTextUsers(context, sb, TranslationManager.GetCaption("CREATEDBY"), woFilters.CreatorUserIds);
            CreateFilterTextUsers(context, sb, TranslationManager.GetCaption("ASSIGNEDTO"), woFilters.AssignedUserIds);
            CreateFilterTextIntList(sb, TranslationManager.GetCaption("SCANNERSLIST"), woFilters.ScannerIds);
            CreateFilterTextEnum(sb, TranslationManager.GetCaption("STATUSES"), woFilters.StatusIds, typeof(WoStatus));
            CreateFilterTextStringList(sb, TranslationManager.GetCaption("TYPES"), woFilters.Types, "WorkOrder");
            return sb.ToString();
        }

        /// <summary>
        /// Enumerating the query executes it against the database. Each order becomes a flat row of
        /// display strings, and the start-date range is tracked along the way.
        /// </summary>
        private static List<WorkOrderRoporter> EvaluateQuery(IQueryable<WorkOrder> query, ref DateTime firstDate, ref DateTime lastDate)
        {
            List<WorkOrderRoporter> workOrderList = new List<WorkOrderRoporter>();
            foreach (var workOrder in query)
            {
                var workOrderRoporter = new WorkOrderRoporter();
                workOrderRoporter.Id = workOrder.WoID;
                workOrderRoporter.Status = Helper.GetEnumValueName((WoStatus)workOrder.Status);
                // Reads the license key from the reference's EntityKey without loading the license
                // entity, parsing the first key value as an int (a key value of 17 gives 17). A
                // missing scanner or key gives 0, so such orders share one bucket in the scanner
                // chart.
                workOrderRoporter.ScannerId = (workOrder.Scanner != null &&
                                               workOrder.Scanner.ScannerLicenseReference.EntityKey != null)
                    ? int.Parse(workOrder.Scanner.ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value.ToString())
                    : 0;
                // A null IsConnect gives an empty string rather than a translated yes/no value.
                workOrderRoporter.IsConnected = workOrder.IsConnect == null ? "" : Helper.GetStringName(workOrder.IsConnect.Value);

                // "d" and "t" are the current culture's short date and short time patterns, so the
                // text depends on the server's culture.
                workOrderRoporter.StartDate = workOrder.StartDate.ToString("d") + " " + workOrder.StartDate.ToString("t");
                workOrderRoporter.StartDateGraphDT = workOrder.StartDate;
                // The graph label starts as the full date-and-time text; the pass after the loop
                // replaces it when the span exceeds two days.
                workOrderRoporter.StartDateGraph = workOrderRoporter.StartDate;
                workOrderRoporter.DueDate =
                    workOrder.DueDate == null
                        ? ""
                        : workOrder.DueDate.Value.ToString("d") + " " + workOrder.DueDate.Value.ToString("t");
                workOrderRoporter.CompletionDate =
                    workOrder.CompletionDate == null
                        ? ""
                        : workOrder.CompletionDate.Value.ToString("d") + " " + workOrder.CompletionDate.Value.ToString("t");
                // A missing creator gives an empty name, while a missing assignee below gives the
                // translated "NoneUser" text. The two user charts therefore label their empty
                // groups differently.
                workOrderRoporter.CreatedBy = workOrder.CreatedUser != null
                                                  ? workOrder.CreatedUser.FirstName + " " + workOrder.CreatedUser.LastName
                                                  : "";
                workOrderRoporter.AssignedTo = workOrder.AssignedUser != null
                                                   ? workOrder.AssignedUser.FirstName + " " + workOrder.AssignedUser.LastName
                                                   : Helper.GetStringName("NoneUser");
                workOrderRoporter.Type = workOrder.GetWoTypeName();
                workOrderRoporter.Detatils = workOrder.GetWoTrapDetails();

                workOrderList.Add(workOrderRoporter);

                // These comparisons give the overall min and max StartDate, which feed both the
                // bucketing below and the choice of count chart.
                if (workOrder.StartDate < firstDate) firstDate = workOrder.StartDate;
                if (workOrder.StartDate > lastDate) lastDate = workOrder.StartDate;
            }
            // TimeSpan.Days counts whole days and truncates the rest, so a span of 60 days and 23
            // hours counts as 60 and gets weekly labels. Spans over 60 days use month labels
            // ("yyyy-MM"). Spans over 20 use Sunday-to-Saturday week labels, since DayOfWeek is 0
            // on Sunday: a Wednesday (3) goes back 3 days for the start and forward 3 for the end.
            // Spans over 2 use one label per day. Shorter spans keep the full date-time text. In
            // the custom formats "/" is the culture's date separator.
            if ((lastDate - firstDate).Days > 60) foreach (var wo in workOrderList) wo.StartDateGraph = wo.StartDateGraphDT.ToString("yyyy-MM");
            else if ((lastDate - firstDate).Days > 20) foreach (var wo in workOrderList) wo.StartDateGraph = wo.StartDateGraphDT.AddDays(-(int)wo.StartDateGraphDT.DayOfWeek).ToString("yyyy/MM/dd") + " - " + wo.StartDateGraphDT.AddDays(6 - (int)wo.StartDateGraphDT.DayOfWeek).ToString("MM/dd");
            else if ((lastDate - firstDate).Days > 2) foreach (var wo in workOrderList) wo.StartDateGraph = wo.StartDateGraphDT.ToString("yyyy/MM/dd");
            return workOrderList;
        }

        /// <summary>
        /// Any unknown chart key throws away the whole request and leaves an empty dictionary,
        /// which suppresses every chart. _areGraphsShown is cleared first and set by each helper
        /// that keeps a section, so it ends up true if at least one chart is visible.
        /// </summary>
        private void ShowHideCharts(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList, DateTime firstDate, DateTime lastDate)
        {
            if (!IsValidWorkOrdersReportCharts(charts)) charts = new Dictionary<string, string>();

            _areGraphsShown = false;
            // Uses the same threshold as the per-day bucketing: a span over 2 days keeps
            // SectionWObyStartDateDays, otherwise SectionWObyStartDate is kept.
            ShowOrHideCountChartsInWorkOrdersReport(charts, workOrderList, (lastDate - firstDate).Days > 2);
            ShowOrHideStatusChartsInWorkOrdersReport(charts, workOrderList);
            ShowOrHideTypeChartsInWorkOrdersReport(charts, workOrderList);
            ShowOrHideScannerIdChartsInWorkOrdersReport(charts, workOrderList);
            ShowOrHideCreatorUserChartsInWorkOrdersReport(charts, workOrderList);
            ShowOrHideAssignedUserChartsInWorkOrdersReport(charts, workOrderList);

            // If any chart is shown, the entry list starts on a new page after the statistics; if
            // none is shown, the statistics header section is hidden.
            if (_areGraphsShown) _woReportDocument.ReportHeaderEntriesSection.SectionFormat.EnableNewPageBefore
                = true;
            else _woReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress
                = true;
        }

        /// <summary>
        /// Keys are compared with case-sensitive ordinal Equals, so "status" fails. An empty
        /// dictionary passes. Only the keys are checked; the values are left to the parse helpers.
        /// </summary>
        private static bool IsValidWorkOrdersReportFiltering(Dictionary<string, string> filtering)
        {
            var allowedKeys = filtering.Keys.ToList();
            foreach (var s in allowedKeys)
            {
                if (!s.Equals("StartDateFrom") && !s.Equals("StartDateTo") && !s.Equals("CompDateFrom") &&
                    !s.Equals("CompDateTo") && !s.Equals("CreatorUser") && !s.Equals("AssignedUser")
                    && !s.Equals("ScannerID") && !s.Equals("Status") && !s.Equals("Type"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts only the six chart names, case-sensitively. Values such as Pie or Bar are not
        /// checked here.
        /// </summary>
        private static bool IsValidWorkOrdersReportCharts(Dictionary<string, string> charts)
        {
            var allowedKeys = charts.Keys.ToList();
            foreach (var s in allowedKeys)
            {
                if (!s.Equals("CountByCurrentFiltering") && !s.Equals("DistributionByAssignedUser") &&
                    !s.Equals("DistributionByCreatorUser") && !s.Equals("DistributionByType") &&
                    !s.Equals("DistributionByStatus")
                    && !s.Equals("DistributionByScannerID"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With no rows or no count key, both count sections are hidden; otherwise exactly one of
        /// the pair is kept, according to the days flag.
        /// </summary>
        private void ShowOrHideCountChartsInWorkOrdersReport(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList, bool days)
        {
            if (!charts.ContainsKey("CountByCurrentFiltering") || workOrderList.Count < 1)
            {
                _woReportDocument.SectionWObyStartDate.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyStartDateDays.SectionFormat.EnableSuppress = true;
                return;
            }
            if (days) _woReportDocument.SectionWObyStartDate.SectionFormat.EnableSuppress = true;
            else _woReportDocument.SectionWObyStartDateDays.SectionFormat.EnableSuppress = true;
            _areGraphsShown = true;
        }

        /// <summary>
        /// Exactly one of the three status sections survives for "Pie", "Bar" or "Both". Any other
        /// value leaves all three visible and still sets _areGraphsShown. GroupBy(...).Count() &lt;
        /// 1 holds exactly when the list is empty. The type, scanner, creator and assigned-user
        /// helpers below follow the same pattern.
        /// </summary>
        private void ShowOrHideStatusChartsInWorkOrdersReport(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList)
        {
            if (!charts.ContainsKey("DistributionByStatus") || workOrderList.GroupBy(wo => wo.Status).Count() < 1)
            {
                _woReportDocument.SectionWObyStatusPie.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyStatusBar.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyStatusBoth.SectionFormat.EnableSuppress = true;
                return;
            }
            switch (charts["DistributionByStatus"])
            {
                case "Pie":
                    _woReportDocument.SectionWObyStatusBar.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyStatusBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _woReportDocument.SectionWObyStatusPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyStatusBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _woReportDocument.SectionWObyStatusPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyStatusBar.SectionFormat.EnableSuppress = true;
                    break;
            }
            _areGraphsShown = true;
        }

        /// <summary>
        /// Groups by the type name from GetWoTypeName, so the chart has one slice or bar per
        /// distinct name.
        /// </summary>
        private void ShowOrHideTypeChartsInWorkOrdersReport(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList)
        {
            if (!charts.ContainsKey("DistributionByType") || workOrderList.GroupBy(wo => wo.Type).Count() < 1)
            {
                _woReportDocument.SectionWObyTypePie.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyTypeBar.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyTypeBoth.SectionFormat.EnableSuppress = true;
                return;
            }
            switch (charts["DistributionByType"])
            {
                case "Pie":
                    _woReportDocument.SectionWObyTypeBar.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyTypeBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _woReportDocument.SectionWObyTypePie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyTypeBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _woReportDocument.SectionWObyTypePie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyTypeBar.SectionFormat.EnableSuppress = true;
                    break;
            }
            _areGraphsShown = true;
        }

        /// <summary>
        /// Rows without a scanner license key carry ScannerId 0 and form their own group.
        /// </summary>
        private void ShowOrHideScannerIdChartsInWorkOrdersReport(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList)
        {
            if (!charts.ContainsKey("DistributionByScannerID") || workOrderList.GroupBy(wo => wo.ScannerId).Count() < 1)
            {
                _woReportDocument.SectionWObyScannersPie.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyScannersBar.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyScannersBoth.SectionFormat.EnableSuppress = true;
                return;
            }
            switch (charts["DistributionByScannerID"])
            {
                case "Pie":
                    _woReportDocument.SectionWObyScannersBar.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyScannersBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _woReportDocument.SectionWObyScannersPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyScannersBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _woReportDocument.SectionWObyScannersPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyScannersBar.SectionFormat.EnableSuppress = true;
                    break;
            }
            _areGraphsShown = true;
        }

        /// <summary>
        /// Orders with no creator share the empty-string group.
        /// </summary>
        private void ShowOrHideCreatorUserChartsInWorkOrdersReport(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList)
        {
            if (!charts.ContainsKey("DistributionByCreatorUser") || workOrderList.GroupBy(wo => wo.CreatedBy).Count() < 1)
            {
                _woReportDocument.SectionWObyCreatorPie.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyCreatorBar.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyCreatorBoth.SectionFormat.EnableSuppress = true;
                return;
            }
            switch (charts["DistributionByCreatorUser"])
            {
                case "Pie":
                    _woReportDocument.SectionWObyCreatorBar.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyCreatorBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _woReportDocument.SectionWObyCreatorPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyCreatorBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _woReportDocument.SectionWObyCreatorPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyCreatorBar.SectionFormat.EnableSuppress = true;
                    break;
            }
            _areGraphsShown = true;
        }

        /// <summary>
        /// Orders with no assignee share the group labelled with the translated "NoneUser" text.
        /// </summary>
        private void ShowOrHideAssignedUserChartsInWorkOrdersReport(Dictionary<string, string> charts, List<WorkOrderRoporter> workOrderList)
        {
            if (!charts.ContainsKey("DistributionByAssignedUser") || workOrderList.GroupBy(wo => wo.AssignedTo).Count() < 1)
            {
                _woReportDocument.SectionWObyAssignedUserPie.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyAssignedUserBar.SectionFormat.EnableSuppress = true;
                _woReportDocument.SectionWObyAssignedUserBoth.SectionFormat.EnableSuppress = true;
                return;
            }
            switch (charts["DistributionByAssignedUser"])
            {
                case "Pie":
                    _woReportDocument.SectionWObyAssignedUserBar.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyAssignedUserBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Bar":
                    _woReportDocument.SectionWObyAssignedUserPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyAssignedUserBoth.SectionFormat.EnableSuppress = true;
                    break;
                case "Both":
                    _woReportDocument.SectionWObyAssignedUserPie.SectionFormat.EnableSuppress = true;
                    _woReportDocument.SectionWObyAssignedUserBar.SectionFormat.EnableSuppress = true;
                    break;
            }
            _areGraphsShown = true;
        }
    }

    /// <summary>
    /// Typed form of the request filters, filled by ParseFilters and read by CreateQuery and
    /// CreateFilterText. A null Types list skips the type filter in CreateQuery.
    /// </summary>
    public class WorkOrderFilters
    {
        public DateTime? StartDateFrom;
        public DateTime? StartDateTo;
        public DateTime? CompDateFrom;
        public DateTime? CompDateTo;
        public List<int> CreatorUserIds;
        public List<int> AssignedUserIds;
        public List<int> ScannerIds;
        public List<int> StatusIds;
        public List<string> Types;
    }
}
