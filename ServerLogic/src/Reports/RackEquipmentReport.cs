/*
 * Gives typed access to the embedded RackEquipmentReport.rpt and a cacheable factory for it.
 * RackEquipmentReport maps twenty-one report sections, indexes 0 to 20, to named properties: three
 * leading headers, a header, a statistics header, five Relative/Absolute chart pairs, a port usage
 * section, an entries header and four trailing sections. CachedRackEquipmentReport creates a new
 * RackEquipmentReport for the report cache. Every property reads Sections by position, so
 * reordering the sections in the .rpt changes what each property returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.ReportSource;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace ServerLogic.Reports
{
    /// <summary>
    /// The resource properties have empty setters, so assigned values are ignored.
    /// </summary>
    public class RackEquipmentReport : CrystalDecisions.CrystalReports.Engine.ReportClass
    {
        public RackEquipmentReport() : base()
        {}


        public override string ResourceName
        {
            get { return "RackEquipmentReport.rpt"; }
            set {}
        }

        public override bool NewGenerator
        {
            get { return true; }
            set {}
        }

        /// <summary>
        /// Namespace-qualified name that locates the embedded .rpt in the assembly.
        /// </summary>
        public override string FullResourceName
        {
            get { return "ServerLogic.Reports.RackEquipmentReport.rpt"; }
            set {}
        }

        /// <summary>
        /// Indexes 0 to 2 are three separate header sections; like every section property here,
        /// they are hidden from the property grid and from designer serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ZENMEZOHeader
        {
            get
            {
                return this.ReportDefinition.Sections[0];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section PrirotecHeader
        {
            get
            {
                return this.ReportDefinition.Sections[1];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ATTHeader
        {
            get
            {
                return this.ReportDefinition.Sections[2];
            }
        }
        
        /// <summary>
        /// The header at index 3 comes before the statistics header at index 4, and the chart
        /// sections follow after that.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Header
        {
            get
            {
                return this.ReportDefinition.Sections[3];
            }
        }
        
        /// <summary>
        /// Suppressing this section hides the heading over all chart sections;
        /// OutletReportGenerator does the same with the section of this name in its own document.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ReportHeaderStatisticsSection
        {
            get
            {
                return this.ReportDefinition.Sections[4];
            }
        }
        
        /// <summary>
        /// Indexes 5 to 14 hold five Relative/Absolute pairs, with Relative at the odd index and
        /// Absolute at the even index after it. They break equipment types down by racks, rooms,
        /// floors, buildings and sites.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndRacksRelative
        {
            get
            {
                return this.ReportDefinition.Sections[5];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndRacksAbsolute
        {
            get
            {
                return this.ReportDefinition.Sections[6];
            }
        }
        
        /// <summary>
        /// Rooms pair: Relative at index 7, Absolute at index 8.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndRoomsRelative
        {
            get
            {
                return this.ReportDefinition.Sections[7];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndRoomsAbsolute
        {
            get
            {
                return this.ReportDefinition.Sections[8];
            }
        }
        
        /// <summary>
        /// Floors pair at indexes 9 and 10.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndFloorsRelative
        {
            get
            {
                return this.ReportDefinition.Sections[9];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndFloorsAbsolute
        {
            get
            {
                return this.ReportDefinition.Sections[10];
            }
        }
        
        /// <summary>
        /// Buildings pair at indexes 11 and 12.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndBuildingsRelative
        {
            get
            {
                return this.ReportDefinition.Sections[11];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndBuildingsAbsolute
        {
            get
            {
                return this.ReportDefinition.Sections[12];
            }
        }
        
        /// <summary>
        /// Sites pair at indexes 13 and 14, the widest breakdown.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndSitesRelative
        {
            get
            {
                return this.ReportDefinition.Sections[13];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionEquipByTypesAndSitesAbsolute
        {
            get
            {
                return this.ReportDefinition.Sections[14];
            }
        }
        
        /// <summary>
        /// Index 15 holds port usage and comes after all the chart pairs.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionPortUsage
        {
            get
            {
                return this.ReportDefinition.Sections[15];
            }
        }
        
        /// <summary>
        /// Index 16 heads the entry rows.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ReportHeaderEntriesSection
        {
            get
            {
                return this.ReportDefinition.Sections[16];
            }
        }
        
        /// <summary>
        /// Section2 to Section5 map to indexes 17 to 20, so each name's number is 15 less than its
        /// index.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return this.ReportDefinition.Sections[17];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return this.ReportDefinition.Sections[18];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return this.ReportDefinition.Sections[19];
            }
        }
        
        /// <summary>
        /// Index 20 is the last section mapped.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return this.ReportDefinition.Sections[20];
            }
        }
    }

    // This is a class that is declared for optimizing the
    // report. Using this technique to pre-generate the
    // report will help in speeding up the time it takes to
    // open the report.
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedRackEquipmentReport : Component, CrystalDecisions.ReportSource.ICachedReport
    {
        public CachedRackEquipmentReport()
        {
        }

        /// <summary>
        /// Always reports true, so the cache may keep instances; setting the property has no
        /// effect.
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
            {}
        }

        /// <summary>
        /// Reports false, so cached copies do not share database logon information.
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
            {}
        }

        /// <summary>
        /// Cache lifetime is CachedReportConstants.DEFAULT_TIMEOUT, whatever value is assigned.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual System.TimeSpan CacheTimeOut
        {
            get
            {
                return CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set
            {}
        }

        /// <summary>
        /// Each call creates a new RackEquipmentReport and copies this component's Site onto it, so
        /// the report shares this component's container, if it has one.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            RackEquipmentReport rpt = new RackEquipmentReport();
            rpt.Site = this.Site;
            return rpt;
        }

        public virtual string GetCustomizedCacheKey(RequestContext request)
        {
            // The default cache key is created by the Cache Manager
            return null;
        }
    }
}
