/*
 * Wraps WorkOrderReport as a cached-report component: callers read its fixed cache settings, call
 * CreateReport for a new report document each time, and ask GetCustomizedCacheKey for a custom
 * key, which is always null here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportSource;
using CrystalDecisions.CrystalReports.Engine;

namespace ServerLogic.Reports {
	[ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
	public class CachedWorkOrderReport : Component, ICachedReport
	{
		public CachedWorkOrderReport()
		{
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool IsCacheable
		{
			get { return true; }
			// The setters discard the value, so these properties stay fixed unless a subclass
			// overrides them.
			set { return; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool ShareDBLogonInfo
		{
			get { return false;}
			set { return; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual System.TimeSpan CacheTimeOut
		{
			get { return CachedReportConstants.DEFAULT_TIMEOUT;}
			set { return; }
		}

		public virtual ReportDocument CreateReport()
		{
			WorkOrderReport rpt;
			rpt = new WorkOrderReport();
				
			// Gives the new report this component's designer site, so both are sited in the same
			// container.
			rpt.Site = this.Site;
			return rpt;
		}

		public virtual string GetCustomizedCacheKey(RequestContext request)
		{
			return null;      
		}
	}
}
