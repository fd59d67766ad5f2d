// Stand-in for the report engine's CrystalDecisions.Shared namespace: the members the project calls.
namespace CrystalDecisions.Shared
{
    /// <summary>
    /// Formats a report can be exported in.
    /// </summary>
    public enum ExportFormatType
    {
        /// <summary>Plain text.</summary>
        NoFormat = 0,
        /// <summary>The engine's own report file, which ReportDocument.Load reads back.</summary>
        CrystalReport = 1,
        /// <summary>Rich Text Format.</summary>
        RichText = 2,
        /// <summary>A document for a word processor (written as Rich Text).</summary>
        WordForWindows = 3,
        /// <summary>A sheet for a spreadsheet program (written as comma-separated values).</summary>
        Excel = 4,
        /// <summary>PDF.</summary>
        PortableDocFormat = 5,
    }

    /// <summary>
    /// Export settings; the project names it only for its toolbox bitmap.
    /// </summary>
    public class ExportOptions
    {
    }

    /// <summary>
    /// The request a cached report is made for.
    /// </summary>
    public class RequestContext
    {
    }

    /// <summary>
    /// Kinds of report objects.
    /// </summary>
    public enum ReportObjectKind
    {
        /// <summary>A text.</summary>
        TextObject,
        /// <summary>The heading of a field column.</summary>
        FieldHeadingObject,
    }
}
