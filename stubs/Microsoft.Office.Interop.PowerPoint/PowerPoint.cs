// Stand-in for Microsoft.Office.Interop.PowerPoint: the interfaces of PowerPoint's object model that the add-in
// calls. No host here plays PowerPoint; the add-in only tells PowerPoint apart from Outlook by them.
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType { ppSaveAsDefault }

    [ComImport, Guid("50cd3b42-e86a-4845-9f77-47053cc2e56d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        Presentation ActivePresentation { get; }
        string Version { get; }
    }

    [ComImport, Guid("bb795df7-4010-4d46-9c07-859c6030a33e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Presentation
    {
        string Name { get; }
        void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts);
        void Close();
        PrintOptions PrintOptions { get; }
        void PrintOut(int From, int To, string PrintToFile, int Copies, MsoTriState Collate);
    }

    [ComImport, Guid("a61be18c-d104-4f9a-ad12-a1fcca7299b4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PrintOptions
    {
        string ActivePrinter { get; set; }
    }
}
