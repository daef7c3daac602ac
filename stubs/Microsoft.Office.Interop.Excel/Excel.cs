// Stand-in for Microsoft.Office.Interop.Excel: the interfaces of Excel's object model that the add-in calls.
// No host here plays Excel; the add-in only tells Excel apart from Outlook by them.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlExclusive }

    public enum XlFileFormat
    {
        /// <summary>
        /// These members count up from 0 here, unlike Excel, where each format has a fixed code
        /// (xlOpenXMLWorkbook is 51, xlCSV is 6), so stored numbers won't match.
        /// </summary>
        xlOpenXMLWorkbook, xlOpenXMLWorkbookMacroEnabled, xlExcel12, xlExcel8, xlExcel7, xlWebArchive, xlHtml,
        xlTemplate8, xlCurrentPlatformText, xlTextMac, xlTextMSDOS, xlUnicodeText, xlCSV, xlCSVMac, xlCSVMSDOS,
        xlTextPrinter, xlDIF, xlSYLK
    }

    [ComImport, Guid("cc15691a-303b-4f02-8eb1-72388c3e5765"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        Workbook ActiveWorkbook { get; }
        string Version { get; }
        XlFileFormat DefaultSaveFormat { get; }
    }

    [ComImport, Guid("8865bc9c-1635-43ed-ba55-fce96e4268a2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Workbook
    {
        string FullName { get; }
        string Name { get; }
        string Path { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
        void PrintOut(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile,
            object Collate, object PrToFileName);
    }
}
