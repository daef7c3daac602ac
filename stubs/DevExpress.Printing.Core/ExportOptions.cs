// Stand-in for DevExpress.XtraPrinting export options (DevExpress.Printing.Core): the options the client passes to
// the grid's ExportTo* methods.
namespace DevExpress.XtraPrinting
{
    public enum TextExportMode { Value, Text }

    public abstract class ExportOptionsBase { }

    public class CsvExportOptions : ExportOptionsBase
    {
        public bool SkipEmptyColumns { get; set; } = true;
        public bool SkipEmptyRows { get; set; } = true;
        public string Separator { get; set; } = ",";
        public TextExportMode TextExportMode { get; set; } = TextExportMode.Text;
    }

    public class XlsExportOptions : ExportOptionsBase
    {
        public TextExportMode TextExportMode { get; set; } = TextExportMode.Value;
        public string SheetName { get; set; } = "Sheet";
    }

    public class XlsxExportOptions : XlsExportOptions { }

    public class XlsxExportOptionsEx : XlsxExportOptions { }

    public class XlsExportOptionsEx : XlsExportOptions { }

    public class PdfExportOptions : ExportOptionsBase { }
}
