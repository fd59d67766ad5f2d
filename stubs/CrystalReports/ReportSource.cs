// Stand-in for the report engine's CrystalDecisions.ReportSource namespace: the members the
// project calls.
using System;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CrystalDecisions.ReportSource
{
    /// <summary>
    /// A report a report page cache can create and hold.
    /// </summary>
    public interface ICachedReport
    {
        /// <summary>Whether the report may be cached.</summary>
        bool IsCacheable { get; set; }

        /// <summary>Whether subreports share the report's database logon.</summary>
        bool ShareDBLogonInfo { get; set; }

        /// <summary>How long a cached report is kept.</summary>
        TimeSpan CacheTimeOut { get; set; }

        /// <summary>Creates a new instance of the report.</summary>
        ReportDocument CreateReport();

        /// <summary>The cache key for the request, or null for the default key.</summary>
        string GetCustomizedCacheKey(RequestContext request);
    }

    /// <summary>
    /// Constants of the report cache.
    /// </summary>
    public static class CachedReportConstants
    {
        /// <summary>
        /// Time a cached report is kept unless the report says otherwise.
        /// </summary>
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromMinutes(20);
    }
}
