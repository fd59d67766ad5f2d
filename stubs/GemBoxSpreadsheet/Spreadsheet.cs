// Stand-in for the spreadsheet library (not served as a package here) that the database export
// (ServerLogic ExportImport/DBExportImport.cs) is written against. It holds only the members that
// code calls: a workbook of named sheets with cell values and pictures, kept in memory, and written
// as .xls or .xlsx by NPOI when it is saved.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// Settings of the library.
    /// </summary>
    public static class SpreadsheetInfo
    {
        /// <summary>
        /// The licence key set by the application.
        /// </summary>
        internal static string LicenseKey { get; private set; }

        /// <summary>
        /// Sets the licence key; the writer behind this stand-in needs none, so the key is only kept.
        /// </summary>
        public static void SetLicense(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
                throw new ArgumentNullException("licenseKey");
            LicenseKey = licenseKey;
        }
    }

    /// <summary>
    /// A workbook.
    /// </summary>
    public class ExcelFile
    {
        private readonly ExcelWorksheetCollection _worksheets = new ExcelWorksheetCollection();

        /// <summary>
        /// The sheets, in order.
        /// </summary>
        public ExcelWorksheetCollection Worksheets
        {
            get { return _worksheets; }
        }

        /// <summary>
        /// Writes the workbook to the stream as an Excel 97-2003 (.xls) file.
        /// </summary>
        public void SaveXls(Stream stream)
        {
            Save(new HSSFWorkbook(), stream);
        }

        /// <summary>
        /// Writes the workbook to the stream as an Office Open XML (.xlsx) file.
        /// </summary>
        public void SaveXlsx(Stream stream)
        {
            Save(new XSSFWorkbook(), stream);
        }

        private void Save(IWorkbook workbook, Stream stream)
        {
            ICellStyle dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
            bool isXls = workbook is HSSFWorkbook;

            foreach (ExcelWorksheet worksheet in _worksheets)
            {
                ISheet sheet = workbook.CreateSheet(worksheet.Name);
                foreach (KeyValuePair<int, ExcelRow> rowEntry in worksheet.Rows.Items.OrderBy(r => r.Key))
                {
                    IRow row = sheet.CreateRow(rowEntry.Key);
                    foreach (KeyValuePair<int, ExcelCell> cellEntry in rowEntry.Value.Cells.Items.OrderBy(c => c.Key))
                    {
                        SetValue(row.CreateCell(cellEntry.Key), cellEntry.Value.Value, dateStyle);
                    }
                }
                if (worksheet.Pictures.Items.Count > 0)
                {
                    IDrawing drawing = sheet.CreateDrawingPatriarch();
                    foreach (ExcelPicture picture in worksheet.Pictures.Items)
                    {
                        AddPicture(workbook, drawing, picture, isXls);
                    }
                }
            }
            workbook.Write(stream, true);
        }

        private static void SetValue(ICell cell, object value, ICellStyle dateStyle)
        {
            if (value == null)
                return;
            if (value is bool)
            {
                cell.SetCellValue((bool)value);
            }
            else if (value is DateTime)
            {
                cell.SetCellValue((DateTime)value);
                cell.CellStyle = dateStyle;
            }
            else if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
                cell.SetCellValue(value.ToString());
            }
        }

        /// <summary>
        /// Places the picture at its own size at the top left of the sheet, offset by the
        /// rectangle's position in pixels. Formats a sheet cannot hold are stored as PNG.
        /// </summary>
        private static void AddPicture(IWorkbook workbook, IDrawing drawing, ExcelPicture picture, bool isXls)
        {
            PictureType pictureType;
            byte[] data = picture.Data;
            switch (picture.Format)
            {
                case ExcelPictureFormat.Jpeg:
                case ExcelPictureFormat.Exif:
                    pictureType = PictureType.JPEG;
                    break;
                case ExcelPictureFormat.Png:
                    pictureType = PictureType.PNG;
                    break;
                case ExcelPictureFormat.Emf:
                    pictureType = PictureType.EMF;
                    break;
                case ExcelPictureFormat.Wmf:
                    pictureType = PictureType.WMF;
                    break;
                default:
                    pictureType = PictureType.PNG;
                    data = ToPng(data);
                    break;
            }

            int pictureIndex = workbook.AddPicture(data, pictureType);
            IClientAnchor anchor = workbook.GetCreationHelper().CreateClientAnchor();
            anchor.Col1 = 0;
            anchor.Row1 = 0;
            // Offsets are in EMU (9525 a pixel) in .xlsx; .xls counts 1/1024 of a cell and gets none.
            if (!isXls)
            {
                anchor.Dx1 = picture.Position.X * 9525;
                anchor.Dy1 = picture.Position.Y * 9525;
            }
            drawing.CreatePicture(anchor, pictureIndex).Resize();
        }

        private static byte[] ToPng(byte[] data)
        {
            using (MemoryStream input = new MemoryStream(data))
            using (Image image = Image.FromStream(input))
            using (MemoryStream output = new MemoryStream())
            {
                image.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }
    }

    /// <summary>
    /// The sheets of a workbook.
    /// </summary>
    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly List<ExcelWorksheet> _worksheets = new List<ExcelWorksheet>();

        /// <summary>
        /// Adds an empty sheet of that name at the end.
        /// </summary>
        public ExcelWorksheet Add(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (_worksheets.Any(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException(string.Format("A worksheet named '{0}' already exists.", name), "name");
            ExcelWorksheet worksheet = new ExcelWorksheet(name);
            _worksheets.Add(worksheet);
            return worksheet;
        }

        /// <summary>
        /// The sheet of that name, or null.
        /// </summary>
        public ExcelWorksheet this[string name]
        {
            get { return _worksheets.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Enumerates the sheets in order.
        /// </summary>
        public IEnumerator<ExcelWorksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A sheet: rows of cells, and pictures.
    /// </summary>
    public class ExcelWorksheet
    {
        private readonly ExcelRowCollection _rows = new ExcelRowCollection();
        private readonly ExcelPictureCollection _pictures = new ExcelPictureCollection();

        internal ExcelWorksheet(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Name of the sheet.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The rows; a row is created when first used.
        /// </summary>
        public ExcelRowCollection Rows
        {
            get { return _rows; }
        }

        /// <summary>
        /// The pictures of the sheet.
        /// </summary>
        public ExcelPictureCollection Pictures
        {
            get { return _pictures; }
        }
    }

    /// <summary>
    /// Rows of a sheet by zero-based index.
    /// </summary>
    public class ExcelRowCollection
    {
        internal readonly Dictionary<int, ExcelRow> Items = new Dictionary<int, ExcelRow>();

        /// <summary>
        /// The row at the zero-based index.
        /// </summary>
        public ExcelRow this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                ExcelRow row;
                if (!Items.TryGetValue(index, out row))
                {
                    row = new ExcelRow();
                    Items[index] = row;
                }
                return row;
            }
        }
    }

    /// <summary>
    /// A row of a sheet.
    /// </summary>
    public class ExcelRow
    {
        private readonly ExcelCellCollection _cells = new ExcelCellCollection();

        internal ExcelRow()
        {
        }

        /// <summary>
        /// The cells; a cell is created when first used.
        /// </summary>
        public ExcelCellCollection Cells
        {
            get { return _cells; }
        }
    }

    /// <summary>
    /// Cells of a row by zero-based column index.
    /// </summary>
    public class ExcelCellCollection
    {
        internal readonly Dictionary<int, ExcelCell> Items = new Dictionary<int, ExcelCell>();

        /// <summary>
        /// The cell at the zero-based column index.
        /// </summary>
        public ExcelCell this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                ExcelCell cell;
                if (!Items.TryGetValue(index, out cell))
                {
                    cell = new ExcelCell();
                    Items[index] = cell;
                }
                return cell;
            }
        }
    }

    /// <summary>
    /// A cell.
    /// </summary>
    public class ExcelCell
    {
        internal ExcelCell()
        {
        }

        /// <summary>
        /// The value: a number, text, bool or date (anything else is written as its text).
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Pictures of a sheet.
    /// </summary>
    public class ExcelPictureCollection
    {
        internal readonly List<ExcelPicture> Items = new List<ExcelPicture>();

        /// <summary>
        /// Adds the picture read from the stream (from its current position) at the rectangle's
        /// position, in pixels.
        /// </summary>
        public void Add(Stream imageStream, Rectangle position, ExcelPictureFormat imageFormat)
        {
            if (imageStream == null)
                throw new ArgumentNullException("imageStream");
            MemoryStream data = new MemoryStream();
            imageStream.CopyTo(data);
            Items.Add(new ExcelPicture { Data = data.ToArray(), Position = position, Format = imageFormat });
        }
    }

    internal class ExcelPicture
    {
        public byte[] Data;
        public Rectangle Position;
        public ExcelPictureFormat Format;
    }

    /// <summary>
    /// Formats of a picture's data.
    /// </summary>
    public enum ExcelPictureFormat
    {
        /// <summary>Bitmap.</summary>
        Bmp,
        /// <summary>Enhanced metafile.</summary>
        Emf,
        /// <summary>JPEG with Exif data.</summary>
        Exif,
        /// <summary>GIF.</summary>
        Gif,
        /// <summary>Icon.</summary>
        Ico,
        /// <summary>JPEG.</summary>
        Jpeg,
        /// <summary>PNG.</summary>
        Png,
        /// <summary>TIFF.</summary>
        Tiff,
        /// <summary>Windows metafile.</summary>
        Wmf,
    }
}
