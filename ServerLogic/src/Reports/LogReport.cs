#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportSource;

#endregion

namespace ServerLogic.Reports
{
	#region Base class declaration

	/// <summary>
	/// Class that represents the LogReport Crystal Report.
	/// </summary>
	public class LogReport : ReportClass
	{
        #region Report fields/properties

        /// <summary>
        /// Property that returns/sets the report object's ResourceName.
        /// </summary>
        public override string ResourceName
		{
			get
			{
				// The name is fixed because the report is loaded from an embedded resource of this
				// name; the setter ignores any value.
				return "LogReport.rpt";
			}
			set
			{
				// Setting the ResourceName property is not supported in this report class.
			}
		}
		/// <summary>
		/// Returns or sets a flag indicating if the report object is a 
		/// new generator/factory of subreports.
		/// </summary>
        /// <remarks>
        /// A new generator is a 'factory' of subreports.
        /// A normal subreport is only created once at runtime.  Any other requests for the subreport get references 
        /// to the original subreport object.  If we had two database logons with data that belonged in the subreport, 
        /// data from both database logons would be in the single subreport object.  With new generator 
        /// subreports, each database logon would get its own copy of the subreport.
        /// </remarks>
        public override bool NewGenerator
		{
			get
			{
				// Always true, so each database logon gets its own subreport copy; the setter
				// ignores any value.
				return true;
			}
			set
			{
				// Setting the NewGenerator property is not supported in this report class.
			}
		}
		/// <summary>
		/// Returns or sets the fully qualified resource name of the report object.
		/// </summary>
        public override string FullResourceName
		{
			get
			{
				// This must match the namespace and file name of the embedded .rpt resource, or
				// loading the report fails.
				return "ServerLogic.Reports.LogReport.rpt";
			}
			set
			{
				// Setting the FullResourceName property is not supported in this report class.
			}
		}
		#endregion
        
        #region Report sections

        /// <summary>
        /// Returns the named section 'ZENMEZOHeader' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section ZENMEZOHeader
		{
			get
			{
				// Sections are found by position, not by name, so reordering sections in the .rpt
				// file shifts every accessor below.
				return this.ReportDefinition.Sections[0];
			}
		}
		/// <summary>
		/// Returns the named section 'PrirotecHeader' in the report.
		/// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section PrirotecHeader
		{
			get
			{
				return this.ReportDefinition.Sections[1];
			}
		}
		/// <summary>
		/// Returns the named section 'IXNOTIAHeader' in the report.
		/// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section IXNOTIAHeader
		{
			get
			{
				return this.ReportDefinition.Sections[2];
			}
		}
		/// <summary>
		/// Returns the named section 'Header' in the report.
		/// </summary>
		[Browsable(false)]
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public global::CrystalDecisions.CrystalReports.Engine.Section Header
		{
			get
			{
				// Index 3 must stay the Header section, because code that writes filter text
				// targets it through this property.
				return this.ReportDefinition.Sections[3];
			}
		}
        /// <summary>
        /// Returns the named section 'ReportHeaderStatisticsSection' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section ReportHeaderStatisticsSection
        {
            get
            {
                // Index 4 must stay the statistics header, which generators suppress when no chart
                // is shown.
                return this.ReportDefinition.Sections[4];
            }
        }
        /// <summary>
        /// Returns the named section 'SectionLogbyStartDate' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionLogbyStartDate
        {
            get
            {
                return this.ReportDefinition.Sections[5];
            }
        }
        /// <summary>
        /// Returns the named section 'SectionLogbyStartDateDays' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionLogbyStartDateDays
        {
            get
            {
                return this.ReportDefinition.Sections[6];
            }
        }
        /// <summary>
        /// Returns the named section 'SectionLogbyUserPie' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionLogbyUserPie
        {
            get
            {
                return this.ReportDefinition.Sections[7];
            }
        }
        /// <summary>
        /// Returns the named section 'SectionLogbyUserBar' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionLogbyUserBar
        {
            get
            {
                return this.ReportDefinition.Sections[8];
            }
        }
        /// <summary>
        /// Returns the named section 'SectionLogbyCategoryPie' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionLogbyCategoryPie
        {
            get
            {
                return this.ReportDefinition.Sections[9];
            }
        }
        /// <summary>
        /// Returns the named section 'SectionLogbyCategoryBar' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section SectionLogbyCategoryBar
        {
            get
            {
                return this.ReportDefinition.Sections[10];
            }
        }
        /// <summary>
        /// Returns the named section 'ReportHeaderEntriesSection' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section ReportHeaderEntriesSection
        {
            get
            {
                return this.ReportDefinition.Sections[11];
            }
        }
        /// <summary>
        /// Returns the named section 'Section2' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return this.ReportDefinition.Sections[12];
            }
        }
        /// <summary>
        /// Returns the named section 'Section3' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return this.ReportDefinition.Sections[13];
            }
        }
        /// <summary>
        /// Returns the named section 'Section4' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return this.ReportDefinition.Sections[14];
            }
        }
        /// <summary>
        /// Returns the named section 'Section5' in the report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return this.ReportDefinition.Sections[15];
            }
        }
        #endregion
	}
	#endregion

	#region Cached report class declaration

    /// <summary>
    /// Cacheable wrapper that creates LogReport instances.
    /// </summary>
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedLogReport : Component, ICachedReport
    {
        #region Constructor, Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedLogReport"/> class.
		/// </summary>
        public CachedLogReport()
		{
		}
		#endregion

        #region ICachedReport implementation

        #region Properties

        /// <summary>
        /// Indicates if this report is safe for use in the Report Page Cache
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable
        {
            // Always true, so the Report Page Cache may hold instances; the setter ignores any
            // value.
            get {return true;}
            set {}
        }

        /// <summary>
        /// Returns or sets the option to share the database logon tokens of the report object with subreports.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo
        {
            // Always false, so subreports do not share the main report's logon tokens; the setter
            // ignores any value.
            get {return false;}
            set {}
        }

        /// <summary>
        /// Returns or sets the timeout value, in minutes, for the cached report.
        /// </summary>
        [Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual TimeSpan CacheTimeOut
        {
            // The timeout is always the library default and cannot be changed through the setter.
            get {return CachedReportConstants.DEFAULT_TIMEOUT;}
            set {}
        }
        #endregion
        
        #region ICachedReport Methods

        /// <summary>
        /// Creates an instance of the report for use in the cache. 
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            // Each call creates a new LogReport, and the component's Site is copied so the report
            // runs in the same design or host container.
            LogReport rpt = new LogReport();
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// This should return a cache key that uniquely identifies the particular instance of the report created from the parameters
        /// in the RequestContext
        /// </summary>
        /// <param name="request"></param>
        public virtual string GetCustomizedCacheKey(RequestContext request)
        {
            // Returning null makes the ReportSource build its own cache key from the request
            // context, so reports that differ only by custom parameters could share one cache
            // entry.
            string key = null;

            // The ReportSource logic is quite happy to create its own keys based on a reasonable interpretation of the 
            // RequestContext. If you want to implement your own cache key algorithm you can do it here.
            return key;
        }
        
        #endregion

        #endregion
	}
	#endregion
}
