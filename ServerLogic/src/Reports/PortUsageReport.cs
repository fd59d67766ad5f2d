/*
 * Gives typed access to the embedded PortUsageReport.rpt document and supplies a cacheable factory
 * for it. PortUsageReport fixes its resource names and exposes the first five report sections by
 * position. CachedPortUsageReport builds a fresh PortUsageReport on each request and tells the
 * report cache how to hold it.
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
    /// The resource properties have empty setters, so assigned values are ignored and the names
    /// given here always apply.
    /// </summary>
    public class PortUsageReport : CrystalDecisions.CrystalReports.Engine.ReportClass
    {
        public PortUsageReport() : base()
        {}


        public override string ResourceName
        {
            get { return "PortUsageReport.rpt"; }
            set {}
        }

        public override bool NewGenerator
        {
            get { return true; }
            set {}
        }

        /// <summary>
        /// Namespace-qualified name used to find the .rpt embedded in the assembly.
        /// </summary>
        public override string FullResourceName
        {
            get { return "ServerLogic.Reports.PortUsageReport.rpt"; }
            set {}
        }

        /// <summary>
        /// Section1 to Section5 return sections at indexes 0 to 4 of the loaded definition. The
        /// attributes hide them from the designer property grid and from designer serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section1
        {
            get
            {
                return this.ReportDefinition.Sections[0];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return this.ReportDefinition.Sections[1];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return this.ReportDefinition.Sections[2];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return this.ReportDefinition.Sections[3];
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return this.ReportDefinition.Sections[4];
            }
        }
    }

    // This is a class that is declared for optimizing the
    // report. Using this technique to pre-generate the
    // report will help in speeding up the time it takes to
    // open the report.
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedPortUsageReport : Component, CrystalDecisions.ReportSource.ICachedReport
    {
        public CachedPortUsageReport()
        {
        }

        /// <summary>
        /// Always reports true and ignores assignment, so the cache may keep instances of this
        /// report.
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

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual System.TimeSpan CacheTimeOut
        {
            // Cache lifetime comes from CachedReportConstants.DEFAULT_TIMEOUT; assignments are
            // ignored.
            get
            {
                return CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set
            {}
        }

        /// <summary>
        /// Each call creates a new report and copies this component's Site onto it.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            PortUsageReport rpt = new PortUsageReport();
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
