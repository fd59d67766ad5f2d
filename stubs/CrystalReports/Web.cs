// Stand-in for the report engine's CrystalDecisions.Web namespace: the viewer control (which
// shows the report as an HTML page part) and the report source control of a page.
using System.Web.UI;
using System.Web.UI.WebControls;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Web
{
    /// <summary>
    /// Shows a report in a page.
    /// </summary>
    public class CrystalReportViewer : WebControl
    {
        /// <summary>
        /// The report shown: a ReportDocument, or a control whose ReportDocument is shown.
        /// </summary>
        public object ReportSource { get; set; }

        /// <summary>
        /// The ID of the page's report source control, when the markup names it.
        /// </summary>
        public string ReportSourceID { get; set; }

        /// <summary>
        /// Writes the report as HTML.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            ReportDocument report = ReportSource as ReportDocument;
            CrystalReportSource source = (ReportSource ?? (ReportSourceID == null ? null : NamingContainer.FindControl(ReportSourceID))) as CrystalReportSource;
            if (report == null && source != null)
                report = source.ReportDocument;
            if (report != null)
                writer.Write(ReportWriter.ToHtml(report));
        }
    }

    /// <summary>
    /// Holds the report of a page.
    /// </summary>
    public class CrystalReportSource : Control
    {
        private ReportDocument _reportDocument;

        /// <summary>
        /// The report; created empty on first use.
        /// </summary>
        public ReportDocument ReportDocument
        {
            get { return _reportDocument ?? (_reportDocument = new ReportDocument()); }
        }
    }
}
