/*
 * Builds the device report by loading a Crystal Reports template and querying devices from the
 * entity context, filtered by an ancestor location and by device types. Each device becomes a
 * DeviceReportEntry holding its location path, outlet and connection status, and the list is bound
 * to the report. Generate drives the flow: ParseFilters stores the ancestor in _ancestor, and
 * CreateFilterText, SetDeviceLocationPath and the chart logic read it later, so parsing must run
 * first. Chart sections are switched on the one report document the generator keeps, so every run
 * sets their suppress flags again. Unknown filter or chart keys lead to a query matching only
 * LocationID -1, or to no charts, rather than to an exception.
 */
using CommonServersLib.Translations;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ServerLogic.Reports
{
    public class DeviceReportGenerator : ReportGenerator
    {
        /// <summary>
        /// Created and loaded once per generator and returned by every Generate call, so section
        /// suppress flags set in one run stay on the document until a later run changes them.
        /// </summary>
        DeviceReport _deviceReportDocument;
        /// <summary>
        /// Ancestor location chosen by the "Ancestor" filter, or null. It is written by
        /// ParseFilters and read afterwards to build the filter text, to decide how much of each
        /// location path to prefix and to pick the chart level.
        /// </summary>
        Location _ancestor;

        public DeviceReportGenerator()
        {
            _category = ReportTemplateCategory.DevicesReportTemplate;
            _deviceReportDocument = new DeviceReport();
            // The template path is resolved against the application base directory, not the
            // working directory.
            _deviceReportDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports\\DeviceReport.rpt"));
            // _brandHeaderName comes from the base class; un-suppressing that section shows the
            // brand header on this report.
            _deviceReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
        }

        public override CrystalDecisions.CrystalReports.Engine.ReportDocument ReportDocument
        {
            get { return _deviceReportDocument; }
        }

        /// <summary>
        /// Database work stays inside the using block: the query is deferred, so it must be
        /// enumerated by EvaluateQuery while the context is still open. Chart visibility is decided
        /// afterwards from the evaluated list.
        /// </summary>
        protected override CrystalDecisions.CrystalReports.Engine.ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
        {
            List<DeviceReportEntry> deviceList = null;
            using (var context = new WebEntityWrapper())
            {
                var entities = context.Context;
                // This one in-memory location list serves both ParseFilters, to resolve the
                // ancestor, and EvaluateQuery, to find each device's parent without another query
                // per device.
                List<Location> locations = LocationManager.Instance.GetLocations((int)LocationType.Company, (int)LocationType.Room, false);

                var deviceFiltes = ParseFilters(filters, locations);
                var query = CreateQuery(deviceFiltes, entities);
                deviceList = EvaluateQuery(query, locations);
                ShowFilterText(CreateFilterText(deviceFiltes), _deviceReportDocument.Header);
            }
            // Runs after evaluation because both chart methods skip their charts when deviceList
            // is empty.
            ShowHideCharts(charts, deviceList);
            _deviceReportDocument.SetDataSource(deviceList);
            LocalizeCaptions();
            return _deviceReportDocument;    
        }

        /// <summary>
        /// Returns null when any key other than "Ancestor" or "DeviceType" appears. In that case
        /// _ancestor is left unchanged and no DeviceFilters object is built.
        /// </summary>
        private DeviceFilters ParseFilters(Dictionary<string, string> filters, List<Location> locations)
        {
            if (!IsValidDeviceReportFiltering(filters))
                return null;

            var deviceFilter = new DeviceFilters();
            _ancestor = ParseLocation(filters, locations, "Ancestor");
            // The ancestor's descendant ids become the location restriction applied to device
            // LocationID in CreateQuery.
            deviceFilter.DescendantIds = GetDescendants(_ancestor);
            deviceFilter.DeviceTypeIds = ReportGenerator.ParseIntList(filters, "DeviceType");
            return deviceFilter;
        }

        private IQueryable<Device> CreateQuery(DeviceFilters deviceFiltes, WebEntities context)
        {
            IQueryable<Device> allDevices = context.Locations.OfType<Device>().Include("Ports");
            if (deviceFiltes == null)
            {
                // With no usable filters, the query matches only devices whose LocationID is -1
                // instead of returning every device.
                return allDevices.Where(d => d.LocationID == -1);
            }

            // Both restrictions are applied in turn through the base class QueryBy, on LocationID
            // and then on DeviceType.
            allDevices = QueryBy<Device>(allDevices, deviceFiltes.DescendantIds, d => d.LocationID);
            allDevices = QueryBy<Device>(allDevices, deviceFiltes.DeviceTypeIds, d => d.DeviceType);

            return allDevices;
        }
                
        private List<DeviceReportEntry> EvaluateQuery(IQueryable<Device> query, List<Location> locations)
        {
            List<DeviceReportEntry> result = new List<DeviceReportEntry>();

            // Enumerating the query here executes it against the database.
            foreach (var device in query)
            {
                DeviceReportEntry deviceEntry = new DeviceReportEntry();

                deviceEntry.Name = device.Name;
                deviceEntry.DeviceType = Helper.GetEnumValueName((DeviceType)device.DeviceType);
                deviceEntry.IP = device.Port.IP;
                deviceEntry.MAC = device.Port.MAC;               

                // The parent is looked up in the list loaded in Generate, which covers Company
                // through Room location types.
                Location deviceParent = locations.Find(l => l.LocationID == device.ParentID);
                SetDeviceLocationPath(deviceEntry, deviceParent);

                // A device counts as connected only when its port resolves to an outlet port; the
                // outlet's name is then shown, otherwise the translated "NA".
                OutletPort devicePort = device.Port.GetOutletPort();
                if (devicePort == null)
                {
                    deviceEntry.Outlet = TranslationManager.GetCaption("NA");
                    deviceEntry.Status = TranslationManager.GetCaption("NOTCONNECTED");
                }
                else
                {
                    deviceEntry.Outlet = devicePort.GetOutlet().Name;
                    deviceEntry.Status = TranslationManager.GetCaption("CONNECTED");
                }

                result.Add(deviceEntry);
            }

            // LINQ to Objects OrderBy is stable, so the second OrderBy sorts by RoomName and keeps
            // Name order within equal rooms. Example: (B, R1), (A, R2), (A, R1) becomes (A, R1),
            // (B, R1), (A, R2). RoomName may already hold the prefixed path at this point.
            result = result.OrderBy(d => d.Name).OrderBy(d => d.RoomName).ToList();

            return result;
        }

        private string CreateFilterText(DeviceFilters deviceFiltes)
        {
            StringBuilder filterText = new StringBuilder();

            // Invalid filters produce an empty filter text.
            if (deviceFiltes == null)
                return filterText.ToString();

            CreateFilterTextLocation(filterText, _ancestor);
            CreateFilterTextEnum(filterText, TranslationManager.GetCaption("DEVICETYPES"), deviceFiltes.DeviceTypeIds, typeof(DeviceType));
            
            return filterText.ToString();
        }

        private void ShowHideCharts(Dictionary<string, string> charts, List<DeviceReportEntry> deviceList)
        {
            // Invalid chart settings are replaced by an empty dictionary, so both chart methods
            // below suppress all their sections.
            if (!IsValidDeviceReportCharts(charts))
                charts = new Dictionary<string, string>();

            ShowOrHideDeviceTypeCharts(charts, deviceList);
            ShowOrHideConnectionStatusCharts(charts, deviceList);

            // The statistics header is shown only if _areGraphsShown, a base class field, has been
            // set to true; the two calls above are the only places in this class that set it.
            _deviceReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress = !_areGraphsShown;
        }
        
        private void SetDeviceLocationPath(DeviceReportEntry deviceEntry, Location deviceParent)
        {   
            // The last test alone admits every parent type other than DeviceGroup, so in effect
            // only a DeviceGroup parent takes the else branch. A room-like parent fills the room,
            // floor, building and site names from itself and its ancestors.
            if (deviceParent.Type == (byte)LocationType.Room || deviceParent.Type == (byte)LocationType.HotSpot || deviceParent.Type != (byte)LocationType.DeviceGroup)
            {
                deviceEntry.RoomName = deviceParent.Name;
                deviceEntry.FloorName = deviceParent.Parent.Name;
                deviceEntry.BuildingName = deviceParent.Parent.Parent.Name;
                deviceEntry.SiteName = deviceParent.Parent.Parent.Parent != null ? deviceParent.Parent.Parent.Parent.Name : "";
            }
            else
            {
                // A device group parent is placed one level higher: its own name fills the floor
                // column and the room name stays empty.
                deviceEntry.RoomName = "";
                deviceEntry.FloorName = deviceParent.Name;
                deviceEntry.BuildingName = deviceParent.Parent.Name;
                deviceEntry.SiteName = deviceParent.Parent.Parent != null ? deviceParent.Parent.Parent.Name : "";
            }
                                                
            // The three steps below each build on the previous one's result. With no ancestor and
            // names S, B, F, R: building "S / B", floor "S / B / F", room "S / B / F / R". When
            // the site name is empty, the building becomes " / B".
            if (_ancestor == null || _ancestor.Type <= (int)LocationType.Site)
            {
                deviceEntry.BuildingName = deviceEntry.SiteName + " / " + deviceEntry.BuildingName;
            }
            
            if (_ancestor == null || _ancestor.Type <= (int)LocationType.Building)
            {
                deviceEntry.FloorName = deviceEntry.BuildingName + " / " + deviceEntry.FloorName;                
            }

            if (_ancestor == null || _ancestor.Type <= (int)LocationType.Floor)
            {
                deviceEntry.RoomName = deviceEntry.FloorName + " / " + deviceEntry.RoomName;
            }
        }

        /// <summary>
        /// Key comparison is ordinal and case-sensitive. An empty dictionary passes.
        /// </summary>
        static private bool IsValidDeviceReportFiltering(Dictionary<string, string> filtering)
        {
            var keys = filtering.Keys.ToList();
            foreach (string key in keys)
            {
                if (!key.Equals("Ancestor") &&
                    !key.Equals("DeviceType")) 
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Fails on any key outside the six chart settings, or on any value beginning with "[".
        /// </summary>
        static private bool IsValidDeviceReportCharts(Dictionary<string, string> charts)
        {
            var keys = charts.Keys.ToList();
            foreach (string key in keys)
            {
                if (!key.Equals("DistributionByLocationsAndDeviceTypeChartDescription") &&
                    !key.Equals("DistributionByLocationsAndDeviceTypeChartType") &&
                    !key.Equals("DistributionByLocationsAndDeviceTypeShowChart") &&
                    !key.Equals("DistributionByLocationsAndConnectionStatusChartDescription") &&
                    !key.Equals("DistributionByLocationsAndConnectionStatusChartType") &&
                    !key.Equals("DistributionByLocationsAndConnectionStatusShowChart"))
                {
                    return false;
                }
            }

            var values = charts.Values.ToList();
            foreach (string value in values)
            {
                if (value.StartsWith("["))
                    return false;
            }

            return true;
        }

        private void ShowOrHideDeviceTypeCharts(Dictionary<string, string> charts, List<DeviceReportEntry> deviceList)
        {
            // All ten variants are suppressed first so that a chart shown by an earlier run on the
            // shared document does not stay visible.
            _deviceReportDocument.SectionDeviceByTypesAbsolute.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesRelative.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndRoomsAbsolute.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndRoomsRelative.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndFloorsAbsolute.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndFloorsRelative.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndBuildingsAbsolute.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndBuildingsRelative.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndSitesAbsolute.SectionFormat.EnableSuppress = true;
            _deviceReportDocument.SectionDeviceByTypesAndSitesRelative.SectionFormat.EnableSuppress = true;

            // GroupBy(...).Count() < 1 holds exactly when deviceList is empty.
            if (!charts.ContainsKey("DistributionByLocationsAndDeviceTypeChartType") || deviceList.GroupBy(d => d.DeviceType).Count() < 1)
                return;

            // With no ancestor, the Site case applies, so the buildings variant is chosen. Each
            // ancestor level shows the chart broken down by the next level below it, and any other
            // type uses the plain by-types section.
            LocationType currentLowerLocation = _ancestor == null ? LocationType.Site : (LocationType)_ancestor.Type;

            switch (charts["DistributionByLocationsAndDeviceTypeChartType"])
            {
                case "Relative":
                    switch (currentLowerLocation)
                    {
                        case LocationType.Company:
                            _deviceReportDocument.SectionDeviceByTypesAndSitesRelative.SectionFormat.EnableSuppress = false;
                            break;
                        case LocationType.Site:
                            _deviceReportDocument.SectionDeviceByTypesAndBuildingsRelative.SectionFormat.EnableSuppress = false;
                            break;
                        case LocationType.Building:
                            _deviceReportDocument.SectionDeviceByTypesAndFloorsRelative.SectionFormat.EnableSuppress = false;
                            break;
                        case LocationType.Floor:
                            _deviceReportDocument.SectionDeviceByTypesAndRoomsRelative.SectionFormat.EnableSuppress = false;
                            break;
                        default:
                            _deviceReportDocument.SectionDeviceByTypesRelative.SectionFormat.EnableSuppress = false;
                            break;
                    }
                    break;
                case "Absolute":
                    switch (currentLowerLocation)
                    {
                        case LocationType.Company:
                            _deviceReportDocument.SectionDeviceByTypesAndSitesAbsolute.SectionFormat.EnableSuppress = false;
                            break;
                        case LocationType.Site:
                            _deviceReportDocument.SectionDeviceByTypesAndBuildingsAbsolute.SectionFormat.EnableSuppress = false;
                            break;
                        case LocationType.Building:
                            _deviceReportDocument.SectionDeviceByTypesAndFloorsAbsolute.SectionFormat.EnableSuppress = false;
                            break;
                        case LocationType.Floor:
                            _deviceReportDocument.SectionDeviceByTypesAndRoomsAbsolute.SectionFormat.EnableSuppress = false;
                            break;
                        default:
                            _deviceReportDocument.SectionDeviceByTypesAbsolute.SectionFormat.EnableSuppress = false;
                            break;
                    }
                    break;
            }
            // This flag is set whenever the chart type key is present and devices exist, even for
            // a value other than "Relative" or "Absolute", which shows no section.
            _areGraphsShown = true;
        }

        private void ShowOrHideConnectionStatusCharts(Dictionary<string, string> charts, List<DeviceReportEntry> deviceList)
        {
            // The same emptiness test as for the device type charts; when it holds, both status
            // variants are suppressed.
            if (!charts.ContainsKey("DistributionByLocationsAndConnectionStatusChartType") || deviceList.GroupBy(d => d.DeviceType).Count() < 1)
            {
                _deviceReportDocument.SectionDeviceByTypesAndStatusesAbsolute.SectionFormat.EnableSuppress = true;
                _deviceReportDocument.SectionDeviceByTypesAndStatusesRelative.SectionFormat.EnableSuppress = true;
                return;
            }

            switch (charts["DistributionByLocationsAndConnectionStatusChartType"])
            {
                // The unused variant is suppressed and the chosen one is shown, so a section
                // suppressed by an earlier run becomes visible again.
                case "Relative":
                    _deviceReportDocument.SectionDeviceByTypesAndStatusesAbsolute.SectionFormat.EnableSuppress = true;
                    _deviceReportDocument.SectionDeviceByTypesAndStatusesRelative.SectionFormat.EnableSuppress = false;
                    break;
                case "Absolute":
                    _deviceReportDocument.SectionDeviceByTypesAndStatusesRelative.SectionFormat.EnableSuppress = true;
                    _deviceReportDocument.SectionDeviceByTypesAndStatusesAbsolute.SectionFormat.EnableSuppress = false;
                    break;
            }
            _areGraphsShown = true;
        }
    }

    /// <summary>
    /// Holds the parsed filter values passed from ParseFilters to CreateQuery; a null instance
    /// stands for invalid filter keys.
    /// </summary>
    public class DeviceFilters
    {
        /// <summary>
        /// Location ids under the chosen ancestor; matched against each device's LocationID.
        /// </summary>
        public List<int> DescendantIds;
        /// <summary>
        /// Parsed from the "DeviceType" filter and matched against each device's DeviceType; also
        /// listed in the filter text.
        /// </summary>
        public List<int> DeviceTypeIds;
    }
}
