// Stand-in for the report engine's CrystalDecisions.CrystalReports.Engine namespace (the engine is
// not served as a package here). It holds only the members the project calls. There is no layout
// renderer and no .rpt template: a report is its sections (named from the generated report class,
// or as the code asks for them), the text objects the code sets, and the rows handed to
// SetDataSource. An export writes exactly that in the format asked (see ReportWriter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// A report: sections with text objects, the data rows and the subreports.
    /// </summary>
    public class ReportDocument : Component
    {
        private readonly ReportDefinition _reportDefinition = new ReportDefinition();
        private readonly Subreports _subreports = new Subreports();
        private readonly List<string> _columns = new List<string>();
        private readonly List<string[]> _rows = new List<string[]>();
        private string _name;

        /// <summary>
        /// The sections of the report.
        /// </summary>
        public ReportDefinition ReportDefinition
        {
            get { return _reportDefinition; }
        }

        /// <summary>
        /// The subreports; a subreport asked for by index is created when the report has none there.
        /// </summary>
        public Subreports Subreports
        {
            get { return _subreports; }
        }

        /// <summary>
        /// Name of the report (as loaded, else of the report class's template).
        /// </summary>
        internal string Name
        {
            get { return _name ?? GetType().Name; }
            set { _name = value; }
        }

        internal List<string> Columns
        {
            get { return _columns; }
        }

        internal List<string[]> Rows
        {
            get { return _rows; }
        }

        /// <summary>
        /// Loads a report that this stand-in exported in the CrystalReport format. Any other file,
        /// or a missing one (a designer template), leaves the report's own sections as they are.
        /// </summary>
        public virtual void Load(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException("filename");

            if (File.Exists(filename))
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    ReportWriter.TryRead(this, stream);
                }
            }
        }

        /// <summary>
        /// Sets the rows of the report: one row per item, one column per public field or property
        /// of a simple type (number, text, date, enum, bool).
        /// </summary>
        public void SetDataSource(IEnumerable enumerable)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            _columns.Clear();
            _rows.Clear();

            Type itemType = GetItemType(enumerable);
            if (itemType == null)
                return;

            List<MemberInfo> members = new List<MemberInfo>();
            foreach (FieldInfo field in itemType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (IsSimple(field.FieldType))
                    members.Add(field);
            }
            foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0 && IsSimple(property.PropertyType))
                    members.Add(property);
            }

            _columns.AddRange(members.Select(m => m.Name));
            foreach (object item in enumerable)
            {
                string[] row = new string[members.Count];
                for (int i = 0; i < members.Count; i++)
                {
                    object value = null;
                    if (item != null && members[i].DeclaringType.IsInstanceOfType(item))
                    {
                        FieldInfo field = members[i] as FieldInfo;
                        value = field != null ? field.GetValue(item) : ((PropertyInfo)members[i]).GetValue(item, null);
                    }
                    row[i] = FormatValue(value);
                }
                _rows.Add(row);
            }
        }

        /// <summary>
        /// Closes the report: its rows are dropped.
        /// </summary>
        public void Close()
        {
            _columns.Clear();
            _rows.Clear();
        }

        /// <summary>
        /// Exports the report into a new stream, positioned at its start.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            MemoryStream stream = new MemoryStream();
            ReportWriter.Write(this, formatType, stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Exports the report into a file.
        /// </summary>
        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                ReportWriter.Write(this, formatType, stream);
            }
        }

        /// <summary>
        /// Writes the export as the whole HTTP response (as an attachment named attachmentName plus
        /// the format's extension when asAttachment is set) and ends the response.
        /// </summary>
        public void ExportToHttpResponse(ExportFormatType formatType, HttpResponse response, bool asAttachment, string attachmentName)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            MemoryStream stream = new MemoryStream();
            ReportWriter.Write(this, formatType, stream);

            response.ClearContent();
            response.ClearHeaders();
            response.ContentType = ReportWriter.GetContentType(formatType);
            if (asAttachment)
            {
                string fileName = (string.IsNullOrEmpty(attachmentName) ? Name : attachmentName) + ReportWriter.GetExtension(formatType);
                response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName.Replace("\"", "") + "\"");
            }
            response.BinaryWrite(stream.ToArray());
            response.End();
        }

        private static Type GetItemType(IEnumerable enumerable)
        {
            foreach (Type type in enumerable.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return type.GetGenericArguments()[0];
            }
            foreach (object item in enumerable)
            {
                if (item != null)
                    return item.GetType();
            }
            return null;
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static string FormatValue(object value)
        {
            if (value == null)
                return string.Empty;
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        }
    }

    /// <summary>
    /// Base of the generated report classes. Its sections are named after the class's own Section
    /// properties, at the positions those properties read.
    /// </summary>
    public abstract class ReportClass : ReportDocument
    {
        /// <summary>
        /// Initializes a new instance and names the sections the class declares.
        /// </summary>
        protected ReportClass()
        {
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.PropertyType == typeof(Section) && property.GetIndexParameters().Length == 0)
                {
                    Section section = (Section)property.GetValue(this, null);
                    if (section != null)
                        section.Name = property.Name;
                }
            }
            string resourceName = ResourceName;
            if (!string.IsNullOrEmpty(resourceName))
                Name = Path.GetFileNameWithoutExtension(resourceName);
        }

        /// <summary>
        /// File name of the report's template.
        /// </summary>
        public abstract string ResourceName { get; set; }

        /// <summary>
        /// Whether each logon gets its own subreport copies.
        /// </summary>
        public abstract bool NewGenerator { get; set; }

        /// <summary>
        /// Namespace-qualified name of the report's template.
        /// </summary>
        public abstract string FullResourceName { get; set; }
    }

    /// <summary>
    /// The layout part of a report.
    /// </summary>
    public class ReportDefinition
    {
        private readonly Sections _sections = new Sections();

        /// <summary>
        /// The sections, in report order.
        /// </summary>
        public Sections Sections
        {
            get { return _sections; }
        }
    }

    /// <summary>
    /// Sections of a report. The report has no template file, so a section asked for by a
    /// position or a name it does not have yet is added (positions up to the one asked are filled).
    /// </summary>
    public class Sections : IEnumerable
    {
        private readonly List<Section> _sections = new List<Section>();

        /// <summary>
        /// The section at the index.
        /// </summary>
        public Section this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                while (_sections.Count <= index)
                    _sections.Add(new Section("Section" + (_sections.Count + 1)));
                return _sections[index];
            }
        }

        /// <summary>
        /// The section of that name.
        /// </summary>
        public Section this[string sectionName]
        {
            get
            {
                Section section = _sections.FirstOrDefault(s => s.Name == sectionName);
                if (section == null)
                {
                    section = new Section(sectionName);
                    _sections.Add(section);
                }
                return section;
            }
        }

        /// <summary>
        /// Number of sections.
        /// </summary>
        public int Count
        {
            get { return _sections.Count; }
        }

        internal void Clear()
        {
            _sections.Clear();
        }

        internal void Add(Section section)
        {
            _sections.Add(section);
        }

        /// <summary>
        /// Enumerates the sections in order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _sections.GetEnumerator();
        }
    }

    /// <summary>
    /// A report section: its format flags, height and report objects.
    /// </summary>
    public class Section
    {
        private readonly SectionFormat _sectionFormat = new SectionFormat();
        private readonly ReportObjects _reportObjects = new ReportObjects();

        internal Section(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Name of the section.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Height of the section in twips.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Format flags of the section.
        /// </summary>
        public SectionFormat SectionFormat
        {
            get { return _sectionFormat; }
        }

        /// <summary>
        /// The objects of the section.
        /// </summary>
        public ReportObjects ReportObjects
        {
            get { return _reportObjects; }
        }
    }

    /// <summary>
    /// Format flags of a section.
    /// </summary>
    public class SectionFormat
    {
        /// <summary>
        /// When set, the section is left out of the output.
        /// </summary>
        public bool EnableSuppress { get; set; }

        /// <summary>
        /// When set, the section starts on a new page.
        /// </summary>
        public bool EnableNewPageBefore { get; set; }
    }

    /// <summary>
    /// Objects of a section. The report has no template file, so an object asked for by a name the
    /// section does not have yet is added as an empty text object.
    /// </summary>
    public class ReportObjects : IEnumerable
    {
        private readonly List<ReportObject> _objects = new List<ReportObject>();

        /// <summary>
        /// The object of that name.
        /// </summary>
        public ReportObject this[string name]
        {
            get
            {
                ReportObject reportObject = _objects.FirstOrDefault(o => o.Name == name);
                if (reportObject == null)
                {
                    reportObject = new TextObject(name);
                    _objects.Add(reportObject);
                }
                return reportObject;
            }
        }

        internal void Add(ReportObject reportObject)
        {
            _objects.Add(reportObject);
        }

        /// <summary>
        /// Enumerates the objects in order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    /// <summary>
    /// An object placed in a section.
    /// </summary>
    public abstract class ReportObject
    {
        internal ReportObject(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Name of the object.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Kind of the object.
        /// </summary>
        public abstract ReportObjectKind Kind { get; }
    }

    /// <summary>
    /// A text placed in a section.
    /// </summary>
    public class TextObject : ReportObject
    {
        internal TextObject(string name)
            : base(name)
        {
            Text = string.Empty;
        }

        /// <summary>
        /// Always TextObject.
        /// </summary>
        public override ReportObjectKind Kind
        {
            get { return ReportObjectKind.TextObject; }
        }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Top position in twips.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Height in twips.
        /// </summary>
        public int Height { get; set; }
    }

    /// <summary>
    /// Subreports of a report; a subreport asked for by an index the report does not have yet is
    /// added.
    /// </summary>
    public class Subreports : IEnumerable
    {
        private readonly List<ReportDocument> _reports = new List<ReportDocument>();

        /// <summary>
        /// The subreport at the index.
        /// </summary>
        public ReportDocument this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                while (_reports.Count <= index)
                    _reports.Add(new ReportDocument { Name = "Subreport" + (_reports.Count + 1) });
                return _reports[index];
            }
        }

        internal void Clear()
        {
            _reports.Clear();
        }

        internal void Add(ReportDocument report)
        {
            _reports.Add(report);
        }

        /// <summary>
        /// Enumerates the subreports in order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _reports.GetEnumerator();
        }
    }
}
