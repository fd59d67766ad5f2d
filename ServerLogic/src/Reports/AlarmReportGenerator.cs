/*
 * Builds the alarm report: a request's filter and chart dictionaries become a Crystal Reports
 * document filled with alarm rows. Generate drives the flow: ParseFilters checks and converts the
 * filter strings, CreateQuery turns them into an Entity Framework query, EvaluateQuery runs it
 * into report entries and finds the date span, CreateFilterText writes a readable summary of the
 * filters, and ShowHideCharts suppresses chart sections. Every step acts on the one AlarmReport
 * loaded in the constructor, so section suppression and the data source are state shared between
 * the steps. All database work happens inside one context, which is disposed only after the query
 * has been enumerated and the user names looked up.
 */
using CrystalDecisions.CrystalReports.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using ServerLogic.Models;
using CommonServersLib.Translations;
using System.Text;
using System.IO;

namespace ServerLogic.Reports
{
    public class AlarmReportGenerator : ReportGenerator
    {
        /// <summary>
        /// The single report document this generator fills; Generate and every ShowOrHide method
        /// change its sections in place.
        /// </summary>
        private AlarmReport _alarmReportDocument;
        /// <summary>
        /// Tolerance for the cable length filter: a requested length of 3 matches stored lengths
        /// strictly between 2.9 and 3.1, which allows for small differences in how the stored
        /// double values were recorded.
        /// </summary>
        private const double DELTA = 0.1;

        /// <summary>
        /// Loads the report layout from Reports\AlarmReport.rpt under the application base
        /// directory, so the file must be deployed there or construction fails.
        /// </summary>
        public AlarmReportGenerator()
        {
            _category = ReportTemplateCategory.AlarmsReportTemplate;
            _alarmReportDocument = new AlarmReport();
            _alarmReportDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Reports\AlarmReport.rpt"));
            // Shows the section named by the base class's _brandHeaderName by clearing its
            // suppress flag, so that section appears in this report.
            _alarmReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
        }

        public override  ReportDocument ReportDocument
        {
            get { return _alarmReportDocument; }
        }

        /// <summary>
        /// Default chart settings as "Key=Type;" pairs; four of the five chart keys accepted by
        /// IsValidAlarmsReportCharts are listed, and DistributionByAssignedTo is not among them.
        /// </summary>
        protected override string GetDefaultCharts()
        {
            return "CountByCurrentFiltering=Line;DistributionByScannerID=Pie;DistributionByStatus=Pie;DistributionByCategory=Pie;";
        }

        /// <summary>
        /// Order matters: the date span found by EvaluateQuery feeds ShowHideCharts, and the data
        /// source is set only after the chart sections have been chosen.
        /// </summary>
        protected override ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
        {
            // Sentinels: MaxValue and MinValue are replaced by the first alarm seen; with no
            // alarms they stay, and lastDate minus firstDate gives a large negative span.
            DateTime firstDate = DateTime.MaxValue;
            DateTime lastDate = DateTime.MinValue;
            List<AlarmReportEntry> alarmList = null;

            AlarmFilters alarmFilters = ParseFilters(filters);

            // EvaluateQuery enumerates the query and CreateFilterText reads users while this
            // context is still open; moving either call past the using block would run them on a
            // disposed context.
            using (var dbContext = new WebEntityWrapper())
            {
                alarmList = EvaluateQuery(CreateQuery(alarmFilters, dbContext.Context), ref firstDate, ref lastDate);
                ShowFilterText(CreateFilterText(alarmFilters, dbContext.Context), _alarmReportDocument.Header);
            }

            ShowHideCharts(charts, alarmList, firstDate, lastDate);

            _alarmReportDocument.SetDataSource(alarmList);
            LocalizeCaptions();
            return _alarmReportDocument;
        }

        /// <summary>
        /// Returns null when any filter key is unknown, which CreateQuery turns into an empty
        /// result and CreateFilterText into empty text.
        /// </summary>
        private AlarmFilters ParseFilters(Dictionary<string, string> filters)
        {

            if (!IsValidAlarmsReportFiltering(filters))
                return null;

            AlarmFilters alarmFilters = new AlarmFilters();

            alarmFilters.OpenDateFrom = ParseDate(filters, "OpenDateFrom");
            alarmFilters.OpenDateTo = ParseDateTo(filters, "OpenDateTo");

            alarmFilters.CompDateFrom = ParseDate(filters, "CompDateFrom");
            alarmFilters.CompDateTo = ParseDateTo(filters, "CompDateTo");

            // The "WithNone" parsers are used for the fields that CreateQuery pairs with a
            // predicate for alarms that lack a scanner license or an assigned user.
            alarmFilters.ScannerIds = ParseIntListWithNone(filters, "ScannerID");
            alarmFilters.StatusIds = ParseIntList(filters, "Status");
            alarmFilters.AssignedToAlarmsUserIds = ParseIntListWithNone(filters, "AssignedToAlarmUser");
            alarmFilters.CategoryIds = ParseIntList(filters, "Category");

            // Category-specific filters are read only when exactly one category is selected; with
            // none or several categories those keys are accepted but ignored.
            if (alarmFilters.CategoryIds != null && alarmFilters.CategoryIds.Count == 1)
            {
                switch ((AlarmsCategory)alarmFilters.CategoryIds[0])
                {
                    case AlarmsCategory.SmartPanelPort:
                        alarmFilters.PortNumber = ParseInt(filters, "PortNumber");
                        alarmFilters.HardwareTypeIds = ParseIntList(filters, "HardwareType");
                        alarmFilters.ConnectTypeIds = ParseIntList(filters, "ConnectType");
                        alarmFilters.PanelTypeIds = ParseIntList(filters, "PanelType");
                        break;
                    case AlarmsCategory.PatchCord:
                        alarmFilters.CableTypeIds = ParseIntList(filters, "CableType");
                        alarmFilters.CableColorIds = ParseIntList(filters, "CableColor");
                        alarmFilters.CableLength = ParseDouble(filters, "CableLength");
                        break;
                    case AlarmsCategory.Scanner:
                        alarmFilters.ScannerName = ParseString(filters, "ScannerName");
                        alarmFilters.NumberOfPorts = ParseInt(filters, "NumberOfPorts");
                        alarmFilters.ConnectTypeIds = ParseIntList(filters, "ConnectType");
                        break;
                    case AlarmsCategory.WorkOrder:
                        alarmFilters.CreatorUserIds = ParseIntList(filters, "CreatorUser");
                        alarmFilters.AssignedUserIds = ParseIntList(filters, "AssignedUser");
                        // Both ends of the due date range come from the same "DueDate" key, read
                        // once by ParseDate and once by ParseDateTo.
                        alarmFilters.DueDateFrom = ParseDate(filters, "DueDate");
                        alarmFilters.DueDateTo = ParseDateTo(filters, "DueDate");
                        alarmFilters.Details = ParseString(filters, "Details");
                        break;
                    case AlarmsCategory.ScannerPort:
                        alarmFilters.PortTypeIds = ParseIntList(filters, "PortType");
                        alarmFilters.PortNumber = ParseInt(filters, "PortNumber");
                        alarmFilters.HardwareTypeIds = ParseIntList(filters, "HardwareType");
                        break;
                    case AlarmsCategory.SmartPanel:
                        alarmFilters.PanelName = ParseString(filters, "PanelName");
                        alarmFilters.NumberOfPorts = ParseInt(filters, "NumberOfPorts");
                        alarmFilters.PanelTypeIds = ParseIntList(filters, "PanelType");
                        alarmFilters.HardwareTypeIds = ParseIntList(filters, "HardwareType");
                        alarmFilters.ConnectTypeIds = ParseIntList(filters, "ConnectType");
                        alarmFilters.ModelNumber = ParseString(filters, "ModelNumber");
                        break;
                    case AlarmsCategory.Discovery:
                        alarmFilters.SwitchName = ParseString(filters, "SwitchName");
                        alarmFilters.NumberOfPorts = ParseInt(filters, "NumberOfPorts");
                        alarmFilters.SwitchName = ParseString(filters, "SwitchName");
                        alarmFilters.IP = ParseString(filters, "IP");
                        alarmFilters.MAC = ParseString(filters, "MAC");
                        break;
                }
            }

            // These run after the switch, so for every category the values stored here are the
            // ones the query and the filter text use.
            alarmFilters.CreatorUserIds = ParseIntListWithNone(filters, "CreatorUser");
            alarmFilters.AssignedUserIds = ParseIntListWithNone(filters, "AssignedUser");

            return alarmFilters;
        }

        /// <summary>
        /// Every filter that is set narrows the query with AND; the category-specific block only
        /// runs under the same single-category rule as ParseFilters.
        /// </summary>
        private static IQueryable<Alarm> CreateQuery(AlarmFilters alarmFilters, WebEntities context)
        {
            // ParseFilters returns null for an unknown filter key, so such a request yields an
            // empty report instead of an unfiltered one.
            if (alarmFilters == null)
                return context.Alarms.Where(a => a.AlarmID == -1); // return empty collection of Alarms.

            // The results are discarded; these calls load all users and rack equipment into the
            // context so the alarms' User and RackEquipment references can be found among the
            // tracked entities when EvaluateQuery reads them.
            context.Users.ToList();
            context.RackEquipment.ToList();

            // The Where clauses added below apply to the whole table. Ordering by Date and Take
            // are applied afterwards, so the newest 20000 matching alarms are returned.
            IQueryable<Alarm> query = context.Alarms
                .Include("ScannerPort")
                .Include("Port")
                .Include("Location")
                .Include("WorkOrder")
                .Include("PortConnection");

            // Date filters compare against the alarm's Date; completion date filters also drop
            // alarms with no completion date.
            query = QueryBy(query, alarmFilters.OpenDateFrom, a => a.Date >= alarmFilters.OpenDateFrom);
            query = QueryBy(query, alarmFilters.OpenDateTo, a => a.Date <= alarmFilters.OpenDateTo);
            query = QueryBy(query, alarmFilters.CompDateFrom, a => a.CompletionDate != null && a.CompletionDate >= alarmFilters.CompDateFrom);
            query = QueryBy(query, alarmFilters.CompDateTo, a => a.CompletionDate != null && a.CompletionDate <= alarmFilters.CompDateTo);

            // The last predicate describes alarms with no scanner or no scanner license, matching
            // the list parsed with ParseIntListWithNone.
            query = QueryBy(query, alarmFilters.ScannerIds, (a) => a.Scanner.ScannerLicense.ScannerHWID, (a) => a.Scanner == null || a.Scanner.ScannerLicense == null);
            query = QueryBy(query, alarmFilters.StatusIds, (a) => a.Status, false);
            // For the assigned user, the first predicate guards the UserID selector and the last
            // one matches alarms with no user.
            query = QueryBy(query, alarmFilters.AssignedToAlarmsUserIds, (a) => a.User != null, (a) => a.User.UserID, (a) => a.User == null);
            query = QueryBy(query, alarmFilters.CategoryIds, (a) => a.CategoryID.Value, false);

            if (alarmFilters.CategoryIds != null && alarmFilters.CategoryIds.Count == 1)
            {
                switch ((AlarmsCategory)alarmFilters.CategoryIds[0])
                {
                    case AlarmsCategory.SmartPanelPort:
                        query = QueryBy(query, alarmFilters.PortNumber, a => a.Port.PortNum == alarmFilters.PortNumber);
                        // The "as SmartPanel" casts limit these filters to ports whose equipment
                        // is a SmartPanel.
                        query = QueryBy(query, alarmFilters.HardwareTypeIds, (a) => (a.Port.RackEquipment as SmartPanel).HwType, false);
                        query = QueryBy(query, alarmFilters.ConnectTypeIds, (a) => (a.Port as SmartPanelPort).Architecture.Value, false);
                        query = QueryBy(query, alarmFilters.PanelTypeIds, (a) => (a.Port.RackEquipment as SmartPanel).PanelType, false);
                        break;
                    case AlarmsCategory.SmartPanel:
                        query = QueryBy(query, alarmFilters.HardwareTypeIds, (a) => (a.ScannerPort.BasePanel as SmartPanel).HwType, false);
                        query = QueryBy(query, alarmFilters.ConnectTypeIds, (a) => (a.ScannerPort.BasePanel as SmartPanel).Architecture.Value, false);
                        query = QueryBy(query, alarmFilters.PanelTypeIds, (a) => (a.ScannerPort.BasePanel as SmartPanel).PanelType, false);
                        query = QueryBy(query, alarmFilters.PanelName, (a) => (a.ScannerPort.BasePanel as SmartPanel).EquipName.Contains(alarmFilters.PanelName));
                        query = QueryBy(query, alarmFilters.NumberOfPorts, (a) => (a.ScannerPort.BasePanel as SmartPanel).NumOfPorts == alarmFilters.NumberOfPorts);
                        query = QueryBy(query, alarmFilters.ModelNumber, (a) => (a.ScannerPort.BasePanel as SmartPanel).ModelNumber.Contains(alarmFilters.ModelNumber));
                        break;
                    case AlarmsCategory.PatchCord:
                        query = QueryBy(query, alarmFilters.CableTypeIds, a => a.PortConnection.CableType.Value, false);
                        query = QueryBy(query, alarmFilters.CableColorIds, a => a.PortConnection.CableColor.Value, false);
                        // A CableLength of zero or less is treated as no filter; otherwise alarms
                        // without a port connection or without a length are excluded.
                        if (alarmFilters.CableLength.HasValue && alarmFilters.CableLength > 0)
                            query = query.Where(a => a.PortConnection != null && a.PortConnection.CableLength != null && a.PortConnection.CableLength > alarmFilters.CableLength - DELTA && a.PortConnection.CableLength < alarmFilters.CableLength + DELTA);
                        break;
                    case AlarmsCategory.Scanner:
                        query = QueryBy(query, alarmFilters.ScannerName, a => a.Scanner.EquipName.Contains(alarmFilters.ScannerName));
                        query = QueryBy(query, alarmFilters.NumberOfPorts, a => a.Scanner.NumOfPorts == alarmFilters.NumberOfPorts);
                        query = QueryBy(query, alarmFilters.ConnectTypeIds, a => a.Scanner.Architecture, false);
                        break;
                    case AlarmsCategory.ScannerPort:
                        query = QueryBy(query, alarmFilters.PortTypeIds, a => a.ScannerPort.Type, false);
                        query = QueryBy(query, alarmFilters.PortNumber, a => a.ScannerPort.PortNum == alarmFilters.PortNumber);
                        query = QueryBy(query, alarmFilters.HardwareTypeIds, (a) => (int)a.ScannerPort.PanelHWType, false);
                        break;
                    case AlarmsCategory.WorkOrder:
                        query = QueryBy(query, alarmFilters.CreatorUserIds, a => a.WorkOrder.CreatedUser.UserID, false);
                        query = QueryBy(query, alarmFilters.AssignedUserIds, a => a.WorkOrder.AssignedUser.UserID, false);
                        query = QueryBy(query, alarmFilters.DueDateFrom, a => a.WorkOrder.DueDate != null && a.WorkOrder.DueDate >= alarmFilters.DueDateFrom);
                        query = QueryBy(query, alarmFilters.DueDateTo, a => a.WorkOrder.DueDate != null && a.WorkOrder.DueDate <= alarmFilters.DueDateTo);
                        query = QueryBy(query, alarmFilters.Details, a => a.WorkOrder.Details.Contains(alarmFilters.Details));
                        break;
                    case AlarmsCategory.Discovery:
                        query = QueryBy(query, alarmFilters.SwitchName, a => a.RackEquipment.EquipName.Contains(alarmFilters.SwitchName));
                        query = QueryBy(query, alarmFilters.NumberOfPorts, a => (a.RackEquipment as Switch).NumOfPorts == alarmFilters.NumberOfPorts);
                        query = QueryBy(query, alarmFilters.IP, a => (a.RackEquipment as Switch).IP == alarmFilters.IP);
                        query = QueryBy(query, alarmFilters.MAC, a => (a.RackEquipment as Switch).MAC == alarmFilters.MAC);
                        break;
                }
            }

            return query.OrderByDescending(a => a.Date).Take(20000);
        }

        /// <summary>
        /// Builds one report entry per alarm and records the earliest and latest open day, which
        /// then decide how OpenDateGraph groups entries for the count chart.
        /// </summary>
        private static List<AlarmReportEntry> EvaluateQuery(IQueryable<Alarm> query, ref DateTime firstDate, ref DateTime lastDate)
        {
            List<AlarmReportEntry> alarmList = new List<AlarmReportEntry>();
            AlarmReportEntry alarmEntry;
            foreach (var alarm in query)
            {
                alarmEntry = new AlarmReportEntry();
                alarmEntry.Id = alarm.AlarmID;
                alarmEntry.Status = Helper.GetEnumValueName((AlarmStatus)alarm.Status);
                // The scanner ID is read from the license reference's entity key, the first key
                // value, so the license entity itself is not needed; without a scanner or key the
                // translated "None" is used.
                alarmEntry.ScannerId = alarm.Scanner != null && alarm.Scanner.ScannerLicenseReference.EntityKey != null
                    ? alarm.Scanner.ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value.ToString() : Helper.GetStringName("None");
                alarmEntry.Category = Helper.GetEnumValueName((AlarmsCategory)alarm.CategoryID.Value);
                // Open and completion dates use the short date and short time formats of the
                // current culture.
                alarmEntry.OpenDate = alarm.Date.ToString("d") + " " + alarm.Date.ToString("t");
                alarmEntry.OpenDateGraphDT = alarm.Date;
                alarmEntry.OpenDateGraph = alarmEntry.OpenDate;
                alarmEntry.Message = alarm.Message;
                alarmEntry.CompletionDate = alarm.CompletionDate.HasValue ? alarm.CompletionDate.Value.ToString("d") + " " + alarm.CompletionDate.Value.ToString("t") : "";
                // Alarms without a user show the translated "NoneUser" text, so they form their
                // own group in the AssignedTo chart.
                alarmEntry.AssignedTo = alarm.User != null ? alarm.User.FirstName + " " + alarm.User.LastName : Helper.GetStringName("NoneUser");
                alarmEntry.Detatils = alarm.GetAlarmObjectTrapDetails();
                alarmList.Add(alarmEntry);

                // Only the calendar day counts toward the span, so two alarms on the same day give
                // a span of 0 whatever their times.
                if (alarm.Date.Date < firstDate)
                    firstDate = alarm.Date.Date;
                if (alarm.Date.Date > lastDate)
                    lastDate = alarm.Date.Date;
            }

            // Grouping by span: over 60 days groups by month, over 20 by week, over 2 by day, and
            // 2 days or less keeps the full date and time from OpenDate; for example, a 45-day
            // span gives weekly labels. An empty list gives a negative span and changes nothing.
            if ((lastDate - firstDate).Days > 60)
            {
                foreach (var oneAlarmReportEntry in alarmList)
                {
                    oneAlarmReportEntry.OpenDateGraph = oneAlarmReportEntry.OpenDateGraphDT.ToString("yyyy-MM");
                }
            }
            else if ((lastDate - firstDate).Days > 20)
            {

                foreach (var oneAlarmReportEntry in alarmList)
                {
                    // DayOfWeek counts from Sunday as 0, so an alarm on a Wednesday (3) is shifted
                    // back 3 days to Sunday and forward 3 days to Saturday, giving a "yyyy/MM/dd -
                    // MM/dd" label for that Sunday-to-Saturday week.
                    oneAlarmReportEntry.OpenDateGraph = oneAlarmReportEntry.OpenDateGraphDT.AddDays(-1 * (int)oneAlarmReportEntry.OpenDateGraphDT.DayOfWeek).ToString("yyyy/MM/dd")
                        + " - " + oneAlarmReportEntry.OpenDateGraphDT.AddDays(6 - (int)oneAlarmReportEntry.OpenDateGraphDT.DayOfWeek).ToString("MM/dd");
                }
            }
            else if ((lastDate - firstDate).Days > 2)
            {
                foreach (var oneAlarmReportEntry in alarmList)
                {
                    oneAlarmReportEntry.OpenDateGraph = oneAlarmReportEntry.OpenDateGraphDT.ToString("yyyy/MM/dd");
                }
            }
            return alarmList;
        }

        /// <summary>
        /// Builds the human-readable filter summary shown in the report header; the context is
        /// needed to turn user IDs into names.
        /// </summary>
        private static string CreateFilterText(AlarmFilters alarmFilters, WebEntities context)
        {
            StringBuilder filterText = new StringBuilder();
            if (alarmFilters == null)
                return filterText.ToString();

            CreateFilterTextDate(filterText, TranslationManager.GetCaption("OPENDATE"), alarmFilters.OpenDateFrom, alarmFilters.OpenDateTo);
            CreateFilterTextDate(filterText, TranslationManager.GetCaption("COMPLETIONDATE"), alarmFilters.CompDateFrom, alarmFilters.CompDateTo);
            CreateFilterTextIntList(filterText, TranslationManager.GetCaption("SCANNERSLIST"), alarmFilters.ScannerIds);
            CreateFilterTextEnum(filterText, TranslationManager.GetCaption("STATUSES"), alarmFilters.StatusIds, typeof(AlarmStatus));
            CreateFilterTextUsers(context, filterText, TranslationManager.GetCaption("ASSIGNEDTO"), alarmFilters.AssignedToAlarmsUserIds);
            CreateFilterTextEnum(filterText, TranslationManager.GetCaption("CATEGORY"), alarmFilters.CategoryIds, typeof(AlarmsCategory));

            // Lists every category-specific field whichever category was chosen; fields that
            // ParseFilters did not set for that category keep their default values.
            if (alarmFilters.CategoryIds != null && alarmFilters.CategoryIds.Count == 1)
            {
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("OUTLET"), alarmFilters.OutletName);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("SCANNER"), alarmFilters.ScannerName);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("PANEL"), alarmFilters.PanelName);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("SWITCH"), alarmFilters.SwitchName);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("MARKEDNUMBER"), alarmFilters.MarkedNumber);
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("CABLETYPE"), alarmFilters.CableTypeIds, typeof(CableType));
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("CABLECOLOR"), alarmFilters.CableColorIds, typeof(CableColor));
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("CABLELENGTH"), alarmFilters.CableLength);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("PORTNUMBER"), alarmFilters.PortNumber);
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("HWTYPE"), alarmFilters.HardwareTypeIds, typeof(PanelHWType));
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("CONNECTIONTYPE"), alarmFilters.ConnectTypeIds, typeof(ConnectType));
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("PANELTYPE"), alarmFilters.PanelTypeIds, typeof(ScannerPortType));
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("NUMPORTS"), alarmFilters.NumberOfPorts);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("MODELNUMBER"), alarmFilters.ModelNumber);
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("PORTTYPE"), alarmFilters.PortTypeIds, typeof(ScannerPortType));
                CreateFilterTextUsers(context, filterText, TranslationManager.GetCaption("CREATEDBY"), alarmFilters.CreatorUserIds);
                CreateFilterTextUsers(context, filterText, TranslationManager.GetCaption("ASSIGNEDTO"), alarmFilters.AssignedUserIds);
                CreateFilterTextDate(filterText, TranslationManager.GetCaption("DUEDATE"), alarmFilters.DueDateFrom, alarmFilters.DueDateFrom);
                CreateFilterTextObject(filterText, TranslationManager.GetCaption("DETAILS"), alarmFilters.Details);
                // Ip and Mac take their captions from GetProperty rather than GetCaption.
                CreateFilterTextObject(filterText, TranslationManager.GetProperty("Ip"), alarmFilters.IP);
                CreateFilterTextObject(filterText, TranslationManager.GetProperty("Mac"), alarmFilters.MAC);
            }

            return filterText.ToString();
        }

        /// <summary>
        /// An invalid chart dictionary becomes empty, which makes each ShowOrHide method suppress
        /// all of its sections.
        /// </summary>
        private void ShowHideCharts(Dictionary<string, string> charts, List<AlarmReportEntry> alarmList, DateTime firstDate, DateTime lastDate)
        {
            if (!IsValidAlarmsReportCharts(charts))
                charts = new Dictionary<string, string>();

            // The days flag uses the same "more than 2 days" test as EvaluateQuery, so the count
            // chart section chosen matches the grouping applied to OpenDateGraph.
            ShowOrHideCountChartsInAlarmsReport(charts, alarmList, (lastDate - firstDate).Days > 2);
            ShowOrHideScannerIDChartsInAlarmsReport(charts, alarmList);
            ShowOrHideStatusChartsInAlarmsReport(charts, alarmList);
            ShowOrHideCategoryChartsInAlarmsReport(charts, alarmList);
            ShowOrHideAssignedToChartsInAlarmsReport(charts, alarmList);

            // If any chart was shown, the entries section starts on a new page; otherwise the
            // statistics header section is suppressed.
            if (_areGraphsShown)
                _alarmReportDocument.ReportHeaderEntriesSection.SectionFormat.EnableNewPageBefore = true;
            else
                _alarmReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress = true;
        }

        /// <summary>
        /// Checks only the key names, not their values, and the match is case-sensitive; one
        /// unknown key rejects the whole dictionary. An empty dictionary passes.
        /// </summary>
        private static bool IsValidAlarmsReportFiltering(Dictionary<string, string> filtering)
        {
            foreach (var key in filtering.Keys.ToList())
            {
                if (!(
                    key.Equals("OpenDateFrom") ||
                    key.Equals("OpenDateTo") ||
                    key.Equals("CompDateFrom") ||
                    key.Equals("CompDateTo") ||
                    key.Equals("ScannerID") ||
                    key.Equals("Status") ||
                    key.Equals("AssignedToAlarmUser") ||
                    key.Equals("Category") ||
                    key.Equals("OutletName") ||
                    key.Equals("MarkedNumber") ||
                    key.Equals("CableType") ||
                    key.Equals("CableColor") ||
                    key.Equals("CableLength") ||
                    key.Equals("PortNumber") ||
                    key.Equals("HardwareType") ||
                    key.Equals("ConnectType") ||
                    key.Equals("PanelType") ||
                    key.Equals("ScannerName") ||
                    key.Equals("NumberOfPorts") ||
                    key.Equals("CreatorUser") ||
                    key.Equals("AssignedUser") ||
                    key.Equals("DueDate") ||
                    key.Equals("Details") ||
                    key.Equals("PortType") ||
                    key.Equals("PanelName") ||
                    key.Equals("ModelNumber") ||
                    key.Equals("SwitchName") ||
                    key.Equals("IP") ||
                    key.Equals("MAC")
                    ))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// As with filters, one unknown chart key rejects the whole dictionary, and the match is
        /// case-sensitive.
        /// </summary>
        private static bool IsValidAlarmsReportCharts(Dictionary<string, string> charts)
        {
            foreach (var key in charts.Keys.ToList())
            {
                if (!(key.Equals("CountByCurrentFiltering") ||
                    key.Equals("DistributionByScannerID") ||
                    key.Equals("DistributionByStatus") ||
                    key.Equals("DistributionByCategory") ||
                    key.Equals("DistributionByAssignedTo")))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// With no alarms, or when the count chart is not requested, both open-date sections are
        /// suppressed; otherwise only the one that does not fit the grouping is hidden.
        /// </summary>
        private void ShowOrHideCountChartsInAlarmsReport(Dictionary<string, string> charts, List<AlarmReportEntry> alarmList, bool days)
        {
            if (!(charts.ContainsKey("CountByCurrentFiltering") && alarmList.Count > 0))
            {
                _alarmReportDocument.SectionAlarmbyOpenDate.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyOpenDateDays.SectionFormat.EnableSuppress = true;
            }
            else
            {
                // A span over 2 days hides SectionAlarmbyOpenDate and keeps
                // SectionAlarmbyOpenDateDays; a shorter span keeps SectionAlarmbyOpenDate.
                if (days)
                    _alarmReportDocument.SectionAlarmbyOpenDate.SectionFormat.EnableSuppress = true;
                else
                    _alarmReportDocument.SectionAlarmbyOpenDateDays.SectionFormat.EnableSuppress = true;

                _areGraphsShown = true;
            }
        }

        /// <summary>
        /// The three sections are alternative layouts for the same chart; the requested type keeps
        /// one and suppresses the other two.
        /// </summary>
        private void ShowOrHideScannerIDChartsInAlarmsReport(Dictionary<string, string> charts, List<AlarmReportEntry> alarmList)
        {
            // GroupBy(...).Count() > 0 holds exactly when the list is not empty, since every entry
            // has a ScannerId.
            if (!(charts.ContainsKey("DistributionByScannerID") && alarmList.GroupBy(a => a.ScannerId).Count() > 0))
            {
                _alarmReportDocument.SectionAlarmbyScannersPie.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyScannersBar.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyScannersBoth.SectionFormat.EnableSuppress = true;
            }
            else
            {
                // A value other than Pie, Bar or Both matches no case, so all three sections stay
                // visible and the flag is still set.
                switch (charts["DistributionByScannerID"])
                {
                    case "Pie":
                        _alarmReportDocument.SectionAlarmbyScannersBar.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyScannersBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Bar":
                        _alarmReportDocument.SectionAlarmbyScannersPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyScannersBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Both":
                        _alarmReportDocument.SectionAlarmbyScannersPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyScannersBar.SectionFormat.EnableSuppress = true;
                        break;
                }

                _areGraphsShown = true;
            }
        }

        /// <summary>
        /// Uses the same three-layout pattern as the scanner chart, keyed by the entries' Status
        /// text.
        /// </summary>
        private void ShowOrHideStatusChartsInAlarmsReport(Dictionary<string, string> charts, List<AlarmReportEntry> alarmList)
        {
            if (!(charts.ContainsKey("DistributionByStatus") && alarmList.GroupBy(a => a.Status).Count() > 0))
            {
                _alarmReportDocument.SectionAlarmbyStatusPie.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyStatusBar.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyStatusBoth.SectionFormat.EnableSuppress = true;
            }
            else
            {
                switch (charts["DistributionByStatus"])
                {
                    case "Pie":
                        _alarmReportDocument.SectionAlarmbyStatusBar.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyStatusBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Bar":
                        _alarmReportDocument.SectionAlarmbyStatusPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyStatusBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Both":
                        _alarmReportDocument.SectionAlarmbyStatusPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyStatusBar.SectionFormat.EnableSuppress = true;
                        break;
                }

                _areGraphsShown = true;
            }
        }

        /// <summary>
        /// Uses the same three-layout pattern, keyed by the translated category name.
        /// </summary>
        private void ShowOrHideCategoryChartsInAlarmsReport(Dictionary<string, string> charts, List<AlarmReportEntry> alarmList)
        {
            if (!(charts.ContainsKey("DistributionByCategory") && alarmList.GroupBy(a => a.Category).Count() > 0))
            {
                _alarmReportDocument.SectionAlarmbyCategoryPie.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyCategoryBar.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyCategoryBoth.SectionFormat.EnableSuppress = true;
            }
            else
            {
                switch (charts["DistributionByCategory"])
                {
                    case "Pie":
                        _alarmReportDocument.SectionAlarmbyCategoryBar.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyCategoryBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Bar":
                        _alarmReportDocument.SectionAlarmbyCategoryPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyCategoryBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Both":
                        _alarmReportDocument.SectionAlarmbyCategoryPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyCategoryBar.SectionFormat.EnableSuppress = true;
                        break;
                }

                _areGraphsShown = true;
            }
        }

        /// <summary>
        /// Uses the same three-layout pattern, keyed by AssignedTo, where unassigned alarms share
        /// the "NoneUser" text.
        /// </summary>
        private void ShowOrHideAssignedToChartsInAlarmsReport(Dictionary<string, string> charts, List<AlarmReportEntry> alarmList)
        {

            if (!(charts.ContainsKey("DistributionByAssignedTo") && alarmList.GroupBy(a => a.AssignedTo).Count() > 0))
            {
                _alarmReportDocument.SectionAlarmbyAssignedPie.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyAssignedBar.SectionFormat.EnableSuppress = true;
                _alarmReportDocument.SectionAlarmbyAssignedBoth.SectionFormat.EnableSuppress = true;
            }
            else
            {
                switch (charts["DistributionByAssignedTo"])
                {
                    case "Pie":
                        _alarmReportDocument.SectionAlarmbyAssignedBar.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyAssignedBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Bar":
                        _alarmReportDocument.SectionAlarmbyAssignedPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyAssignedBoth.SectionFormat.EnableSuppress = true;
                        break;
                    case "Both":
                        _alarmReportDocument.SectionAlarmbyAssignedPie.SectionFormat.EnableSuppress = true;
                        _alarmReportDocument.SectionAlarmbyAssignedBar.SectionFormat.EnableSuppress = true;
                        break;
                }

                _areGraphsShown = true;
            }
        }
    }
}
