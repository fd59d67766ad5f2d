/*
 * Binds the Channels Crystal Reports template to a typed class and exposes each of its sections as
 * a property read by fixed position in ReportDefinition.Sections. ChannelsReportGenerator uses
 * these properties to suppress chart sections, write filter text into Header and break pages, so
 * each index must match the section order in ChannelsReport.rpt. CachedChannelsReport is a
 * component that implements ICachedReport. It hands the caching engine a fresh ChannelsReport
 * through CreateReport and fixed caching settings, and every setter here ignores its value.
 */
using CrystalDecisions.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;


namespace ServerLogic.Reports
{
    /// <summary>
    /// The setters of the overridden properties discard their input, so the resource names stay
    /// fixed.
    /// </summary>
    public class ChannelsReport : ReportClass
    {
        public ChannelsReport ()
        {
        }

        /// <summary>
        /// The short name of the embedded template, without the namespace prefix that
        /// FullResourceName adds.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return "ChannelsReport.rpt";
            }
            set
            {
                // do nothing
            }
        }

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
        /// The namespace-qualified name, "ServerLogic.Reports." plus ResourceName.
        /// </summary>
        public override string FullResourceName
        {
            get
            {
                return "ServerLogic.Reports.ChannelsReport.rpt";
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Index 0. Every section getter below reads its section by position, not by name, so
        /// reordering sections in the .rpt shifts what each property returns.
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
        /// Index 3. The generator writes the summary of active filters into this section.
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
        /// Index 4. The generator suppresses it when no chart section stays visible.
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
        /// Indexes 5 to 7 are the Pie, Bar and Both variants of the by-scanner chart. The generator
        /// suppresses all three, or all but the one requested.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionChannelByScannerPie
        {
            get
            {
                return ReportDefinition.Sections[5];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionChannelByScannerBar
        {
            get
            {
                return ReportDefinition.Sections[6];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionChannelByScannerBoth
        {
            get
            {
                return ReportDefinition.Sections[7];
            }
        }
        /// <summary>
        /// Indexes 8 to 10 are the same Pie, Bar and Both trio for the by-status chart.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionChannelByStatusPie
        {
            get
            {
                return ReportDefinition.Sections[8];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionChannelByStatusBar
        {
            get
            {
                return ReportDefinition.Sections[9];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section SectionChannelByStatusBoth
        {
            get
            {
                return ReportDefinition.Sections[10];
            }
        }
        /// <summary>
        /// Index 11. When charts are shown, the generator sets a page break before this section so
        /// the entries start on a new page.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section ReportHeaderEntriesSection
        {
            get
            {
                return ReportDefinition.Sections[11];
            }
        }
        /// <summary>
        /// Indexes 12 to 15 map to Section2 through Section5 in order.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return ReportDefinition.Sections[12];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return ReportDefinition.Sections[13];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return ReportDefinition.Sections[14];
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return ReportDefinition.Sections[15];
            }
        }

    }
    /// <summary>
    /// Lets the Crystal caching engine build ChannelsReport instances on demand rather than holding
    /// a single document.
    /// </summary>
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedChannelsReport : Component, CrystalDecisions.ReportSource.ICachedReport
    {
        public CachedChannelsReport()
        {
        }

        /// <summary>
        /// Always reports the report as cacheable.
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
        /// Always false, so cached copies are not flagged to share database logon info.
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
        /// Always the library's default cache timeout.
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
        /// Builds a new ChannelsReport on each call and copies this component's Site onto it.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            ChannelsReport report = new ChannelsReport();
            report.Site = Site;
            return report;
        }
        
        /// <summary>
        /// Always returns null; it builds no key from the request.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request)
        {
            string key = null;

            return key;
        }
    }
}
