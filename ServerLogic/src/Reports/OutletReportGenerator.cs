/*
 * Builds the outlet report: Generate fetches locations, turns the request's filter dictionary into
 * an OutletFilters, and queries outlets together with their ports. Each outlet becomes an
 * OutletReportEntry holding its name, status, location path, patch panel and device. One
 * OutletReport document is loaded in the constructor and reused, so every Generate call suppresses
 * all status chart sections again before it reveals one. _ancestor is set while parsing filters
 * and is shared state: it drives the filter text, how much of the location path is prefixed into
 * each column, and which chart breakdown is shown. Captions are localized only after the data
 * source is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ServerLogic.Models;
using CommonServersLib.Translations;

namespace ServerLogic.Reports
{
	public class OutletReportGenerator : ReportGenerator
	{
		/// <summary>
		/// Created and loaded once per generator; Generate fills and returns this same instance on
		/// every call.
		/// </summary>
		private OutletReport _outletReportDocument;
		/// <summary>
		/// Location chosen by the Ancestor filter. It is assigned only in ParseFilters when the
		/// filter keys pass validation, and it is read by CreateFilterText, SetOutletLocationPath
		/// and ShowOrHideStatusCharts, each of which treats null as the top of the tree.
		/// </summary>
		private Location _ancestor;

		public OutletReportGenerator()
		{
			_category = ReportTemplateCategory.OutletsReportTemplate;

			_outletReportDocument = new OutletReport();
			// The .rpt file is read from a Reports folder under the application's base directory.
			_outletReportDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports\\OutletReport.rpt"));
			// Makes the base class's brand header section visible in this report.
			_outletReportDocument.ReportDefinition.Sections[_brandHeaderName].SectionFormat.EnableSuppress = false;
		}

		public override global::CrystalDecisions.CrystalReports.Engine.ReportDocument ReportDocument
		{
			get { return _outletReportDocument; }
		}

		protected override global::CrystalDecisions.CrystalReports.Engine.ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts)
		{
			List<OutletReportEntry> outletList = null;
			using (WebEntityWrapper context = new WebEntityWrapper())
			{
				// This one list serves both filter parsing and the parent lookups in
				// EvaluateQuery, so an outlet's parent has to be in it.
				List<Location> locations = LocationManager.Instance.GetLocations(0, 5, false);
				OutletFilters outletFilters = ParseFilters(filters, locations);
				IQueryable<Outlet> query = CreateQuery(outletFilters, context.Context);
				// The query is enumerated here, inside the using block, because EvaluateQuery
				// loads related entities while the context is still open.
				outletList = EvaluateQuery(query, locations);

				ShowFilterText(CreateFilterText(outletFilters), _outletReportDocument.Header);
				ShowHideCharts(charts, outletList);
			}

			// outletList is already a materialized list, so it stays usable after the context has
			// been disposed.
			_outletReportDocument.SetDataSource(outletList);
			LocalizeCaptions();
			return _outletReportDocument;
		}

		private OutletFilters ParseFilters(Dictionary<string, string> filters, List<Location> locations)
		{
			// Any key other than Ancestor or Status makes the whole filter set invalid; an empty
			// dictionary is valid.
			if (!IsValidOutletReportFiltering(filters))
			{
				return null;
			}

			OutletFilters report = new OutletFilters();

			_ancestor = ParseLocation(filters, locations, "Ancestor");
			report.DescendantIds = GetDescendants(_ancestor);

			report.StatusIds = ParseIntList(filters, "Status");
			return report;
		}

		private IQueryable<Outlet> CreateQuery(OutletFilters outletFilters, WebEntities context)
		{
			IQueryable<Outlet> query = context.Locations.OfType<ServerLogic.Models.Outlet>().Include("Ports");
			// A null OutletFilters, which comes from invalid keys, is turned into a single
			// condition of LocationID equal to -1 instead of being left unfiltered.
			if (outletFilters == null)
			{
				return query.Where(o => o.LocationID == -1);
			}

			query = QueryBy(query, outletFilters.DescendantIds, ot => ot.LocationID, false);
			// Status filtering compares the ChannelState of the smart port attached to each
			// outlet's port against the parsed Status ids.
			query = QueryBy(query, outletFilters.StatusIds, ot => ot.Port.GetAttachedSmartPort().ChannelState, true);

			return query;
		}

		private List<OutletReportEntry> EvaluateQuery(IQueryable<Outlet> query, List<Location> locations)
		{
			List<OutletReportEntry> outletReportEntries = new List<OutletReportEntry>();

			foreach (var outlet in query)
			{
				OutletReportEntry outletReportEntry = new OutletReportEntry();
				outletReportEntry.Name = outlet.Name;

				SmartPanelPort outletAttachedPort = outlet.Port.GetAttachedSmartPort();
				if (outletAttachedPort != null)
				{
					// The numeric channel state is shown by its OutletServerStatus enum name; when
					// there is no attached smart port, Status stays unset.
					outletReportEntry.Status = ((OutletServerStatus)outletAttachedPort.ChannelState).ToString();
				}

				// Find returns null when the parent is not in the fetched list, and
				// SetOutletLocationPath reads the parent's fields directly.
				Location outletParent = locations.Find(l => l.LocationID == outlet.ParentID);
				SetOutletLocationPath(outletReportEntry, outletParent);

				SetOutletPanel(outlet, outletReportEntry);
				SetOutletDevice(outlet, outletReportEntry);

				outletReportEntries.Add(outletReportEntry);
			}

			// The second OrderBy becomes the primary key, and because LINQ ordering is stable,
			// entries in the same room keep their name order. For example, rooms B and A holding
			// outlets 2 and 1 each come out as A/1, A/2, B/1, B/2.
			outletReportEntries = outletReportEntries.OrderBy(ot => ot.Name).OrderBy(ot => ot.RoomName).ToList();

			return outletReportEntries;
		}

		private string CreateFilterText(OutletFilters outletFilters)
		{
			StringBuilder filterText = new StringBuilder();

			// Location text comes from _ancestor even when outletFilters is null; status text is
			// added only for a parsed filter set.
			CreateFilterTextLocation(filterText, _ancestor);
			if (outletFilters != null)
			{
				CreateFilterTextEnum(filterText, TranslationManager.GetCaption("STATUSES"), outletFilters.StatusIds, typeof(OutletServerStatus));
			}

			return filterText.ToString();
		}

		private void SetOutletLocationPath(OutletReportEntry outletEntry, Location outletParent)
		{
			// Taken together, the three tests choose this branch for every parent type except
			// DataCenterRoom. In that case there is no room level, so the parent fills FloorName
			// and each name moves up one level.
			if ((outletParent.Type == (int)LocationType.Room) || (outletParent.Type == (int)LocationType.NetworkRoom) || (outletParent.Type != (int)LocationType.DataCenterRoom))
			{
				outletEntry.RoomName = outletParent.Name;
				outletEntry.FloorName = outletParent.Parent.Name;
				outletEntry.BuildingName = outletParent.Parent.Parent.Name;
				// SiteName is empty when the parent chain ends one level early.
				outletEntry.SiteName = (outletParent.Parent.Parent.Parent != null) ? outletParent.Parent.Parent.Parent.Name : "";
			}
			else
			{
				outletEntry.RoomName = "";
				outletEntry.FloorName = outletParent.Name;
				outletEntry.BuildingName = outletParent.Parent.Name;
				outletEntry.SiteName = (outletParent.Parent.Parent != null) ? outletParent.Parent.Parent.Name : "";
			}

			// Each prefix step uses the field already extended by the step before, so the order of
			// the three steps matters. With no ancestor, site S, building B, floor F and room R
			// give BuildingName "S / B", FloorName "S / B / F" and RoomName "S / B / F / R"; a
			// higher ancestor type value adds fewer prefixes.
			if ((_ancestor == null) || (_ancestor.Type <= (int)LocationType.Company))
			{
				outletEntry.BuildingName = outletEntry.SiteName + " / " + outletEntry.BuildingName;
			}

			if ((_ancestor == null) || (_ancestor.Type <= 2))
			{
				outletEntry.FloorName = outletEntry.BuildingName + " / " + outletEntry.FloorName;
			}

			if ((_ancestor == null) || (_ancestor.Type <= 3))
			{
				outletEntry.RoomName = outletEntry.FloorName + " / " + outletEntry.RoomName;
			}
		}

		private static void SetOutletPanel(Outlet outlet, OutletReportEntry outletEntry)
		{
			// The outlet's back-side attached port is treated as the patch panel port; a non-null
			// EntityKey means it is linked to rack equipment.
			Port patchPort = outlet.Port.GetAttachedPort(Port.Side.Back, false);
			if ((patchPort != null) && (patchPort.RackEquipmentReference.EntityKey != null))
			{
				// The equipment and its rack are loaded explicitly before Rack.Name and EquipName
				// are read, since the query includes only Ports.
				WebEntities.LoadReference(patchPort.RackEquipmentReference);
				WebEntities.LoadReference(patchPort.RackEquipment.RackReference);

				// Produces text such as "Rack1 / PanelA / 12"; without a linked panel port the
				// localized NA caption is used.
				outletEntry.PanelLocation = patchPort.RackEquipment.Rack.Name + " / " + 
											patchPort.RackEquipment.EquipName + " / " +
											patchPort.PortNum;
			}
			else
			{
				outletEntry.PanelLocation = TranslationManager.GetCaption("NA");
			}
		}

		private static void SetOutletDevice(Outlet outlet, OutletReportEntry outletEntry)
		{
			// With no device port, Device shows the localized NA caption instead of a device name.
			if (outlet.Port.GetDevicePort() == null)
			{
				outletEntry.Device = TranslationManager.GetCaption("NA");
				return;
			}

			outletEntry.Device = outlet.Port.GetDevicePort().GetDevice().Name;
		}

		private static bool IsValidOutletReportFiltering(Dictionary<string, string> filtering)
		{
			// Keys are copied to a list before the loop; any key outside Ancestor and Status fails
			// the check.
			foreach (string key in filtering.Keys.ToList())
			{
				if (!(key.Equals("Ancestor") || key.Equals("Status")))
				{
					return false;
				}
			}

			return true;
		}

		private Dictionary<string, string> ShowHideCharts(Dictionary<string, string> charts, List<OutletReportEntry> outletList)
		{
			if (!IsValidOutletReportCharts(charts))
			{
				// Invalid chart settings are replaced by an empty dictionary, which has no
				// ChartType, so every status chart stays hidden.
				charts = new Dictionary<string, string>();
			}

			ShowOrHideStatusCharts(charts, outletList);

			// hide Charts header if no graphs are shown
			if (!_areGraphsShown)
			{
				_outletReportDocument.ReportHeaderStatisticsSection.SectionFormat.EnableSuppress = true;
			}

			return charts;
		}

		private static bool IsValidOutletReportCharts(Dictionary<string, string> charts)
		{
			// Only the ChartDescription, ChartType and ShowChart keys are accepted.
			foreach (string key in charts.Keys.ToList())
			{
				if (!(key.Equals("ChartDescription") || key.Equals("ChartType") || key.Equals("ShowChart")))
				{
					return false;
				}
			}

			foreach (string value in charts.Values.ToList())
			{
				// Any value that starts with "[" also fails validation.
				if (value.StartsWith("["))
				{
					return false;
				}
			}

			return true;
		}

		private void ShowOrHideStatusCharts(Dictionary<string, string> charts, List<OutletReportEntry> outletList)
		{
			// All ten status chart sections are suppressed first, so that on the reused document
			// only the one chosen below can be visible, whatever an earlier call showed.
			_outletReportDocument.SectionOutletByStatusesAbsolute.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesRelative.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndRoomsRelative.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndRoomsAbsolute.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndFloorsRelative.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndFloorsAbsolute.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndBuildingsRelative.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndBuildingsAbsolute.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndSitesRelative.SectionFormat.EnableSuppress = true;
			_outletReportDocument.SectionOutletByStatusesAndSitesAbsolute.SectionFormat.EnableSuppress = true;

			// Grouping by Status yields fewer than one group only for an empty list; with no
			// ChartType or no rows, the method returns before _areGraphsShown is set.
			if (!charts.ContainsKey("ChartType") ||
				(outletList.GroupBy(r => r.Status).Count() < 1))
			{
				return;
			}

			// A null ancestor is handled as Company. The chart breaks status down one level below
			// the ancestor: Company by sites, Site by buildings, Building by floors, Floor by
			// rooms, and any other type gets the plain status chart.
			LocationType ancestorLocationType = (_ancestor != null) ? (LocationType)_ancestor.Type : LocationType.Company;
			switch (charts["ChartType"])
			{
				// Relative and Absolute pick the same breakdown from their own section of each
				// pair; any other ChartType reveals no section.
				case "Relative":
					switch (ancestorLocationType)
					{
						case LocationType.Company:
							_outletReportDocument.SectionOutletByStatusesAndSitesRelative.SectionFormat.EnableSuppress = false;
							break;
						case LocationType.Site:
							_outletReportDocument.SectionOutletByStatusesAndBuildingsRelative.SectionFormat.EnableSuppress = false;
							break;
						case LocationType.Building:
							_outletReportDocument.SectionOutletByStatusesAndFloorsRelative.SectionFormat.EnableSuppress = false;
							break;
						case LocationType.Floor:
							_outletReportDocument.SectionOutletByStatusesAndRoomsRelative.SectionFormat.EnableSuppress = false;
							break;
						default:
							_outletReportDocument.SectionOutletByStatusesRelative.SectionFormat.EnableSuppress = false;
							break;
					}

					break;

				case "Absolute":
					switch (ancestorLocationType)
					{
						case LocationType.Company:
							_outletReportDocument.SectionOutletByStatusesAndSitesAbsolute.SectionFormat.EnableSuppress = false;
							break;
						case LocationType.Site:
							_outletReportDocument.SectionOutletByStatusesAndBuildingsAbsolute.SectionFormat.EnableSuppress = false;
							break;
						case LocationType.Building:
							_outletReportDocument.SectionOutletByStatusesAndFloorsAbsolute.SectionFormat.EnableSuppress = false;
							break;
						case LocationType.Floor:
							_outletReportDocument.SectionOutletByStatusesAndRoomsAbsolute.SectionFormat.EnableSuppress = false;
							break;
						default:
							_outletReportDocument.SectionOutletByStatusesAbsolute.SectionFormat.EnableSuppress = false;
							break;
					}

					break;
			}

			_areGraphsShown = true;
		}
	}

	#region Outlets

	/// <summary>
	/// Carries parsed filter values from ParseFilters to CreateQuery. DescendantIds comes from the
	/// ancestor's descendants and StatusIds from the Status filter.
	/// </summary>
	public class OutletFilters
	{
		public List<int> DescendantIds;
		public List<int> StatusIds;
	}

	#endregion
}
