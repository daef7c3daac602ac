// Stand-in for DevExpress.Spreadsheet (DevExpress.Spreadsheet.Core): workbook, worksheets, ranges and cells with
// values, fonts, fills and number formats, saved and loaded as .xlsx through ClosedXML. Row and column indexes
// are 0-based as in the vendor API.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public class Workbook : IDisposable
    {
        XLWorkbook _book = new XLWorkbook();

        public Workbook()
        {
            _book.AddWorksheet("Sheet1");
            Worksheets = new WorksheetCollection(this);
        }

        internal XLWorkbook Book => _book;

        public WorksheetCollection Worksheets { get; }

        /// <summary>
        /// ClosedXML writes only the .xlsx format whatever the extension, while the vendor workbook
        /// picks the format from the file name.
        /// </summary>
        public void SaveDocument(string fileName) => _book.SaveAs(fileName);

        /// <summary>
        /// Only .xlsx files that ClosedXML can open load here; the vendor workbook also loads .xls
        /// and .csv.
        /// </summary>
        public void LoadDocument(string fileName)
        {
            _book.Dispose();
            _book = new XLWorkbook(fileName);
        }

        public void Dispose() => _book.Dispose();
    }

    public class WorksheetCollection
    {
        readonly Workbook _workbook;
        internal WorksheetCollection(Workbook workbook) { _workbook = workbook; }

        public Worksheet this[int index] => new Worksheet(_workbook.Book.Worksheet(index + 1));
        public Worksheet this[string name] => new Worksheet(_workbook.Book.Worksheet(name));
        public int Count => _workbook.Book.Worksheets.Count;

        public Worksheet ActiveWorksheet
        {
            get => new Worksheet(_workbook.Book.Worksheets.FirstOrDefault(w => w.TabActive) ?? _workbook.Book.Worksheet(1));
            set
            {
                foreach (var w in _workbook.Book.Worksheets) w.TabActive = false;
                value.Sheet.SetTabActive();
            }
        }

        public Worksheet Add(string name) => new Worksheet(_workbook.Book.AddWorksheet(name));
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet Sheet;
        internal Worksheet(IXLWorksheet sheet) { Sheet = sheet; }

        public string Name => Sheet.Name;
        public RangeIndexer Range => new RangeIndexer(this);
        public CellIndexer Cells => new CellIndexer(this);
        public LineCollection Columns => new LineCollection(() => (Sheet.LastColumnUsed()?.ColumnNumber() ?? 0) - 1);
        public LineCollection Rows => new LineCollection(() => (Sheet.LastRowUsed()?.RowNumber() ?? 0) - 1);
    }

    public class LineCollection
    {
        readonly Func<int> _lastUsed;
        internal LineCollection(Func<int> lastUsed) { _lastUsed = lastUsed; }
        /// <summary>The 0-based index of the last used column or row, -1 when none is used.</summary>
        public int LastUsedIndex => _lastUsed();
    }

    public class RangeIndexer
    {
        readonly Worksheet _sheet;
        internal RangeIndexer(Worksheet sheet) { _sheet = sheet; }

        /// <summary>"A1:B2", "A1" or whole columns "K:L".</summary>
        public CellRange this[string reference]
        {
            get
            {
                reference = reference.Replace(" ", "");
                if (Regex.IsMatch(reference, @"^[A-Za-z]+:[A-Za-z]+$")) return new CellRange(_sheet.Sheet.Columns(reference));
                if (Regex.IsMatch(reference, @"^\d+:\d+$")) return new CellRange(_sheet.Sheet.Rows(reference));
                return new CellRange(_sheet.Sheet.Range(reference));
            }
        }
    }

    public class CellIndexer
    {
        readonly Worksheet _sheet;
        internal CellIndexer(Worksheet sheet) { _sheet = sheet; }

        public Cell this[int rowIndex, int columnIndex] => new Cell(_sheet.Sheet.Cell(rowIndex + 1, columnIndex + 1));
        public Cell this[string reference] => new Cell(_sheet.Sheet.Cell(reference.Replace(" ", "")));
    }

    public class CellRange
    {
        readonly IXLRangeBase _range;
        readonly IXLStyle _style;
        readonly Action<object> _setValue;

        internal CellRange(IXLRange range) : this(range, range.Style, v => range.Value = v) { }
        internal CellRange(IXLColumns columns) : this(null, columns.Style, v => { foreach (var c in columns) c.Cells().Value = v; }) { }
        internal CellRange(IXLRows rows) : this(null, rows.Style, v => { foreach (var r in rows) r.Cells().Value = v; }) { }

        CellRange(IXLRangeBase range, IXLStyle style, Action<object> setValue)
        {
            _range = range;
            _style = style;
            _setValue = setValue;
            Font = new SpreadsheetFont(style.Font);
        }

        /// <summary>The value of the first cell; setting it sets every cell of the range.</summary>
        public virtual CellValue Value
        {
            // For whole-column or whole-row references no range is kept, so the value reads as
            // empty. The vendor range gives its top-left cell's value.
            get => new CellValue(_range?.FirstCell());
            set => _setValue(value?.Raw);
        }

        public SpreadsheetFont Font { get; }

        public System.Drawing.Color FillColor
        {
            get => _style.Fill.BackgroundColor.Color;
            set => _style.Fill.BackgroundColor = XLColor.FromColor(value);
        }

        public string NumberFormat
        {
            get => _style.NumberFormat.Format;
            set => _style.NumberFormat.Format = value;
        }
    }

    public class Cell : CellRange
    {
        readonly IXLCell _cell;
        internal Cell(IXLCell cell) : base(cell.AsRange()) { _cell = cell; }

        public override CellValue Value
        {
            get => new CellValue(_cell);
            set => _cell.Value = value?.Raw;
        }

        /// <summary>The cell's value as formatted for display.</summary>
        public string DisplayText => _cell.GetFormattedString();

        public void SetValueFromText(string text) => _cell.Value = text;

        public int RowIndex => _cell.Address.RowNumber - 1;
        public int ColumnIndex => _cell.Address.ColumnNumber - 1;
    }

    public class SpreadsheetFont
    {
        readonly IXLFont _font;
        internal SpreadsheetFont(IXLFont font) { _font = font; }

        public bool Bold { get => _font.Bold; set => _font.Bold = value; }
        public bool Italic { get => _font.Italic; set => _font.Italic = value; }
        public double Size { get => _font.FontSize; set => _font.FontSize = value; }
        public string Name { get => _font.FontName; set => _font.FontName = value; }
        public System.Drawing.Color Color { get => _font.FontColor.Color; set => _font.FontColor = XLColor.FromColor(value); }
    }

    /// <summary>A cell value: text, number, date or boolean; assignable from those types.</summary>
    public class CellValue
    {
        internal readonly object Raw;

        internal CellValue(IXLCell cell) { Raw = cell == null || cell.IsEmpty() ? null : cell.Value; }
        CellValue(object raw) { Raw = raw; }

        public bool IsEmpty => Raw == null || Raw is string s && s.Length == 0;
        public bool IsText => Raw is string;
        public bool IsNumeric => Raw is double || Raw is int || Raw is long || Raw is decimal;
        public bool IsDateTime => Raw is DateTime;

        /// <summary>The value as text (numbers and dates in the invariant culture; empty for an empty cell).</summary>
        public string TextValue => Raw == null ? null : Raw is string s ? s : Convert.ToString(Raw, CultureInfo.InvariantCulture);
        public double NumericValue => Raw == null ? 0 : Convert.ToDouble(Raw, CultureInfo.InvariantCulture);
        public bool BooleanValue => Raw is bool b && b;

        public DateTime DateTimeValue
        {
            get
            {
                switch (Raw)
                {
                    case DateTime d: return d;
                    case double o: return DateTime.FromOADate(o);
                    case string s when DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d): return d;
                    default: return DateTime.MinValue;
                }
            }
        }

        public override string ToString() => TextValue ?? "";

        public static implicit operator CellValue(string value) => new CellValue(value);
        public static implicit operator CellValue(int value) => new CellValue((double)value);
        public static implicit operator CellValue(long value) => new CellValue((double)value);
        public static implicit operator CellValue(double value) => new CellValue(value);
        public static implicit operator CellValue(decimal value) => new CellValue((double)value);
        public static implicit operator CellValue(bool value) => new CellValue(value);
        public static implicit operator CellValue(DateTime value) => new CellValue(value);
    }
}

namespace DevExpress.XtraSpreadsheet
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}
