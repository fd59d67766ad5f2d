// Writes a report of this stand-in engine in an export format: its name, the texts of the
// sections that are not suppressed, the table of the rows handed to SetDataSource, and the same
// for each subreport. The CrystalReport format is an XML file of the whole report, which
// ReportDocument.Load reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    internal static class ReportWriter
    {
        private const string ROOT = "Report";

        public static string GetExtension(ExportFormatType formatType)
        {
            switch (formatType)
            {
                case ExportFormatType.CrystalReport: return ".rpt";
                case ExportFormatType.RichText: return ".rtf";
                case ExportFormatType.WordForWindows: return ".doc";
                case ExportFormatType.Excel: return ".xls";
                case ExportFormatType.PortableDocFormat: return ".pdf";
                default: return ".txt";
            }
        }

        public static string GetContentType(ExportFormatType formatType)
        {
            switch (formatType)
            {
                case ExportFormatType.CrystalReport: return "application/octet-stream";
                case ExportFormatType.RichText: return "application/rtf";
                case ExportFormatType.WordForWindows: return "application/msword";
                case ExportFormatType.Excel: return "application/vnd.ms-excel";
                case ExportFormatType.PortableDocFormat: return "application/pdf";
                default: return "text/plain";
            }
        }

        public static void Write(ReportDocument report, ExportFormatType formatType, Stream stream)
        {
            byte[] data;
            switch (formatType)
            {
                case ExportFormatType.CrystalReport:
                    // The CrystalReport format is saved here as an indented UTF-8 XML tree of
                    // sections, texts, rows and nested subreports, which TryRead parses back; the
                    // library writes its own binary .rpt file instead.
                    using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    {
                        ToXml(report).WriteTo(writer);
                    }
                    return;
                case ExportFormatType.RichText:
                case ExportFormatType.WordForWindows:
                    // Rich Text and Word both get the same ASCII RTF: names, texts and a bordered
                    // table built by RtfRow. The library's RTF export keeps the designed page
                    // layout, which this stub drops.
                    data = Encoding.ASCII.GetBytes(ToRtf(report));
                    break;
                case ExportFormatType.Excel:
                    // Excel gets comma-separated text with a UTF-8 byte order mark in front, not a
                    // workbook. The library writes a binary .xls sheet here.
                    data = new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(ToCsv(report))).ToArray();
                    break;
                case ExportFormatType.PortableDocFormat:
                    // The PDF pages hold only the plain lines of ToLines in Courier, cut at 115
                    // characters and 76 lines per page. The library's PDF draws the report as
                    // designed, with positions and formatting.
                    data = ToPdf(report);
                    break;
                default:
                    data = Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, ToLines(report, "\t")));
                    break;
            }
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads a report written in the CrystalReport format into the report; false (and the
        /// report unchanged) when the stream holds something else.
        /// </summary>
        public static bool TryRead(ReportDocument report, Stream stream)
        {
            XElement root;
            try
            {
                root = XElement.Load(stream);
            }
            catch (XmlException)
            {
                return false;
            }
            if (root.Name != ROOT)
                return false;
            FromXml(report, root);
            return true;
        }

        #region XML

        private static XElement ToXml(ReportDocument report)
        {
            XElement root = new XElement(ROOT, new XAttribute("name", report.Name));
            foreach (Section section in report.ReportDefinition.Sections)
            {
                XElement sectionElement = new XElement("Section",
                    new XAttribute("name", section.Name ?? string.Empty),
                    new XAttribute("suppress", section.SectionFormat.EnableSuppress),
                    new XAttribute("newPageBefore", section.SectionFormat.EnableNewPageBefore),
                    new XAttribute("height", section.Height));
                foreach (TextObject text in section.ReportObjects.OfType<TextObject>())
                {
                    sectionElement.Add(new XElement("Text",
                        new XAttribute("name", text.Name ?? string.Empty),
                        new XAttribute("top", text.Top),
                        new XAttribute("height", text.Height),
                        text.Text ?? string.Empty));
                }
                root.Add(sectionElement);
            }
            root.Add(new XElement("Columns", report.Columns.Select(c => new XElement("Column", c))));
            foreach (string[] row in report.Rows)
            {
                root.Add(new XElement("Row", row.Select(v => new XElement("Value", v))));
            }
            foreach (ReportDocument subreport in report.Subreports)
            {
                root.Add(ToXml(subreport));
            }
            return root;
        }

        private static void FromXml(ReportDocument report, XElement root)
        {
            report.Name = (string)root.Attribute("name");

            report.ReportDefinition.Sections.Clear();
            foreach (XElement sectionElement in root.Elements("Section"))
            {
                Section section = new Section((string)sectionElement.Attribute("name"));
                section.SectionFormat.EnableSuppress = (bool)sectionElement.Attribute("suppress");
                section.SectionFormat.EnableNewPageBefore = (bool)sectionElement.Attribute("newPageBefore");
                section.Height = (int)sectionElement.Attribute("height");
                foreach (XElement textElement in sectionElement.Elements("Text"))
                {
                    TextObject text = new TextObject((string)textElement.Attribute("name"));
                    text.Top = (int)textElement.Attribute("top");
                    text.Height = (int)textElement.Attribute("height");
                    text.Text = textElement.Value;
                    section.ReportObjects.Add(text);
                }
                report.ReportDefinition.Sections.Add(section);
            }

            report.Columns.Clear();
            report.Rows.Clear();
            XElement columns = root.Element("Columns");
            if (columns != null)
                report.Columns.AddRange(columns.Elements("Column").Select(c => c.Value));
            foreach (XElement row in root.Elements("Row"))
            {
                report.Rows.Add(row.Elements("Value").Select(v => v.Value).ToArray());
            }

            report.Subreports.Clear();
            foreach (XElement subreportElement in root.Elements(ROOT))
            {
                ReportDocument subreport = new ReportDocument();
                FromXml(subreport, subreportElement);
                report.Subreports.Add(subreport);
            }
        }

        #endregion

        #region Text formats

        /// <summary>
        /// Texts of the sections that are shown, in section order.
        /// </summary>
        private static IEnumerable<string> GetTexts(ReportDocument report)
        {
            // Only TextObject texts are exported, and their Top and Height are ignored, so the
            // output follows section order and object order. The library also renders fields and
            // places each object by its position.
            foreach (Section section in report.ReportDefinition.Sections)
            {
                if (section.SectionFormat.EnableSuppress)
                    continue;
                foreach (TextObject text in section.ReportObjects.OfType<TextObject>())
                {
                    if (!string.IsNullOrEmpty(text.Text))
                        yield return text.Text;
                }
            }
        }

        private static IEnumerable<ReportDocument> WithSubreports(ReportDocument report)
        {
            yield return report;
            foreach (ReportDocument subreport in report.Subreports)
            {
                foreach (ReportDocument inner in WithSubreports(subreport))
                    yield return inner;
            }
        }

        private static List<string> ToLines(ReportDocument report, string separator)
        {
            List<string> lines = new List<string>();
            foreach (ReportDocument part in WithSubreports(report))
            {
                lines.Add(part.Name);
                lines.Add(string.Empty);
                foreach (string text in GetTexts(part))
                {
                    lines.AddRange(text.Replace("\r\n", "\n").Split('\n').Where(l => l.Length > 0));
                }
                if (part.Columns.Count > 0)
                {
                    lines.Add(string.Empty);
                    lines.Add(string.Join(separator, part.Columns));
                    lines.AddRange(part.Rows.Select(r => string.Join(separator, r)));
                }
                lines.Add(string.Empty);
            }
            return lines;
        }

        private static string ToCsv(ReportDocument report)
        {
            StringBuilder csv = new StringBuilder();
            foreach (ReportDocument part in WithSubreports(report))
            {
                csv.AppendLine(CsvField(part.Name));
                foreach (string text in GetTexts(part))
                {
                    csv.AppendLine(CsvField(text));
                }
                csv.AppendLine();
                if (part.Columns.Count > 0)
                {
                    csv.AppendLine(string.Join(",", part.Columns.Select(CsvField)));
                    foreach (string[] row in part.Rows)
                    {
                        csv.AppendLine(string.Join(",", row.Select(CsvField)));
                    }
                    csv.AppendLine();
                }
            }
            return csv.ToString();
        }

        private static string CsvField(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static string ToRtf(ReportDocument report)
        {
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs20" + "\n");
            foreach (ReportDocument part in WithSubreports(report))
            {
                rtf.Append(@"{\b\fs28 ").Append(RtfText(part.Name)).Append(@"}\par\par" + "\n");
                foreach (string text in GetTexts(part))
                {
                    rtf.Append(RtfText(text)).Append(@"\par" + "\n");
                }
                rtf.Append(@"\par" + "\n");
                if (part.Columns.Count > 0)
                {
                    int width = Math.Max(9000 / part.Columns.Count, 300);
                    RtfRow(rtf, part.Columns, width, true);
                    foreach (string[] row in part.Rows)
                    {
                        RtfRow(rtf, row, width, false);
                    }
                    rtf.Append(@"\pard\par" + "\n");
                }
            }
            rtf.Append("}");
            return rtf.ToString();
        }

        private static void RtfRow(StringBuilder rtf, IList<string> cells, int width, bool bold)
        {
            rtf.Append(@"\trowd");
            for (int i = 1; i <= cells.Count; i++)
            {
                rtf.Append(@"\clbrdrt\brdrs\clbrdrl\brdrs\clbrdrb\brdrs\clbrdrr\brdrs\cellx").Append(i * width);
            }
            rtf.Append("\n");
            foreach (string cell in cells)
            {
                rtf.Append(@"\pard\intbl");
                rtf.Append(bold ? @"{\b " : "{").Append(RtfText(cell)).Append(@"}\cell");
            }
            rtf.Append(@"\row" + "\n");
        }

        private static string RtfText(string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (char ch in text ?? string.Empty)
            {
                if (ch == '\\' || ch == '{' || ch == '}')
                    result.Append('\\').Append(ch);
                else if (ch == '\n')
                    result.Append(@"\line ");
                else if (ch == '\r')
                    continue;
                else if (ch > 127)
                    result.Append(@"\u").Append((int)(short)ch).Append('?');
                else
                    result.Append(ch);
            }
            return result.ToString();
        }

        /// <summary>
        /// The report as an HTML part: heading, texts and a table per report.
        /// </summary>
        public static string ToHtml(ReportDocument report)
        {
            StringBuilder html = new StringBuilder();
            foreach (ReportDocument part in WithSubreports(report))
            {
                html.Append("<div class=\"report\"><h2>").Append(WebUtility.HtmlEncode(part.Name)).Append("</h2>");
                foreach (string text in GetTexts(part))
                {
                    html.Append("<p>").Append(WebUtility.HtmlEncode(text).Replace("\n", "<br/>")).Append("</p>");
                }
                if (part.Columns.Count > 0)
                {
                    html.Append("<table border=\"1\"><tr>");
                    foreach (string column in part.Columns)
                        html.Append("<th>").Append(WebUtility.HtmlEncode(column)).Append("</th>");
                    html.Append("</tr>");
                    foreach (string[] row in part.Rows)
                    {
                        html.Append("<tr>");
                        foreach (string value in row)
                            html.Append("<td>").Append(WebUtility.HtmlEncode(value)).Append("</td>");
                        html.Append("</tr>");
                    }
                    html.Append("</table>");
                }
                html.Append("</div>");
            }
            return html.ToString();
        }

        #endregion

        #region PDF

        private const int PDF_LINES_PER_PAGE = 76;
        private const int PDF_CHARS_PER_LINE = 115;

        /// <summary>
        /// A PDF of A4 pages with the text lines of the report in an 8 point fixed-width font.
        /// </summary>
        private static byte[] ToPdf(ReportDocument report)
        {
            List<string> lines = new List<string>();
            foreach (string line in ToLines(report, " | "))
            {
                if (line.Length == 0)
                    lines.Add(line);
                for (int start = 0; start < line.Length; start += PDF_CHARS_PER_LINE)
                    lines.Add(line.Substring(start, Math.Min(PDF_CHARS_PER_LINE, line.Length - start)));
            }
            List<List<string>> pages = new List<List<string>>();
            for (int start = 0; start < lines.Count || pages.Count == 0; start += PDF_LINES_PER_PAGE)
                pages.Add(lines.Skip(start).Take(PDF_LINES_PER_PAGE).ToList());

            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            MemoryStream pdf = new MemoryStream();
            List<long> offsets = new List<long>();
            Action<string> write = s => { byte[] b = latin1.GetBytes(s); pdf.Write(b, 0, b.Length); };
            Action<int, string> writeObject = (number, body) =>
            {
                offsets.Add(pdf.Position);
                write(number + " 0 obj\n" + body + "\nendobj\n");
            };

            write("%PDF-1.4\n");
            writeObject(1, "<< /Type /Catalog /Pages 2 0 R >>");
            string kids = string.Join(" ", Enumerable.Range(0, pages.Count).Select(i => (4 + 2 * i) + " 0 R"));
            writeObject(2, "<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            writeObject(3, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                StringBuilder content = new StringBuilder("BT /F1 8 Tf 10 TL 40 802 Td\n");
                foreach (string line in pages[i])
                {
                    content.Append('(').Append(PdfText(line)).Append(") Tj T*\n");
                }
                content.Append("ET");
                int length = latin1.GetByteCount(content.ToString());
                writeObject(4 + 2 * i, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                writeObject(5 + 2 * i, "<< /Length " + length + " >>\nstream\n" + content + "\nendstream");
            }
            long xref = pdf.Position;
            StringBuilder table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            table.Append("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            write(table.ToString());
            return pdf.ToArray();
        }

        private static string PdfText(string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (char ch in text)
            {
                if (ch == '\\' || ch == '(' || ch == ')')
                    result.Append('\\').Append(ch);
                else if (ch == '\t')
                    result.Append(' ');
                else if (ch > 255 || ch < 32)
                    result.Append('?');
                else
                    result.Append(ch);
            }
            return result.ToString();
        }

        #endregion
    }
}
