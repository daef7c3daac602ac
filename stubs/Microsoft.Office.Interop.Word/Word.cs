// Stand-in for Microsoft.Office.Interop.Word: the interfaces of Word's object model that the add-in calls.
// No host here plays Word; the add-in only tells Word apart from Outlook by them.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdDocumentType { wdTypeDocument, wdTypeTemplate }

    [ComImport, Guid("1ec7f045-9166-4a75-894b-e45c22f9d56b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        Document ActiveDocument { get; }
        string Version { get; }
        string DefaultSaveFormat { get; }
        object WordBasic { get; }
    }

    [ComImport, Guid("c8535aae-ffc5-4cc3-ae71-ca63fa34e83d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Document
    {
        string FullName { get; }
        string Name { get; }
        string Path { get; }
        WdDocumentType Type { get; }
        /// <summary>
        /// Parameters here are named A1 to A16 and all are required, unlike Word, where they carry
        /// names such as FileName and FileFormat and are optional.
        /// </summary>
        void SaveAs(ref object A1, ref object A2, ref object A3, ref object A4, ref object A5, ref object A6, ref object A7, ref object A8, ref object A9, ref object A10, ref object A11, ref object A12, ref object A13, ref object A14, ref object A15, ref object A16);
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
        void PrintOut(ref object A1, ref object A2, ref object A3, ref object A4, ref object A5, ref object A6, ref object A7, ref object A8, ref object A9, ref object A10, ref object A11, ref object A12, ref object A13, ref object A14, ref object A15, ref object A16, ref object A17, ref object A18);
    }
}
