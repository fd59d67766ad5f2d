/*
 * Maps the Device Crystal Reports template to a typed class whose properties return its sections
 * by fixed index in ReportDefinition.Sections. The names only hold while the .rpt keeps the same
 * section order. Sections 5 to 16 are six chart pairs, each with a Relative and an Absolute
 * variant, grouping devices by type alone or by type together with rooms, floors, buildings, sites
 * or statuses. CachedDeviceReport implements ICachedReport for the Crystal caching engine. It
 * creates a new DeviceReport on each request and returns fixed caching settings, and its setters
 * discard their value.
 */
using CrystalDecisions.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;


namespace ServerLogic.Reports
{
    /// <summary>
    /// The overridden properties have setters that store nothing, so the resource names and
    /// NewGenerator stay constant.
    /// </summary>
    public class DeviceReport : ReportClass
    {
        public DeviceReport ()
        {
        }

        /// <summary>
        /// The short embedded template name. FullResourceName adds the namespace prefix.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return "DeviceReport.rpt";
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Always true, and the setter is empty.
        /// </summary>
        public override bool NewGenerator
        {
            get
            {
                return true;
            }
             set 
            { 
            }
        }

        /// <summary>
        /// ResourceName prefixed with "ServerLogic.Reports.".
        /// </summary>
        public override string FullResourceName
        {
            get
            {
                return "ServerLogic.Reports.DeviceReport.rpt";
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Index 0. Like every getter below, it reads by position, so inserting or moving a section
        /// in the .rpt changes what each property returns.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section HCSHeader
        {
            get
            {
                return ReportDefinition.Sections[0];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section PrirotecHeader
        {
            get
            {
                return ReportDefinition.Sections[1];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ATTHeader
        {
            get
            {
                return ReportDefinition.Sections[2];
            }
        }
        /// <summary>
        /// Index 3, the same position as Header in ChannelsReport.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Header
        {
            get
            {
                return ReportDefinition.Sections[3];
            }
        }
        /// <summary>
        /// Index 4, the statistics block that sits above the chart pairs.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ReportHeaderStatisticsSection
        {
            get
            {
                return ReportDefinition.Sections[4];
            }
        }
        /// <summary>
        /// Indexes 5 and 6 are the by-type chart in its Relative and Absolute forms. The pairs that
        /// follow use the same layout, odd index Relative and even index Absolute.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesRelative
        {
            get
            {
                return ReportDefinition.Sections[5];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAbsolute
        {
            get
            {
                return ReportDefinition.Sections[6];
            }
        }
        /// <summary>
        /// Indexes 7 to 14 give the Relative and Absolute pairs for types with rooms, floors,
        /// buildings and sites, in that order.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndRoomsRelative
        {
            get
            {
                return ReportDefinition.Sections[7];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndRoomsAbsolute
        {
            get
            {
                return ReportDefinition.Sections[8];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndFloorsRelative
        {
            get
            {
                return ReportDefinition.Sections[9];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndFloorsAbsolute
        {
            get
            {
                return ReportDefinition.Sections[10];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndBuildingsRelative
        {
            get
            {
                return ReportDefinition.Sections[11];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndBuildingsAbsolute
        {
            get
            {
                return ReportDefinition.Sections[12];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndSitesRelative
        {
            get
            {
                return ReportDefinition.Sections[13];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndSitesAbsolute
        {
            get
            {
                return ReportDefinition.Sections[14];
            }
        }
        /// <summary>
        /// Indexes 15 and 16, the last chart pair, grouped by type and status.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndStatusesRelative
        {
            get
            {
                return ReportDefinition.Sections[15];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionDeviceByTypesAndStatusesAbsolute
        {
            get
            {
                return ReportDefinition.Sections[16];
            }
        }
        /// <summary>
        /// Index 17 comes straight after the chart pairs, so adding a pair moves this section and
        /// every later index.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ReportHeaderEntriesSection
        {
            get
            {
                return ReportDefinition.Sections[17];
            }
        }
        /// <summary>
        /// Indexes 18 to 21 map to Section2 through Section5 in order.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return ReportDefinition.Sections[18];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return ReportDefinition.Sections[19];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return ReportDefinition.Sections[20];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return ReportDefinition.Sections[21];
            }
        }

    }
    /// <summary>
    /// Acts as a factory for the caching engine, so each cached request gets its own DeviceReport
    /// instead of a shared one.
    /// </summary>
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedDeviceReport : Component, CrystalDecisions.ReportSource.ICachedReport
    {
        public CachedDeviceReport()
        {
        }

        /// <summary>
        /// Always true, so every report is offered for caching.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable
        {
            get
            {
                return true;
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo
        {
            get 
            {
                return false; 
            }
            set 
            { 
                // do nothing
            }
        }

        /// <summary>
        /// Returns the library's default cache timeout, whatever is assigned.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual TimeSpan CacheTimeOut
        {
            get 
            {
                return CrystalDecisions.ReportSource.CachedReportConstants.DEFAULT_TIMEOUT; 
            }
            set 
            { 
                // do nothing
            }
        }

        /// <summary>
        /// Creates a fresh DeviceReport each time and gives it this component's Site.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            DeviceReport report = new DeviceReport();
            report.Site = Site;
            return report;
        }
        
        /// <summary>
        /// Always null, because no part of the request is folded into a key.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request)
        {
            string key = null;

            return key;
        }
    }
}
