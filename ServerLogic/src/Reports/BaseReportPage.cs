/*
 * Serves Crystal Reports pages and builds report documents from filter strings. ReportPage checks
 * that the user is logged in and picks one of two paths from the exact set of query-string keys.
 * The template path shows the report in a viewer or streams it as Word, Excel or PDF. The
 * immediate path builds a report on the first request and rebuilds it from its GUID on postbacks.
 * ReportGenerator subclasses turn a "key=value;..." filter string into a dictionary, parse it with
 * the Parse* helpers, narrow queries with QueryBy, and write the filter summary and localized
 * captions into the report header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security;
using System.Security.Principal;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.Web;
using ServerLogic.Models;
using ServerLogic.Managers;
using CommonServersLib.Translations;
using CommonServersLib;

namespace ServerLogic.Reports
{
    public class EquipmentFilters
    {
        public List<int> DescendantIds;
        public List<int> EquipTypeIds;
    }

    public class ReportPage : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm reportForm;
        protected CrystalDecisions.Web.CrystalReportViewer crystalReportViewer;

        /// <summary>
        /// Runs at page init, before Load, so the report source is already set when the viewer
        /// handles postback events. The keys must match exactly: one extra or missing query
        /// parameter makes neither branch match, and the request is rejected.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Check authentication
            if (!Authentication.CheckUserAuthentication(false))
            {
                throw new System.Security.SecurityException(TranslationManager.GetException("User_IsNotLoggedIn"));
            }

            // Reading of request parameters
            if (Request.QueryString.Count == 2 
                && Request.QueryString.AllKeys.Contains("ReportName") && Request.QueryString.AllKeys.Contains("Format"))
            {
                // From report template creation page
                GetReportTemplateBasedReport();
            }
            else if (Request.QueryString.Count == 3
                && Request.QueryString.AllKeys.Contains("Guid") && Request.QueryString.AllKeys.Contains("ReportCategory")
                && Request.QueryString.AllKeys.Contains("Filtering"))
            {
                // From report Main page
                GetImmediateReport();
            }
            else
            {
                throw new ArgumentException("Invalid query string");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        
        /// <summary>
        /// Needs ReportName and Format. Format must parse as an ExportFormatType member name;
        /// Enum.Parse also accepts numeric strings.
        /// </summary>
        private void GetReportTemplateBasedReport()
        {
            // Get the name of Report Template
            string reportTemplateName = this.Request.QueryString["ReportName"];
            if (String.IsNullOrEmpty(reportTemplateName))
            {
                throw new ArgumentException(TranslationManager.GetException("Reports_ReportNameIsMissing"));
            }

            ExportFormatType reportFormat = ExportFormatType.NoFormat;
            try
            {
                // A missing Format gives Enum.Parse a null argument. That exception is caught
                // below like a bad name and turned into the same "format not supported" message.
                reportFormat = (ExportFormatType)Enum.Parse(typeof(ExportFormatType), Request.QueryString["Format"]);
            }
            catch
            {
                throw new ArgumentException(TranslationManager.GetException("Reports_ReportFormatNotSupported"));
            }

            this.Title = String.Format("Report '{0}'", reportTemplateName);

            CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            // Closes and disposes the document when the page unloads. The handler is attached
            // before the switch, so it runs even on the branches that return early.
            this.Unload += (s, args) => { reportDocument.Close(); reportDocument.Dispose(); };

            switch (reportFormat)
            {
                // NoFormat, RichText and any format not listed below return at once. The page then
                // renders without a report source.
                case ExportFormatType.NoFormat:
                case ExportFormatType.RichText:
                default:

                    return;

                case ExportFormatType.CrystalReport:

                    ReportManager.Instance.GetReportTemplateBasedReport(reportDocument, reportTemplateName);

                    this.crystalReportViewer.ReportSource = reportDocument;

                    break;

                case ExportFormatType.WordForWindows:
                case ExportFormatType.Excel:
                case ExportFormatType.PortableDocFormat:

                    ReportManager.Instance.GetReportTemplateBasedReport(reportDocument, reportTemplateName);

                    // The true argument sends the export as an attachment named after the
                    // template, instead of rendering it inline.
                    reportDocument.ExportToHttpResponse(reportFormat, Response, true, reportTemplateName);

                    break;
            }
        }

        /// <summary>
        /// The first request builds the report from category, filtering and GUID. Later postbacks,
        /// such as the viewer's own paging, carry the same GUID, and ReportManager restores the
        /// report from it without re-reading the other parameters.
        /// </summary>
        private void GetImmediateReport()
        {
            // Get the GUID of report
            string reportGUID = this.Request.QueryString["Guid"];
            if (reportGUID == null)
            {
                new ArgumentException("Report GUID is missing");
            }

            CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            this.Unload += (s, args) => { reportDocument.Close(); reportDocument.Dispose(); };

            if (!IsPostBack)
            {
                // Get the name of report category
                string reportCategory = this.Request.QueryString["ReportCategory"];
                if (String.IsNullOrEmpty(reportCategory))
                {
                    throw new ArgumentException(TranslationManager.GetException("Reports_ReportCategoryIsMissing"));
                }

                // Get the filtering options
                string filtering = this.Request.QueryString["Filtering"];
                if (filtering == null)
                {
                    // A missing Filtering value becomes an empty string, which ReportManager
                    // receives as "no filters".
                    filtering = String.Empty;
                }

                DateTime reportDT = DateTime.Now;
                // Category "Alarms" yields "Alarms_" followed by the date as yyyy-MM-dd and the
                // time as HH-mm-ss. Hyphens replace the time separators.
                string reportName = String.Format("{0}_{1}_{2}", reportCategory, reportDT.ToString("yyyy-MM-dd"), reportDT.ToString("HH-mm-ss"));

                this.Title = String.Format("Report '{0}'", reportName);

                ReportManager.Instance.GetImmediateReport(reportDocument, reportCategory, filtering, reportGUID);
            }
            else
            {
                ReportManager.Instance.GetImmediateReportAgain(reportDocument, reportGUID);
            }

            this.crystalReportViewer.ReportSource = reportDocument;
        }
    }

    /// <summary>
    /// Base for report builders. Subclasses provide the ReportDocument and the dictionary-based
    /// Generate, and call the protected helpers to parse filters, filter queries and fill the
    /// header section.
    /// </summary>
    public abstract class ReportGenerator
    {
        protected ReportTemplateCategory _category;
        protected bool _areGraphsShown;
        protected string _brandHeaderName;

        private const string BRAND_HEADER_SUFFIX = "Header";

        public ReportGenerator()
        {
            // Brand name B from the brand configuration gives the field value "BHeader".
            this._brandHeaderName = CommonServersLib.Brands.BrandConfManager.Instance.Read("BrandName") + BRAND_HEADER_SUFFIX;
        }

        public abstract CrystalDecisions.CrystalReports.Engine.ReportDocument ReportDocument { get; }
        
        /// <summary>
        /// Exports the generated document in the native Crystal format and copies the whole stream
        /// into a byte array of its exact length. The position is reset to 0 before the single
        /// read.
        /// </summary>
        public byte[] GetData()
        {
            System.IO.Stream stream = this.ReportDocument.ExportToStream(CrystalDecisions.Shared.ExportFormatType.CrystalReport);
            byte[] array = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(array, 0, Convert.ToInt32(stream.Length));
            stream.Close();

            return array;
        }

        /// <summary>
        /// filtering must not be null, because GetDictionary splits it directly. A null charts
        /// string falls back to GetDefaultCharts, but an empty string does not: it yields an empty
        /// charts dictionary.
        /// </summary>
        public CrystalDecisions.CrystalReports.Engine.ReportDocument Generate(string filtering, string charts)
        {
            Dictionary<string, string> filteringDictionary = this.GetDictionary(filtering);

            Dictionary<string, string> chartsDictionary = this.GetDictionary(charts != null ? charts : this.GetDefaultCharts());
            
            CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument = this.Generate(filteringDictionary, chartsDictionary);
            
            return reportDocument;
        }

        protected abstract CrystalDecisions.CrystalReports.Engine.ReportDocument Generate(Dictionary<string, string> filters, Dictionary<string, string> charts);

        /// <summary>
        /// Empty by default, which gives an empty charts dictionary. Subclasses override this to
        /// supply a "key=value;..." default.
        /// </summary>
        protected virtual string GetDefaultCharts()
        {
            return String.Empty;
        }

        /// <summary>
        /// A null ancestor returns null, meaning "no location filter" to the id-list QueryBy
        /// overloads. Otherwise the result holds every descendant but not the ancestor itself.
        /// </summary>
        protected List<int> GetDescendants(Location ancestor)
        {
            List<int> descendants = null;
            if (ancestor != null)
            {
                descendants = new List<int>();
                this.CollectDescendantIds(ancestor, descendants);
            }
            return descendants;
        }

        /// <summary>
        /// Depth-first pre-order. For A with children B (child C) and D, the list for A becomes B,
        /// C, D.
        /// </summary>
        protected void CollectDescendantIds(Location parent, List<int> ids)
        {
            if ((parent != null) && (parent.Children != null) && (parent.Children.Count > 0))
            {
                foreach (Location child in parent.Children)
                {
                    ids.Add(child.LocationID);
                    CollectDescendantIds(child, ids);
                }
            }
        }

        /// <summary>
        /// Splits on commas and drops empty entries. A lone "[All]" returns null, so no filter is
        /// applied; a missing key also returns null.
        /// </summary>
        protected static List<string> ParseStringList(Dictionary<string, string> filters, string filterName)
        {
            List<string> stringList = null;
            if (filters.ContainsKey(filterName))
            {
                stringList = filters[filterName].Split(",".ToCharArray(), 
                    StringSplitOptions.RemoveEmptyEntries).ToList();
                if (stringList.Count == 1 && stringList[0] == "[All]")
                {
                    stringList = null;
                }
            }
            return stringList;
        }

        /// <summary>
        /// "3,x,5" yields [3, 5], because entries that fail int.Parse are skipped silently. A lone
        /// "[All]", an empty value or a missing key returns null, which QueryBy treats as no
        /// filter.
        /// </summary>
        protected static List<int> ParseIntList(Dictionary<string, string> filters, string filterName)
        {
            List<int> intList = null;
            if (filters.ContainsKey(filterName))
            {
                var idStrings = filters[filterName].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (!(idStrings.Length == 1 && idStrings[0] == "[All]"))
                {
                    if (idStrings.Length >= 1)
                    {
                        intList = new List<int>(idStrings.Length);
                        foreach (var idString in idStrings)
                        {
                            try
                            {
                                intList.Add(int.Parse(idString));
                            }
                            catch { }
                        }
                    }

                }
            }
            return intList;
        }

        /// <summary>
        /// Like ParseIntList, but "[None]" becomes a leading 0. "[None],4" yields [0, 4]: the 0 is
        /// added first, and "[None]" itself then fails int.Parse and is skipped. The QueryBy
        /// overloads taking nonePredicate depend on that leading 0. An empty value here gives an
        /// empty list, not null.
        /// </summary>
        protected static List<int> ParseIntListWithNone(Dictionary<string, string> filters, string filterName)
        {
            List<int> intList = null;
            if (filters.ContainsKey(filterName))
            {
                var idStrings = filters[filterName].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (!(idStrings.Length == 1 && idStrings[0] == "[All]"))
                {
                    intList = new List<int>(idStrings.Length);
                    if (idStrings.Contains("[None]"))
                        intList.Add(0);
                    if (idStrings.Length >= 1)
                    {
                        foreach (var idString in idStrings)
                        {
                            try
                            {
                                intList.Add(int.Parse(idString));
                            }
                            catch { }
                        }
                    }

                }
            }
            return intList;
        }

        /// <summary>
        /// Returns null for a missing key and for an empty value, so both count as "no filter".
        /// </summary>
        protected String ParseString(Dictionary<string, string> filters, string filterName)
        {
            string result = null;
            if (filters.ContainsKey(filterName))
            {
                if (!String.IsNullOrEmpty(filters[filterName]))
                {
                    result = filters[filterName];
                }
            }
            return result;
        }

        /// <summary>
        /// Null when the key is missing or the text is not an integer; parsing uses the current
        /// culture.
        /// </summary>
        protected int? ParseInt(Dictionary<string, string> filters, string filterName)
        {
            int result;
            if (filters.ContainsKey(filterName) && int.TryParse(filters[filterName], out result))
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// Null when the key is missing or the value does not parse as a double under the current
        /// culture.
        /// </summary>
        protected double? ParseDouble(Dictionary<string, string> filters, string filterName)
        {
            double result;
            if (filters.ContainsKey(filterName) && double.TryParse(filters[filterName], out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Null when the key is missing or unparsable; the parsed time of day is kept as given.
        /// </summary>
        protected DateTime? ParseDate(Dictionary<string, string> filters, string filterName)
        {
            DateTime result;
            if (filters.ContainsKey(filterName) && DateTime.TryParse(filters[filterName], out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Drops the time and moves to midnight at the start of the next day. A To value of any day
        /// at 14:30 becomes the following midnight, so a less-than comparison takes in the whole
        /// chosen day.
        /// </summary>
        protected DateTime? ParseDateTo(Dictionary<string, string> filters, string filterName)
        {
            DateTime result;
            if (filters.ContainsKey(filterName) && DateTime.TryParse(filters[filterName], out result))
            {
                return new DateTime(result.Year, result.Month, result.Day).AddDays(1);
            }
            return null;
        }

        /// <summary>
        /// Looks the id up only in the supplied list. A non-numeric value or an id not in the list
        /// both give null.
        /// </summary>
        protected Location ParseLocation(Dictionary<string, string> filters, List<Location> locations, string filterName)
        {
            int ancestorID;
            if (filters.ContainsKey(filterName) && int.TryParse(filters[filterName], out ancestorID))
            {
                return locations.Find(l => l.LocationID == ancestorID);
            }
            return null;
        }

        /// <summary>
        /// Adds the predicate only when filter is non-null. The predicate is expected to capture
        /// filter itself; filter's value is only used for the null test.
        /// </summary>
        protected static IQueryable<T> QueryBy<T,R>(IQueryable<T> query, R filter, System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            if (filter != null)
            {
                query = query.Where(predicate);
            }
            return query;
        }

        /// <summary>
        /// A null idList leaves the query unchanged. Otherwise the query is limited to rows whose
        /// selected int value appears in idList.
        /// </summary>
        protected static IQueryable<T> QueryBy<T>(IQueryable<T> query, List<int> idList, System.Linq.Expressions.Expression<Func<T, int>> valueSelector, bool functionExpression = false)
        {
            if (idList != null)
            {
                if (functionExpression)
                {
                    // functionExpression = true => not LINQ-to-Entities is used for query processing,
                    // but LINQ-to-Objects, i.e. IEnumerable<T> interface rather than IQueryable<T>.
                    // We simulate the situation used hereby by converting the IQueryable<T> into IEnumerable<T>
                    // and back into IQueryable<T>
                    query = query.AsEnumerable().Where(WebEntities.BuildContainsExpression<T, int>(valueSelector, idList).Compile()).AsQueryable();
                }
                else
                {
                    query = query.Where(WebEntities.BuildContainsExpression<T, int>(valueSelector, idList));
                }
            }
            return query;
        }

        /// <summary>
        /// When the list starts with 0, the "[None]" marker placed first by ParseIntListWithNone,
        /// rows matching nonePredicate are ORed in. Otherwise null is passed as the second operand.
        /// </summary>
        protected static IQueryable<T> QueryBy<T>(IQueryable<T> query, List<int> idList, System.Linq.Expressions.Expression<Func<T, int>> valueSelector, System.Linq.Expressions.Expression<Func<T, bool>> nonePredicate)
        {
            if (idList != null)
            {
                var compoundPredicate = Utility.ExpressionUtility.Or(
                    WebEntities.BuildContainsExpression<T, int>(valueSelector, idList), (idList[0] == 0) ? nonePredicate : null);
                query = query.Where(compoundPredicate);
            }
            return query;
        }

        /// <summary>
        /// Builds (notNullPredicate AND value in idList) OR nonePredicate, with the none part only
        /// when idList starts with 0. This lets the value selector be guarded by a not-null test.
        /// </summary>
        protected static IQueryable<T> QueryBy<T>(IQueryable<T> query, List<int> idList, System.Linq.Expressions.Expression<Func<T, bool>> notNullPredicate, System.Linq.Expressions.Expression<Func<T, int>> valueSelector, System.Linq.Expressions.Expression<Func<T, bool>> nonePredicate)
        {
            if (idList != null)
            {
                var compoundPredicate = Utility.ExpressionUtility.Or(
                    Utility.ExpressionUtility.And(notNullPredicate, WebEntities.BuildContainsExpression<T, int>(valueSelector, idList)),
                     (idList[0] == 0) ? nonePredicate : null);
                query = query.Where(compoundPredicate);
            }
            return query;
        }

        /// <summary>
        /// Each CreateFilterText* helper starts its entry with "\n". ShowFilterText counts these to
        /// size the header. A missing end of the range is shown as "-".
        /// </summary>
        protected static void CreateFilterTextDate(System.Text.StringBuilder filterText, string caption, DateTime? fromDate, DateTime? toDate)
        {
            if (fromDate.HasValue || toDate.HasValue)
            {
                filterText.AppendFormat("\n{0}: {1} {2}, {3} {4}", caption, 
                    TranslationManager.GetCaption("FROM"), fromDate.HasValue ? fromDate.Value.ToShortDateString() : "-", 
                    TranslationManager.GetCaption("TO"), toDate.HasValue ? toDate.Value.ToShortDateString() : "-");
            }
        }

        protected static void CreateFilterTextObject(System.Text.StringBuilder filterText, string caption, object value)
        {
            if (value != null)
            {
                filterText.AppendFormat("\n{0}: {1}", caption, value.ToString());
            }
        }

        /// <summary>
        /// Locations of Company type are left out of the summary.
        /// </summary>
        protected static void CreateFilterTextLocation(System.Text.StringBuilder filterText, Location location)
        {
            if (location != null && location.Type != (byte)LocationType.Company)
            {
                filterText.AppendFormat("\n{0}: {1}: {2}, {3}: {4}", TranslationManager.GetCaption("LOCATION"),
                    TranslationManager.GetCaption("TYPE"), Helper.GetEnumValueName((LocationType)location.Type),
                    TranslationManager.GetCaption("NAME"), location.Name);
            }
        }

        /// <summary>
        /// Joins ids with ", ", then removes the trailing two characters. Id 0 is shown as the NONE
        /// caption. For an empty list the removed characters are the ": " after the caption.
        /// </summary>
        protected static void CreateFilterTextIntList(System.Text.StringBuilder filterText, string caption, List<int> idList)
        {
            if (idList != null)
            {
                filterText.AppendFormat("\n{0}: ", caption);
                foreach (var id in idList)
                {
                    filterText.AppendFormat("{0}, ", id == 0 ? TranslationManager.GetCaption("NONE") : id.ToString());
                }
                filterText.Remove(filterText.Length - 2, 2);
            }
        }

        protected static void CreateFilterTextStringList(System.Text.StringBuilder filterText, string caption, List<string> stringList, string prefix)
        {
            if (stringList != null)
            {
                filterText.AppendFormat("\n{0}: ", caption);
                foreach (var stringValue in stringList)
                {
                    // Each value is passed to Helper.GetCompexName together with prefix, and the
                    // result is written instead of the raw string.
                    filterText.AppendFormat("{0}, ", Helper.GetCompexName(prefix, stringValue));
                }
                filterText.Remove(filterText.Length - 2, 2);
            }
        }

        protected static void CreateFilterTextEnum(System.Text.StringBuilder filterText, string caption, List<int> idList, Type enumType)
        {
            if (idList != null)
            {
                filterText.AppendFormat("\n{0}: ", caption);
                foreach (var id in idList)
                {
                    // Each id is converted to its enumType member name and passed to
                    // Helper.GetCompexName with the enum type's name.
                    filterText.AppendFormat("{0}, ", Helper.GetCompexName(enumType.Name, 
                        Enum.ToObject(enumType, id).ToString()));
                }
                filterText.Remove(filterText.Length - 2, 2);
            }
        }

        /// <summary>
        /// Queries the users whose ids are in the list. Id 0 writes the NoneUser text first, then
        /// the names follow in the order the query returns them.
        /// </summary>
        protected static void CreateFilterTextUsers(WebEntities context, System.Text.StringBuilder filterText, string caption, List<int> idList)
        {
            if (idList != null)
            {
                var users = context.Users.Where(WebEntities.BuildContainsExpression<User, int>(u => u.UserID, idList));
                filterText.AppendFormat("\n{0}: ", caption);
                if (idList.Contains(0))
                {
                    filterText.AppendFormat("{0}, ", TranslationManager.GetProperty("NoneUser"));
                }
                foreach (var user in users)
                {
                    filterText.AppendFormat("{0}, ", user.FirstName + " " + user.LastName);
                }
                filterText.Remove(filterText.Length - 2, 2);
            }
        }

        /// <summary>
        /// Returns without changes if the section or either text object is missing. With no filter
        /// text, both objects move to the top and the section gets a fixed height. Otherwise the
        /// height grows with the number of rows.
        /// </summary>
        protected void ShowFilterText(string filterText, CrystalDecisions.CrystalReports.Engine.Section headerSection)
        {
            if (headerSection == null)
            {
                return;
            }

            CrystalDecisions.CrystalReports.Engine.TextObject txtFilterHeader = headerSection.ReportObjects["txtFilterHeader"] as CrystalDecisions.CrystalReports.Engine.TextObject;
            CrystalDecisions.CrystalReports.Engine.TextObject txtFilters = headerSection.ReportObjects["txtFilters"] as CrystalDecisions.CrystalReports.Engine.TextObject;

            if (txtFilters == null || txtFilterHeader == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(filterText))
            {
                txtFilters.Top = 0;
                txtFilterHeader.Top = 0;
                headerSection.Height = 1270 - 666; 
            }
            else
            {
                // Text "\nA: x\nB: y" has 2 line breaks, so 4 rows. The section height becomes
                // 1270 - 530 + 4 * 221 = 1624, and txtFilters becomes 884 high.
                int filterRowCount = filterText.Count(ch => ch == '\n') + 2;
                headerSection.Height = 1270 - 530 + (filterRowCount * 221);
                txtFilters.Height = filterRowCount * 221;
                txtFilterHeader.Text = TranslationManager.GetCaption("FILTERING") + ":";
                txtFilters.Text = filterText;
            }
            // The print date and time are stamped on every call, with or without filters.
            DateTime now = DateTime.Now;
            ((CrystalDecisions.CrystalReports.Engine.TextObject)headerSection.ReportObjects["txtPrintDateTime"]).Text = now.ToShortDateString() + " " + now.ToShortTimeString();
        }

        /// <summary>
        /// Translates captions in the main document first, then in each subreport.
        /// </summary>
        protected void LocalizeCaptions()
        {
            LocalizeCaptions(ReportDocument);
            foreach (ReportDocument subreport in ReportDocument.Subreports)
            {
                LocalizeCaptions(subreport);
            }
        }

        protected virtual void LocalizeCaptions(CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument)
        {
            foreach (Section section in reportDocument.ReportDefinition.Sections)
            {
                foreach (ReportObject reportObject in section.ReportObjects)
                {
                    if (reportObject.Kind == ReportObjectKind.FieldHeadingObject ||
                        reportObject.Kind == ReportObjectKind.TextObject)
                    {
                        TextObject textObject = reportObject as TextObject;
                        if (textObject != null)
                        {
                            // The object's current text is used as the caption key. A null
                            // translation keeps the text as it is.
                            var translation = TranslationManager.GetCaption(textObject.Text);
                            if (translation != null)
                            {
                                textObject.Text = translation;
                            }
                        }
                    }
                }
            }
        }

        #region Private Methods

        private Dictionary<string, string> GetDictionary(string keyValueListString)
        {
            // Pairs are split on ';' and each pair on '='. "From=x;To=y" yields two entries. A
            // repeated key makes Dictionary.Add throw.
            Dictionary<string, string> dictionaryResult = new Dictionary<string, string>();

            string[] keyValuePairs = keyValueListString.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string keyValuePair in keyValuePairs)
            {
                string[] keyValue = keyValuePair.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                dictionaryResult.Add(keyValue[0], keyValue[1]);

            }

            return dictionaryResult;
        }

        #endregion
    }

    public class TempReport : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected CrystalDecisions.Web.CrystalReportViewer CrystalReportViewer1;
        protected CrystalDecisions.Web.CrystalReportSource CrystalReportSource1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Empty filter and charts strings give empty dictionaries, so the report is built
            // unfiltered and with no charts, because the default charts are not used for "".
            CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument = new AlarmReportGenerator().Generate("", "");

            string TmpFile = System.IO.Path.GetTempFileName();

            // Round-trips the report through a temporary .rpt file so the page's
            // CrystalReportSource can load it from disk. The file is deleted right after loading.
            reportDocument.ExportToDisk(ExportFormatType.CrystalReport, TmpFile);

            this.CrystalReportSource1.ReportDocument.Load(TmpFile);

            System.IO.File.Delete(TmpFile);
        }
    }
}
