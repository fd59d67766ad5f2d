/*
 * Builds the rack equipment report. Generate parses the filter dictionary into an ancestor
 * location and a list of equipment types, queries the matching rack equipment and turns each item
 * into a report row. It then fills per-device and aggregate port usage, toggles chart sections,
 * and binds the rows and port usage list to the loaded report and its first subreport. The
 * _ancestor field is set by ParseFilters and read later by CreateQuery, SetEquipLocationPath,
 * CreateFilterText and the chart logic, so ParseFilters must run first in each Generate call.
 * Report rows are shared between the result list and per-type dictionaries, so the port usage
 * methods update the returned rows in place.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Linq;
using System.Text;
using CommonServersLib.Translations;
using CrystalDecisions.CrystalReports.Engine;
using ServerLogic.Models;

namespace ServerLogic.Reports
{
    /// <summary>
    /// Class that is used for creating the racks and devices report
    /// </summary>
    public class RackEquipmentReportGenerator: ReportGenerator
    {
        /// <summary>
        /// Loaded once in the constructor; each Generate call rebinds its data sources and section
        /// flags, then returns this same instance.
        /// </summary>
        private RackEquipmentReport _equipmentReportDocument;
        /// <summary>
        /// Set by ParseFilters from the "Ancestor" filter and read by the query, location path,
        /// filter text and chart logic. A null value makes CreateQuery use the EquipID -1 query,
        /// and makes the path and chart logic behave as company level.
        /// </summary>
        private Location _ancestor;
        /// <summary>
        /// Sets the template category for the base class and loads RackEquipmentReport.rpt from the
        /// Reports folder under the application base directory. It also unsuppresses the brand
        /// header section named by the base class's _brandHeaderName.
        /// </summary>
        public RackEquipmentReportGenerator() : base()
        {
            _category = ReportTemplateCategory.RackEquipmentReportTemplate;
            _equipmentReportDocument = new RackEquipmentReport();
            _equipmentReportDocument.Load(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Reports\RackEquipmentReport.rpt"));
            _equipmentReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
        }

        /// <summary>
        /// Exposes the same loaded report instance that Generate fills and returns.
        /// </summary>
        public override ReportDocument ReportDocument
        {
            get { return _equipmentReportDocument; }
        }
        /// <summary>
        /// Genrates the type and racks report data
        /// </summary>
        /// <param name="filters">filter of the report</param>
        /// <param name="charts">information about how to display the charts</param>
        protected override ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
        {
            // All queries and port checks run inside this block, before the context is disposed;
            // only the in-memory row list and port usage list are handed to the report.
            using (var webEntityWrapper = new WebEntityWrapper())
            {
                var context = webEntityWrapper.Context;
                // The location list serves two uses: ParseFilters resolves the "Ancestor" filter
                // against it, and EvaluateQuery looks up each rack's parent in it. The path
                // builder reads that parent's Type and Name directly, so every rack parent must be
                // present in this list.
                var locations = LocationManager.Instance.GetLocations(0, 5, false);
                // Returns null when the dictionary has any key other than "Ancestor" or
                // "EquipType"; CreateQuery and CreateFilterText both handle that null.
                EquipmentFilters equipFilters = ParseFilters(filters, locations);

                // Built from the parsed filters and the _ancestor field that ParseFilters has just
                // set.
                IQueryable<RackEquipment> query = CreateQuery(equipFilters, context);

                List<int> equipTypes;
                List<PortUsageEntry> portUsageList;
                // Rows come back sorted by rack path with the highest U position first. equipTypes
                // lists only the types whose ports were counted, and portUsageList holds
                // aggregated used and free counts for the subreport.
                List<RackEquipmentReportEntry> equipmentList = EvaluateQuery(query, context, locations, out equipTypes, out portUsageList);

                string filterText = CreateFilterText(equipFilters);

                ShowFilterText(filterText, _equipmentReportDocument.Header);
                // Needs the final row list and equipTypes, so it must follow EvaluateQuery.
                ShowHideCharts(charts, equipmentList, equipTypes);
                _equipmentReportDocument.SetDataSource(equipmentList);
                // The first subreport is bound to the aggregated port usage rows, in the order the
                // port usage methods appended them.
                _equipmentReportDocument.Subreports[0].SetDataSource(portUsageList);
            }

            // Captions are localized after all sections and data sources are set, outside the
            // database block.
            LocalizeCaptions();

            return _equipmentReportDocument;
        }
        /// <summary>
        /// Parses filter information and generates equipment filters
        /// </summary>
        /// <param name="filters">filter data to parse</param>
        /// <param name="locations">locations, that are needed for parsing location data</param>
        private EquipmentFilters ParseFilters(Dictionary<string, string> filters, List<Location> locations)
        {
            // Any unrecognized key rejects the whole filter set; an empty dictionary passes the
            // check.
            if (!IsValidRackEquipmentReportFiltering(filters))
            {
                return null;
            }
            var equipmentFilters = new EquipmentFilters();
            // Must be assigned before GetDescendants and before any later step reads _ancestor.
            _ancestor = ParseLocation(filters, locations, "Ancestor");
            // The descendant ids are used by CreateQuery only when the ancestor is not itself a
            // rack.
            equipmentFilters.DescendantIds = GetDescendants(_ancestor);
            equipmentFilters.EquipTypeIds = ParseIntList(filters, "EquipType");
            return equipmentFilters;
        }
        /// <summary>
        /// Creates query from the filters
        /// </summary>
        /// <param name="equipFilters">filters that are used for building the query</param>
        /// <param name="context">db context</param>
        private IQueryable<RackEquipment> CreateQuery(EquipmentFilters equipFilters, WebEntities context)
        {
            // Including Rack eager-loads each item's rack, whose LocationID, ParentID and Name are
            // read for filtering and for building location paths.
            IQueryable<RackEquipment> query = context.RackEquipment.Include("Rack");
            // Without valid filters or an ancestor, the query is restricted to EquipID -1 rather
            // than returning every item.
            if (equipFilters == null || _ancestor == null)
            {
                return query.Where(eq => eq.EquipID == -1);
            }
            //get all racks, that are descendants of the chosen ancestor
            if (_ancestor.Type == (int)LocationType.Rack)
            {
                // A rack ancestor has no descendant racks to expand, so equipment is matched on
                // its own rack's LocationID.
                query = query.Where(eq => eq.Rack.LocationID == _ancestor.LocationID);
            }
            else
            {
                // A non-rack ancestor filters via QueryBy on the rack's LocationID against the
                // descendant ids collected in ParseFilters.
                query = QueryBy(query, equipFilters.DescendantIds, eq => eq.Rack.LocationID);
            }

            //get only the equipment of the chosen types
            query = QueryBy(query, equipFilters.EquipTypeIds, eq => eq.EquipType);

            return query;
        }
        /// <summary>
        /// Extracts report entries from the query
        /// </summary>
        /// <param name="query">query used for extracting report data</param>
        /// <param name="context">db context</param>
        /// <param name="locations">list of all locations. used for aquiring location data of the racks</param>
        /// <param name="equipTypes">equipment types, that that are included in the report filter</param>
        /// <param name="portUsageList">port usage data for the sub report</param>
        private List<RackEquipmentReportEntry> EvaluateQuery(IQueryable<RackEquipment> query, WebEntities context, List<Location> locations, out List<int> equipTypes, out List<PortUsageEntry> portUsageList)
        {
            var result = new List<RackEquipmentReportEntry>();
            // Each per-type dictionary maps EquipID to the same row object added to result. A port
            // usage method can therefore update a row by id, and the change shows in the returned
            // list.
            var panels = new Dictionary<int, RackEquipmentReportEntry>();
            var frontPassivePanels = new Dictionary<int, RackEquipmentReportEntry>();
            var frontContactPanels = new Dictionary<int, RackEquipmentReportEntry>();
            var frontScanners = new Dictionary<int, RackEquipmentReportEntry>();
            var switches = new Dictionary<int, RackEquipmentReportEntry>();
            var frontServers = new Dictionary<int, RackEquipmentReportEntry>();

            // Enumerating the query runs it against the database. Every item becomes one row, and
            // only the six types tested below are also routed to a port usage dictionary.
            foreach (RackEquipment equip in query)
            {
                // A missing U position or size becomes 0; front usage starts as the localized NA
                // caption and back usage as empty. Rows keep these defaults when no port group
                // updates them.
                var equipEntry = new RackEquipmentReportEntry
                {
                    Name = equip.EquipName,
                    Type = Helper.GetEnumValueName((EquipmentType) equip.EquipType),
                    UPosition = equip.Unum ?? 0,
                    USize = equip.Usize ?? 0,
                    FrontUsage = TranslationManager.GetCaption("NA"),
                    BackUsage = ""
                };

                // The rack's parent is resolved from the preloaded location list by ParentID, not
                // from the database.
                Location rackParent = locations.Find(l => l.LocationID == equip.Rack.ParentID);
                SetEquipLocationPath(equip, rackParent, equipEntry);

                result.Add(equipEntry);
                // Each item lands in at most one dictionary, chosen by its EquipType byte; items
                // of any other type get no port usage columns.
                if (equip.EquipType == (byte) EquipmentType.SmartPanel)
                {
                    panels.Add(equip.EquipID, equipEntry);
                }
                else if (equip.EquipType == (byte) EquipmentType.PassivePanel)
                {
                    frontPassivePanels.Add(equip.EquipID, equipEntry);
                }
                else if (equip.EquipType == (byte) EquipmentType.Switch)
                {
                    switches.Add(equip.EquipID, equipEntry);
                }
                else if (equip.EquipType == (byte) EquipmentType.Scanner)
                {
                    frontScanners.Add(equip.EquipID, equipEntry);
                }
                else if (equip.EquipType == (byte)EquipmentType.ContactPanel)
                {
                    frontContactPanels.Add(equip.EquipID, equipEntry);
                }
                else if (equip.EquipType == (byte)EquipmentType.Server)
                {
                    frontServers.Add(equip.EquipID, equipEntry);
                }
            }
            //A list of equipment types that are included in the report
            equipTypes = new List<int>();
            //A list of port usage data for the sub report
            portUsageList = new List<PortUsageEntry>();

            // Call order sets the order of entries in portUsageList and therefore in the
            // subreport: smart panels, passive panels, contact panels, switches, servers, then
            // scanners. Each call appends its type to equipTypes only when it found ports.
            GetSmartPanelFrontAndBackPortUsage(context, ref portUsageList, ref equipTypes, ref panels);
            GetPassivePanelFrontAndBackPortUsage(context, ref portUsageList, ref equipTypes, ref frontPassivePanels);
            GetContactPanelFrontAndBackPortUsage(context, ref portUsageList, ref equipTypes, ref frontContactPanels);
            GetSwitchPortUsage(context, ref portUsageList, ref equipTypes, ref switches);
            GetServerPortUsage(context, ref portUsageList, ref equipTypes, ref frontServers);
            GetScannerPortUsage(context, ref portUsageList, ref equipTypes, ref frontScanners);

            // OrderBy is stable, so the final sort by RackName keeps the reversed, descending U
            // order within each rack path. For example, rows in one rack at U 1, 10 and 5 come out
            // as 10, 5, 1.
            result = result.OrderBy(eq => eq.UPosition).Reverse().OrderBy(eq => eq.RackName).ToList();

            return result;
        }
        /// <summary>
        /// Creates filter text that represents the chosen filters
        /// </summary>
        /// <param name="equipFilters">filters that were used for generating the report</param>
        private string CreateFilterText(EquipmentFilters equipFilters)
        {
            var filterText = new StringBuilder();
            // The location part of the text is written from the _ancestor field rather than from
            // equipFilters.
            CreateFilterTextLocation(filterText, _ancestor);
            // Invalid filtering returns null from ParseFilters, and then no type filter is written.
            if (equipFilters != null)
                CreateFilterTextEnum(filterText, TranslationManager.GetCaption("RACKEQTYPE"), equipFilters.EquipTypeIds,
                    typeof(EquipmentType));
            return filterText.ToString();
        }

        /// <summary>
        /// Shows and hides the report charts
        /// </summary>
        private void ShowHideCharts(Dictionary<string, string> charts, List<RackEquipmentReportEntry> equipmentList, List<int> equipTypes)
        {
            // Unknown keys, or any value starting with "[", discard all chart settings, which
            // leaves every type chart and the port usage section hidden.
            if (!IsValidRackEquipmentReportCharts(charts))
            {
                charts = new Dictionary<string, string>();
            }
            // Reset before both helpers run; each helper sets the flag only when it unsuppresses a
            // section.
            _areGraphsShown = false;
            ShowOrHideTypeRackCharts(charts, equipmentList);
            ShowOrHidePortUsageEquipReport(charts, equipTypes);

            if (_areGraphsShown)
            {
                //if at least one graph was shown, new page will be neeeded
                _equipmentReportDocument.ReportHeaderEntriesSection.SectionFormat.EnableNewPageBefore = true;
            }
            else
            {
                // With no graphs, the whole statistics header section is suppressed instead of
                // forcing a page break before the entries.
                _equipmentReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress = true;
            }
        }

        /// <summary>
        /// Builds the Site, Building, Floor, Room and Rack display strings for a row, then prefixes
        /// each level with the levels above it, stopping at the level the chosen ancestor already
        /// fixes.
        /// </summary>
        private void SetEquipLocationPath(RackEquipment equip, Location rackParent, RackEquipmentReportEntry equipEntry)
        {
            // RackName starts as " / " plus the rack name so it can later be appended directly to
            // RoomName.
            equipEntry.RackName = " / " + equip.Rack.Name;
            // Because of the != test, only a DataCenterRoom parent can reach the else branch.
            // Every other parent is read as a room with a floor and building above it and an
            // optional site above those.
            if (rackParent.Type == (int)LocationType.Room || rackParent.Type == (int)LocationType.NetworkRoom || rackParent.Type != (int)LocationType.DataCenterRoom)
            {
                equipEntry.RoomName = rackParent.Name;
                equipEntry.FloorName = rackParent.Parent.Name;
                equipEntry.BuildingName = rackParent.Parent.Parent.Name;
                equipEntry.SiteName = rackParent.Parent.Parent.Parent != null
                    ? rackParent.Parent.Parent.Parent.Name
                    : "";
            }
            else
            {
                // A DataCenterRoom parent leaves RoomName empty; its own name fills the floor
                // slot, and building and site come from its ancestors.
                equipEntry.RoomName = "";
                equipEntry.FloorName = rackParent.Name;
                equipEntry.BuildingName = rackParent.Parent.Name;
                equipEntry.SiteName = rackParent.Parent.Parent != null ? rackParent.Parent.Parent.Name : "";
            }

            // Prefixes accumulate top-down. With no ancestor or a Type of at most 1, the site is
            // prepended to the building; at most 2, the building path is prepended to the floor;
            // at most 3, the floor path is prepended to the room. For a Type of 2, a row ends as
            // "Building / Floor / Room / Rack".
            if (_ancestor == null || _ancestor.Type <= 1)
            {
                equipEntry.BuildingName = equipEntry.SiteName + " / " + equipEntry.BuildingName;
            }

            if (_ancestor == null || _ancestor.Type <= 2)
            {
                equipEntry.FloorName = equipEntry.BuildingName + " / " + equipEntry.FloorName;
            }

            if (_ancestor == null || _ancestor.Type <= 3)
            {
                equipEntry.RoomName = equipEntry.FloorName + " / " + equipEntry.RoomName;
            }

            // RackName ends as the full visible path, which EvaluateQuery sorts on and the chart
            // check groups on.
            equipEntry.RackName = equipEntry.RoomName + equipEntry.RackName;
        }

        /// <summary>
        /// Splits smart panels by PanelType into PP and CC tallies. For each panel group, it sets
        /// the total, used and formatted front and back counts on the row, and prefixes the row's
        /// type text. It then adds the used and free counts to the matching aggregate entries.
        /// </summary>
        private static void GetSmartPanelFrontAndBackPortUsage(WebEntities context, ref List<PortUsageEntry> portUsageList, 
            ref List<int> equipTypes, ref Dictionary<int, RackEquipmentReportEntry> panels)
        {
            // GeneratePortQuery returns the groups behind a general EntityObject signature; the as
            // cast recovers the concrete key and element types.
            IEnumerable<IGrouping<RackEquipment, SmartPanelPort>> portQueryResult = GeneratePortQuery(context, panels, typeof(SmartPanelPort).Name) as IEnumerable<IGrouping<RackEquipment, SmartPanelPort>>;
            
            // The boolean marks a used (true) or free (false) entry, so each caption appears once
            // as used and once as free.
            var frontPortsPP = new PortUsageEntry(TranslationManager.GetCaption("PPPANELFRONT"), true);
            var backPortsPP = new PortUsageEntry(TranslationManager.GetCaption("PPPANELBACK"), true);
            var frontPortsCC = new PortUsageEntry(TranslationManager.GetCaption("CCPANELFRONT"), true);
            var backPortsCC = new PortUsageEntry(TranslationManager.GetCaption("CCPANELBACK"), true);
            var freeFrontPortsPP = new PortUsageEntry(TranslationManager.GetCaption("PPPANELFRONT"), false);
            var freeBackPortsPP = new PortUsageEntry(TranslationManager.GetCaption("PPPANELBACK"), false);
            var freeFrontPortsCC = new PortUsageEntry(TranslationManager.GetCaption("CCPANELFRONT"), false);
            var freeBackPortsCC = new PortUsageEntry(TranslationManager.GetCaption("CCPANELBACK"), false);
            // Only groups whose key is a SmartPanel are counted; a row with no matching port group
            // keeps its default usage text.
            foreach (var group in portQueryResult)
            {
                if (group.Key is SmartPanel)
                {
                    // Every port in the group counts as both a front and a back port, so both
                    // totals equal the group size.
                    panels[group.Key.EquipID].FrontPortCount = group.Count();
                    panels[group.Key.EquipID].BackPortCount = group.Count();
                    // The type text becomes the PanelType enum name, a space, then the existing
                    // type name.
                    panels[group.Key.EquipID].Type = ((ScannerPortType)((SmartPanel)group.Key).PanelType) + " " + panels[group.Key.EquipID].Type;
                    if (((SmartPanel)group.Key).Architecture == (int)ConnectType.InterConnect)
                    {
                        //only front port of the panel can be attached to contact panels
                        panels[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Front) != null).Count();
                    }
                    // Front usage is counted by ports with a patch cord and back usage by ports
                    // attached on the back side. PanelType decides only whether the PP or the CC
                    // tallies receive the counts.
                    if (((SmartPanel)group.Key).PanelType == (int)ScannerPortType.PP) //partch panel
                    {
                        panels[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetPatchCord() != null).Count();
                        panels[group.Key.EquipID].UsedBackPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Back) != null).Count();
                        frontPortsPP.PortCount += panels[group.Key.EquipID].UsedFronPortCount;
                        backPortsPP.PortCount += panels[group.Key.EquipID].UsedBackPortCount;
                        // Free counts are the group size minus used. For 24 ports with 10 patched
                        // and 6 attached at the back, the PP tallies gain 10 used front, 14 free
                        // front, 6 used back and 18 free back.
                        freeFrontPortsPP.PortCount += group.Count() - panels[group.Key.EquipID].UsedFronPortCount;
                        freeBackPortsPP.PortCount += group.Count() - panels[group.Key.EquipID].UsedBackPortCount;
                    }
                    else
                    {
                        panels[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetPatchCord() != null).Count();
                        panels[group.Key.EquipID].UsedBackPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Back) != null).Count();
                        frontPortsCC.PortCount += panels[group.Key.EquipID].UsedFronPortCount;
                        backPortsCC.PortCount += panels[group.Key.EquipID].UsedBackPortCount;
                        freeFrontPortsCC.PortCount += group.Count() - panels[group.Key.EquipID].UsedFronPortCount;
                        freeBackPortsCC.PortCount += group.Count() - panels[group.Key.EquipID].UsedBackPortCount;
                    }
                    // The localized PORTSOFFRONT and PORTSOFBACK captions are format strings given
                    // the used count as argument 0 and the total as argument 1.
                    panels[group.Key.EquipID].FrontUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFFRONT"),
                        panels[group.Key.EquipID].UsedFronPortCount,
                        panels[group.Key.EquipID].FrontPortCount);
                    panels[group.Key.EquipID].BackUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFBACK"), panels[group.Key.EquipID].UsedBackPortCount,
                        panels[group.Key.EquipID].BackPortCount);
                }
            }

            // Used plus free front equals the summed PP port totals, so this holds whenever any PP
            // panel had ports. All four PP entries are then added in the order front, free front,
            // back, free back.
            if (frontPortsPP.PortCount + freeFrontPortsPP.PortCount > 0)
            {
                portUsageList.Add(frontPortsPP);
                portUsageList.Add(freeFrontPortsPP);
                portUsageList.Add(backPortsPP);
                portUsageList.Add(freeBackPortsPP);
                equipTypes.Add((int)EquipmentType.SmartPanel);
            }
            if (frontPortsCC.PortCount + freeFrontPortsCC.PortCount > 0)
            {
                portUsageList.Add(frontPortsCC);
                portUsageList.Add(freeFrontPortsCC);
                portUsageList.Add(backPortsCC);
                portUsageList.Add(freeBackPortsCC);
                // The SmartPanel type is recorded only once, even when both PP and CC tallies are
                // present.
                if (!equipTypes.Contains((int)EquipmentType.SmartPanel))
                {
                    equipTypes.Add((int)EquipmentType.SmartPanel);
                }
            }
        }

        /// <summary>
        /// Follows the smart panel flow without a PP/CC split. Front and back used counts come from
        /// ports attached on each side, and the front and back entry pairs are appended separately.
        /// </summary>
        private static void GetPassivePanelFrontAndBackPortUsage(WebEntities context, ref List<PortUsageEntry> portUsageList,
            ref List<int> equipTypes, ref Dictionary<int, RackEquipmentReportEntry> panels)
        {
            // Groups are keyed by the owning equipment; only keys that are PassivePanel instances
            // are counted below.
            IEnumerable<IGrouping<RackEquipment, PassivePort>> portQueryResult = GeneratePortQuery(context, panels, typeof(PassivePort).Name) as IEnumerable<IGrouping<RackEquipment, PassivePort>>;

            var portsFrontUsed = new PortUsageEntry(TranslationManager.GetCaption("PASSIVEPANELFRONT"), true);
            var portsFrontNotUsed = new PortUsageEntry(TranslationManager.GetCaption("PASSIVEPANELFRONT"), false);
            var portsBackUsed = new PortUsageEntry(TranslationManager.GetCaption("PASSIVEPANELBACK"), true);
            var portsBackNotUsed = new PortUsageEntry(TranslationManager.GetCaption("PASSIVEPANELBACK"), false);
            foreach (var group in portQueryResult)
            {
                if (group.Key is PassivePanel)
                {
                    // Totals come from the equipment's own Ports collection filtered to
                    // PassivePort, not from the group count; front and back totals are equal.
                    panels[group.Key.EquipID].FrontPortCount = group.Key.Ports.OfType<PassivePort>().Count();
                    panels[group.Key.EquipID].BackPortCount = group.Key.Ports.OfType<PassivePort>().Count();
                    panels[group.Key.EquipID].Type = panels[group.Key.EquipID].Type;
                    panels[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Front) != null).Count();
                    panels[group.Key.EquipID].UsedBackPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Back) != null).Count();
                    portsFrontUsed.PortCount += panels[group.Key.EquipID].UsedFronPortCount;
                    portsBackUsed.PortCount += panels[group.Key.EquipID].UsedBackPortCount;
                    // Free counts are the total minus used on each side. For 24 ports with 20
                    // attached at the front and 3 at the back, front gains 20 used and 4 free, and
                    // back gains 3 used and 21 free.
                    portsFrontNotUsed.PortCount += panels[group.Key.EquipID].FrontPortCount - panels[group.Key.EquipID].UsedFronPortCount;
                    portsBackNotUsed.PortCount += panels[group.Key.EquipID].BackPortCount - panels[group.Key.EquipID].UsedBackPortCount;
                    panels[group.Key.EquipID].FrontUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFFRONT"),
                        panels[group.Key.EquipID].UsedFronPortCount,
                        panels[group.Key.EquipID].FrontPortCount);
                    panels[group.Key.EquipID].BackUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFBACK"),
                        panels[group.Key.EquipID].UsedBackPortCount,
                        panels[group.Key.EquipID].BackPortCount);
                }
            }
            // The front pair is appended first, then the back pair; the Contains check keeps the
            // type listed at most once.
            if (portsFrontUsed.PortCount + portsFrontNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsFrontUsed);
                portUsageList.Add(portsFrontNotUsed);
                equipTypes.Add((int)EquipmentType.PassivePanel);
            }
            if (portsBackUsed.PortCount + portsBackNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsBackUsed);
                portUsageList.Add(portsBackNotUsed);
                if (!equipTypes.Contains((int)EquipmentType.PassivePanel))
                {
                    equipTypes.Add((int)EquipmentType.PassivePanel);
                }
            }
        }

        /// <summary>
        /// Contact panels follow the passive panel flow, with contact panel captions and a
        /// ContactPanel key check.
        /// </summary>
        private static void GetContactPanelFrontAndBackPortUsage(WebEntities context, ref List<PortUsageEntry> portUsageList, 
            ref List<int> equipTypes, ref Dictionary<int, RackEquipmentReportEntry> panels)
        {
            IEnumerable<IGrouping<RackEquipment, ContactPanelPort>> portQueryResult = GeneratePortQuery(context, panels, typeof(ContactPanelPort).Name) as IEnumerable<IGrouping<RackEquipment, ContactPanelPort>>;
            
            var portsFrontUsed = new PortUsageEntry(TranslationManager.GetCaption("CONTACTPANELFRONT"), true);
            var portsFrontNotUsed = new PortUsageEntry(TranslationManager.GetCaption("CONTACTPANELFRONT"), false);
            var portsBackUsed = new PortUsageEntry(TranslationManager.GetCaption("CONTACTPANELBACK"), true);
            var portsBackNotUsed = new PortUsageEntry(TranslationManager.GetCaption("CONTACTPANELBACK"), false);
            foreach (var group in portQueryResult)
            {
                if (group.Key is ContactPanel)
                {
                    // Totals here use the count of every entry in the equipment's Ports collection
                    // rather than filtering by port subtype.
                    panels[group.Key.EquipID].FrontPortCount = group.Key.Ports.Count;
                    panels[group.Key.EquipID].BackPortCount = group.Key.Ports.Count;
                    panels[group.Key.EquipID].Type = panels[group.Key.EquipID].Type;
                    panels[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Front) != null).Count();
                    panels[group.Key.EquipID].UsedBackPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Back) != null).Count();
                    portsFrontUsed.PortCount += panels[group.Key.EquipID].UsedFronPortCount;
                    portsBackUsed.PortCount += panels[group.Key.EquipID].UsedBackPortCount;
                    portsFrontNotUsed.PortCount += panels[group.Key.EquipID].FrontPortCount - panels[group.Key.EquipID].UsedFronPortCount;
                    portsBackNotUsed.PortCount += panels[group.Key.EquipID].BackPortCount - panels[group.Key.EquipID].UsedBackPortCount;
                    panels[group.Key.EquipID].FrontUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFFRONT"),
                        panels[group.Key.EquipID].UsedFronPortCount,
                        panels[group.Key.EquipID].FrontPortCount);
                    panels[group.Key.EquipID].BackUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFBACK"),
                        panels[group.Key.EquipID].UsedBackPortCount,
                        panels[group.Key.EquipID].BackPortCount);
                }
            }
            // Same appending rule as passive panels: the front pair when the front sum is
            // positive, then the back pair, recording ContactPanel at most once.
            if (portsFrontUsed.PortCount + portsFrontNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsFrontUsed);
                portUsageList.Add(portsFrontNotUsed);
                equipTypes.Add((int)EquipmentType.ContactPanel);
            }
            if (portsBackUsed.PortCount + portsBackNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsBackUsed);
                portUsageList.Add(portsBackNotUsed);
                if (!equipTypes.Contains((int)EquipmentType.ContactPanel))
                {
                    equipTypes.Add((int)EquipmentType.ContactPanel);
                }
            }
        }

        /// <summary>
        /// Switches have front usage only: the total is the group size, and the used ports are
        /// those attached on the front side. BackUsage stays empty.
        /// </summary>
        private static void GetSwitchPortUsage(WebEntities context, ref List<PortUsageEntry> portUsageList, 
            ref List<int> equipTypes, ref Dictionary<int, RackEquipmentReportEntry> switches)
        {
            IEnumerable<IGrouping<RackEquipment, SwitchPort>> portQueryResult = GeneratePortQuery(context, switches, typeof(SwitchPort).Name) as IEnumerable<IGrouping<RackEquipment, SwitchPort>>;

            var portsFrontUsed = new PortUsageEntry(TranslationManager.GetCaption("SWITCH"), true);
            var portsFrontNotUsed = new PortUsageEntry(TranslationManager.GetCaption("SWITCH"), false);
            foreach (var group in portQueryResult)
            {
                if (group.Key is Switch)
                {
                    // Only groups whose key is a Switch update a row; the row is found by the
                    // key's EquipID.
                    switches[group.Key.EquipID].FrontPortCount = group.Count();
                    switches[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Front) != null).Count();
                    switches[group.Key.EquipID].FrontUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFFRONT"),
                        switches[group.Key.EquipID].UsedFronPortCount,
                        switches[group.Key.EquipID].FrontPortCount);
                    portsFrontUsed.PortCount += switches[group.Key.EquipID].UsedFronPortCount;
                    // Free front is the group size minus used, so 48 ports with 30 attached add 30
                    // used and 18 free.
                    portsFrontNotUsed.PortCount += group.Count() - switches[group.Key.EquipID].UsedFronPortCount;
                }
            }
            // Adds one used and one free entry and records the Switch type, which
            // ShowOrHidePortUsageEquipReport checks for.
            if (portsFrontUsed.PortCount + portsFrontNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsFrontUsed);
                portUsageList.Add(portsFrontNotUsed);
                equipTypes.Add((int)EquipmentType.Switch);
            }
        }

        /// <summary>
        /// Servers follow the switch flow, using the SERVER caption and a Server key check.
        /// </summary>
        private void GetServerPortUsage(WebEntities context, ref List<PortUsageEntry> portUsageList, 
            ref List<int> equipTypes, ref Dictionary<int, RackEquipmentReportEntry> servers)
        {
            IEnumerable<IGrouping<RackEquipment, ServerPort>> portQueryResult = GeneratePortQuery(context, servers, typeof(ServerPort).Name) as IEnumerable<IGrouping<RackEquipment, ServerPort>>;

            var portsFrontUsed = new PortUsageEntry(TranslationManager.GetCaption("SERVER"), true);
            var portsFrontNotUsed = new PortUsageEntry(TranslationManager.GetCaption("SERVER"), false);

            foreach (var group in portQueryResult)
            {
                if (group.Key is Server)
                {
                    servers[group.Key.EquipID].FrontPortCount = group.Count();
                    servers[group.Key.EquipID].UsedFronPortCount = group.Where(port => port.GetAttachedPort(Models.Port.Side.Front) != null).Count();
                    servers[group.Key.EquipID].FrontUsage = string.Format(
                        TranslationManager.GetCaption("PORTSOFFRONT"),
                        servers[group.Key.EquipID].UsedFronPortCount,
                        servers[group.Key.EquipID].FrontPortCount);
                    portsFrontUsed.PortCount += servers[group.Key.EquipID].UsedFronPortCount;
                    portsFrontNotUsed.PortCount += group.Count() - servers[group.Key.EquipID].UsedFronPortCount;
                }
            }
            // Server is recorded in equipTypes, but Server is not among the types that
            // ShowOrHidePortUsageEquipReport tests to reveal the port usage section.
            if (portsFrontUsed.PortCount + portsFrontNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsFrontUsed);
                portUsageList.Add(portsFrontNotUsed);
                equipTypes.Add((int)EquipmentType.Server);
            }
        }

        /// <summary>
        /// Groups scanner ports by their Scanner and treats half of each group as the PP side and
        /// half as the CC side. Used ports on each side are split into those whose BasePanel is a
        /// smart panel and those whose BasePanel is a contact panel.
        /// </summary>
        private static void GetScannerPortUsage(WebEntities context, ref List<PortUsageEntry> portUsageList, 
            ref List<int> equipTypes, ref Dictionary<int, RackEquipmentReportEntry> scanners)
        {
            // This cast uses Scanner keys because GeneratePortQuery groups scanner ports by
            // Scanner rather than by RackEquipment.
            IEnumerable<IGrouping<Scanner, ScannerPort>> portQueryResult = GeneratePortQuery(context, scanners, typeof(ScannerPort).Name) as IEnumerable<IGrouping<Scanner, ScannerPort>>;
            var portsPPUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERPP"), true);
            var portsCCUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERCC"), true);
            var portsPPNotUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERPP"), false);
            var portsCCNotUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERCC"), false);
            var contactPortsPPUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERPPCONTACT"), true);
            var contactPortsCCUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERCCCONTACT"), true);
            var contactPortsPPNotUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERPPCONTACT"), false);
            var contactPortsCCNotUsed = new PortUsageEntry(TranslationManager.GetCaption("SCANNERCCCONTACT"), false);
            foreach (var group in portQueryResult)
            {
                // Integer division: a group of 17 ports gives 8 per side.
                scanners[group.Key.EquipID].FrontPortCount = group.Count() / 2;
                scanners[group.Key.EquipID].BackPortCount = group.Count() / 2;
                // A port counts as used only if it has a BasePanel of the tested class, its
                // PanelHWID is above 0, and that panel's PanelType is PP for the front side or CC
                // for the back side.
                scanners[group.Key.EquipID].UsedFronPortCount = group.Where(
                    port => port.BasePanel != null && port.BasePanel is SmartPanel && port.PanelHWID > 0 &&
                            (port.BasePanel as SmartPanel).PanelType == (byte) ScannerPortType.PP).Count();
                scanners[group.Key.EquipID].UsedBackPortCount =
                    group.Where(
                        port =>
                            port.BasePanel != null && port.BasePanel is SmartPanel &&
                            port.PanelHWID > 0 &&
                            (port.BasePanel as SmartPanel).PanelType == (byte) ScannerPortType.CC).Count();
                // The same tests are repeated against contact panels so that their connections can
                // be reported in separate entries.
                int usedContactPortsCountPP = group.Where(
                    port => port.BasePanel != null && port.BasePanel is ContactPanel && port.PanelHWID > 0 &&
                            (port.BasePanel as ContactPanel).PanelType == (byte) ScannerPortType.PP).Count();
                int usedContactPortsCountCC = group.Where(
                    port => port.BasePanel != null && port.BasePanel is ContactPanel && port.PanelHWID > 0 &&
                            (port.BasePanel as ContactPanel).PanelType == (byte) ScannerPortType.CC).Count();
                // The row totals combine smart and contact panel connections, so FrontUsage and
                // BackUsage show the combined used counts against each half.
                scanners[group.Key.EquipID].UsedFronPortCount += usedContactPortsCountPP;
                scanners[group.Key.EquipID].UsedBackPortCount += usedContactPortsCountCC;
                scanners[group.Key.EquipID].FrontUsage = string.Format(
                    TranslationManager.GetCaption("PORTSOFPP"),
                    scanners[group.Key.EquipID].UsedFronPortCount,
                    scanners[group.Key.EquipID].FrontPortCount);
                scanners[group.Key.EquipID].BackUsage = string.Format(
                    TranslationManager.GetCaption("PORTSOFCC"),
                    scanners[group.Key.EquipID].UsedBackPortCount,
                    scanners[group.Key.EquipID].BackPortCount);
                // The aggregates separate the two sources. With 48 ports (24 per side), 10 smart
                // PP and 4 contact PP, portsPPUsed gains 10 and portsPPNotUsed gains 24 - 14 = 10.
                // contactPortsPPUsed gains 4 and contactPortsPPNotUsed gains 24 - 4 = 20.
                portsPPUsed.PortCount += scanners[group.Key.EquipID].UsedFronPortCount - usedContactPortsCountPP;
                portsCCUsed.PortCount += scanners[group.Key.EquipID].UsedBackPortCount - usedContactPortsCountCC;
                portsPPNotUsed.PortCount += group.Count() / 2 - scanners[group.Key.EquipID].UsedFronPortCount;
                portsCCNotUsed.PortCount += group.Count() / 2 - scanners[group.Key.EquipID].UsedBackPortCount;
                contactPortsPPUsed.PortCount += usedContactPortsCountPP;
                contactPortsCCUsed.PortCount += usedContactPortsCountCC;
                contactPortsPPNotUsed.PortCount += group.Count() / 2 - usedContactPortsCountPP;
                contactPortsCCNotUsed.PortCount += group.Count() / 2 - usedContactPortsCountCC;
            }
            // Used plus free PP sums to each half minus its contact PP count, so the four PP
            // entries are added only when that sum is positive. The CC block below follows the
            // same rule.
            if (portsPPUsed.PortCount + portsPPNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsPPUsed);
                portUsageList.Add(portsPPNotUsed);
                portUsageList.Add(contactPortsPPUsed);
                portUsageList.Add(contactPortsPPNotUsed);
                equipTypes.Add((int)EquipmentType.Scanner);
            }
            if (portsCCUsed.PortCount + portsCCNotUsed.PortCount > 0)
            {
                portUsageList.Add(portsCCUsed);
                portUsageList.Add(portsCCNotUsed);
                portUsageList.Add(contactPortsCCUsed);
                portUsageList.Add(contactPortsCCNotUsed);
                if (!equipTypes.Contains((int) EquipmentType.Scanner))
                {
                    equipTypes.Add((int)EquipmentType.Scanner);
                }
            }
        }

        /// <summary>
        /// Generates port query for the sub report
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="entityKeys">entity data, that is included in the report</param>
        /// <param name="entityType">type of the entity</param>
        private static IEnumerable<IGrouping<EntityObject, EntityObject>> GeneratePortQuery(WebEntities context,
            Dictionary<int, RackEquipmentReportEntry> entityKeys, string entityType)
        {
            // Dispatches on the port type name each caller passes through typeof(...).Name. Each
            // case keeps ports whose owner's EquipID is among the dictionary keys, materializes
            // them with ToList, and groups them in memory by owner.
            switch (entityType)
            {
                case "ContactPanelPort":
                    return
                        context.Ports.OfType<ContactPanelPort>().Where(
                            WebEntities.BuildContainsExpression<ContactPanelPort, int>(eq => eq.RackEquipment.EquipID,
                                entityKeys.Keys)).ToList().GroupBy(x => x.RackEquipment);
                case "SmartPanelPort":
                    return
                        context.Ports.OfType<SmartPanelPort>().Where(
                            WebEntities.BuildContainsExpression<SmartPanelPort, int>(eq => eq.RackEquipment.EquipID,
                                entityKeys.Keys)).ToList().GroupBy(x => x.RackEquipment);
                case "PassivePort":
                    return
                        context.Ports.OfType<PassivePort>().Where(
                            WebEntities.BuildContainsExpression<PassivePort, int>(eq => eq.RackEquipment.EquipID,
                                entityKeys.Keys)).ToList().GroupBy(x => x.RackEquipment);
                // Switch ports, like server ports below, also eager-load RackEquipment before
                // filtering.
                case "SwitchPort":
                    return
                        context.Ports.OfType<SwitchPort>().Include("RackEquipment").Where(
                            WebEntities.BuildContainsExpression<SwitchPort, int>(eq => eq.RackEquipment.EquipID,
                                entityKeys.Keys)).ToList().GroupBy(x => x.RackEquipment);
                // Scanner ports come from the ScannerPorts set and eager-load Scanner and
                // BasePanel, which the scanner method reads in its used-port tests.
                case "ScannerPort":
                    return
                        context.ScannerPorts.Include("Scanner").Include("BasePanel").Where(
                            WebEntities.BuildContainsExpression<ScannerPort, int>(eq => eq.Scanner.EquipID,
                                entityKeys.Keys)).ToList().GroupBy(x => x.Scanner);
                case "ServerPort":
                    return
                        context.Ports.OfType<ServerPort>().Include("RackEquipment").Where(
                            WebEntities.BuildContainsExpression<ServerPort, int>(eq => eq.RackEquipment.EquipID,
                                entityKeys.Keys)).ToList().GroupBy(x => x.RackEquipment);
            }
            // Any other name returns null; the six callers pass only the names matched above.
            return null;
        }

        /// <summary>
        /// Checks if report filtering is valid
        /// </summary>
        private static bool IsValidRackEquipmentReportFiltering(Dictionary<string, string> filtering)
        {
            // Any key other than the two recognized filter names rejects the whole dictionary; the
            // key comparison is case-sensitive.
            foreach (string key in filtering.Keys.ToList())
            {
                if (!key.Equals("Ancestor") && !key.Equals("EquipType"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if report charts data is valid
        /// </summary>
        private static bool IsValidRackEquipmentReportCharts(Dictionary<string, string> charts)
        {
            // First rejects unknown keys, then rejects any value that starts with "["; an empty
            // dictionary passes both checks.
            foreach (string key in charts.Keys.ToList())
            {
                if (!key.Equals("ChartDescription") && !key.Equals("ChartType") && !key.Equals("ShowChart") &&
                    !key.Equals("ShowPortUsage"))
                {
                    return false;
                }
            }
            foreach (string value in charts.Values.ToList())
            {
                if (value.StartsWith("["))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows or hides the chart about the equipment
        /// </summary>
        private void ShowOrHideTypeRackCharts(Dictionary<string, string> charts, List<RackEquipmentReportEntry> equipList)
        {
            // All ten type charts start suppressed, so at most one is shown per call.
            _equipmentReportDocument.SectionEquipByTypesAndRacksRelative.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndRacksAbsolute.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndRoomsRelative.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndRoomsAbsolute.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndFloorsRelative.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndFloorsAbsolute.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndBuildingsRelative.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndBuildingsAbsolute.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndSitesRelative.SectionFormat.EnableSuppress = true;
            _equipmentReportDocument.SectionEquipByTypesAndSitesAbsolute.SectionFormat.EnableSuppress = true;
            // Without a ChartType, or with no rows at all, every type chart stays hidden and the
            // graph flag is left unchanged.
            if (!charts.ContainsKey("ChartType") || equipList.GroupBy(eq => eq.RackName).Count() < 1)
            {
                return;
            }
            // A null ancestor is treated as Company. The chart shown groups one level below the
            // ancestor: Company shows sites, Site shows buildings, Building shows floors, Floor
            // shows rooms, and any other type shows racks.
            var level = (LocationType) (_ancestor == null ? (int) LocationType.Company : _ancestor.Type);
            // ChartType is matched case-sensitively against "Relative" and "Absolute"; each value
            // picks one section from the matching set of five.
            switch (charts["ChartType"])
            {
                case "Relative":
                    switch (level)
                    {
                        case LocationType.Company:
                            _equipmentReportDocument.SectionEquipByTypesAndSitesRelative.SectionFormat.EnableSuppress =
                                false;
                            break;
                        case LocationType.Site:
                            _equipmentReportDocument.SectionEquipByTypesAndBuildingsRelative.SectionFormat.EnableSuppress
                                = false;
                            break;
                        case LocationType.Building:
                            _equipmentReportDocument.SectionEquipByTypesAndFloorsRelative.SectionFormat.EnableSuppress =
                                false;
                            break;
                        case LocationType.Floor:
                            _equipmentReportDocument.SectionEquipByTypesAndRoomsRelative.SectionFormat.EnableSuppress =
                                false;
                            break;
                        default:
                            _equipmentReportDocument.SectionEquipByTypesAndRacksRelative.SectionFormat.EnableSuppress =
                                false;
                            break;
                    }
                    break;
                case "Absolute":
                    switch (level)
                    {
                        case LocationType.Company:
                            _equipmentReportDocument.SectionEquipByTypesAndSitesAbsolute.SectionFormat.EnableSuppress =
                                false;
                            break;
                        case LocationType.Site:
                            _equipmentReportDocument.SectionEquipByTypesAndBuildingsAbsolute.SectionFormat.EnableSuppress
                                = false;
                            break;
                        case LocationType.Building:
                            _equipmentReportDocument.SectionEquipByTypesAndFloorsAbsolute.SectionFormat.EnableSuppress =
                                false;
                            break;
                        case LocationType.Floor:
                            _equipmentReportDocument.SectionEquipByTypesAndRoomsAbsolute.SectionFormat.EnableSuppress =
                                false;
                            break;
                        default:
                            _equipmentReportDocument.SectionEquipByTypesAndRacksAbsolute.SectionFormat.EnableSuppress =
                                false;
                            break;
                    }
                    break;
            }
            _areGraphsShown = true;
        }
        /// <summary>
        /// Shows or hides the chart and data about the port usage
        /// </summary>
        private void ShowOrHidePortUsageEquipReport(Dictionary<string, string> charts, List<int> equipTypes)
        {
            // Hidden by default, and shown only when ShowPortUsage parses to true and one of the
            // five listed types had port data. bool.Parse throws FormatException for any value
            // other than "true" or "false", ignoring case and surrounding whitespace.
            _equipmentReportDocument.SectionPortUsage.SectionFormat.EnableSuppress = true;
            if (charts.ContainsKey("ShowPortUsage") && bool.Parse(charts["ShowPortUsage"]) &&
                equipTypes != null &&
                (equipTypes.Contains((int)EquipmentType.Scanner) || 
                equipTypes.Contains((int)EquipmentType.ContactPanel) || 
                equipTypes.Contains((int)EquipmentType.PassivePanel) ||
                equipTypes.Contains((int)EquipmentType.SmartPanel) || 
                equipTypes.Contains((int)EquipmentType.Switch)))
            {
                _equipmentReportDocument.SectionPortUsage.SectionFormat.EnableSuppress = false;
                _areGraphsShown = true;
            }
        }

    }
}
