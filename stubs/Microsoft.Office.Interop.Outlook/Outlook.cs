// Stand-in for Microsoft.Office.Interop.Outlook: the interfaces of Outlook's object model that the add-in calls.
// They are COM interfaces: stubs/OutlookHost implements them and hands some objects out as COM objects, as Outlook does.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Members count from 0 here, unlike Outlook, where olFolderSentMail is 5 and olFolderInbox is
    /// 6, so a number cast to this enum picks another folder.
    /// </summary>
    public enum OlDefaultFolders { olFolderInbox, olFolderSentMail }
    /// <summary>
    /// olMSG is 0 here, unlike Outlook, where it is 3.
    /// </summary>
    public enum OlSaveAsType { olMSG }
    public enum OlCategoryColor { olCategoryColorBlue }
    public enum OlCategoryShortcutKey { olCategoryShortcutKeyNone }
    public enum OlViewType { olTableView }
    public enum OlViewSaveOption { olViewSaveOptionThisFolderEveryone }
    public enum OlPane { olPreview }

    /// <summary>
    /// This GUID belongs to this code, not to Outlook's Application interface. An object from a
    /// real Outlook would fail the cast to this type, and the same holds for each interface below.
    /// </summary>
    [ComImport, Guid("df2d7428-d01a-4234-b2b6-0de032028749"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        NameSpace GetNamespace(string Type);
        object ActiveWindow();
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        string Version { get; }
    }

    [ComImport, Guid("4cc1771c-0822-446f-8a1b-4947e93ad26e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface NameSpace
    {
        Categories Categories { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    [ComImport, Guid("89178818-b6cc-45b8-a4e8-3b2b074bff08"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Categories
    {
        /// <summary>The category of that name, or null.</summary>
        Category this[object Index] { get; }
        Category Add(string Name, OlCategoryColor Color, OlCategoryShortcutKey ShortcutKey);
    }

    [ComImport, Guid("d5de685e-d3b8-452d-8bed-e749122b818a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Category
    {
    }

    [ComImport, Guid("7f0987bd-37e6-4457-88c3-7dbf8fe3b45f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MAPIFolder
    {
        Folders Folders { get; }
        string Name { get; }
        Views Views { get; }
        string EntryID { get; }
        Items Items { get; }
        /// <summary>The parent folder, or the store (no folder) above the top folders.</summary>
        object Parent { get; }
    }

    [ComImport, Guid("12a32630-a5a9-4838-b971-901ca0914472"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Folder : MAPIFolder
    {
    }

    [ComImport, Guid("ceded20d-9ecd-4729-b4ea-5779f437c922"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Folders : IEnumerable
    {
        /// <summary>
        /// Outlook's Folders.Add also takes an optional folder type, but this one takes only the
        /// name.
        /// </summary>
        MAPIFolder Add(string Name);
    }

    [ComImport, Guid("4729b24e-b215-4cd5-a4bf-4d12af55e746"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Views
    {
        View Add(string Name, OlViewType ViewType, OlViewSaveOption SaveOption);
    }

    [ComImport, Guid("df547eb3-bc88-472e-90e7-af912b1b4ae8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface View
    {
    }

    [ComImport, Guid("86d023da-8691-4061-bd8e-821f398f35d7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface TableView : View
    {
        ViewFields ViewFields { get; }
        void Save();
        void Apply();
    }

    [ComImport, Guid("c585b70f-352f-4349-bd97-d30cae4a2cef"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ViewFields
    {
        ViewField Insert(string PropertyName, int Index);
    }

    [ComImport, Guid("cf5dc323-6724-452d-af70-920fbf2eaa41"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ViewField
    {
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    [ComImport, Guid("22427159-1baa-47d1-8320-92ce737dc07b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Items : ItemsEvents_Event
    {
    }

    [ComImport, Guid("36273c87-d1c5-40e8-b331-dfe495ade64a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Explorer
    {
        Selection Selection { get; }
        bool IsPaneVisible(OlPane Pane);
        AttachmentSelection AttachmentSelection { get; }
    }

    [ComImport, Guid("0c14c288-0791-4428-b3c1-bed4cae936f5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Inspector
    {
        object CurrentItem { get; }
        AttachmentSelection AttachmentSelection { get; }
    }

    [ComImport, Guid("36b4f2b6-a10b-4298-8bc7-98a3989eda67"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Selection
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    [ComImport, Guid("a4368c8e-dc47-48f7-bc0b-96154a43cfe4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface AttachmentSelection
    {
        int Count { get; }
        Attachment this[object Index] { get; }
    }

    [ComImport, Guid("59b3a493-b999-4723-8ad1-a77f6d167f64"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachments
    {
        int Count { get; }
        Attachment this[object Index] { get; }
    }

    [ComImport, Guid("56e97bb2-2b06-43ef-8c0e-6cb5e381ded7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachment
    {
        string FileName { get; }
        void SaveAsFile(string Path);
    }

    [ComImport, Guid("d630845f-bb2e-4072-9b0a-7267ccb7da31"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MailItem
    {
        string Subject { get; }
        string Categories { get; set; }
        void Save();
        /// <summary>
        /// Type is a required OlSaveAsType here, unlike Outlook's interop, where it is an optional
        /// object argument. The SaveAs of each item type below has the same form.
        /// </summary>
        void SaveAs(string Path, OlSaveAsType Type);
        object Move(MAPIFolder DestFldr);
        object Parent { get; }
        Attachments Attachments { get; }
        void PrintOut();
    }

    [ComImport, Guid("770e48d6-fb16-4fad-8e67-4fc541eb8e3a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ContactItem
    {
        string FullName { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("5e7dfc93-f006-4351-bacc-be6447d73b80"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PostItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
    }

    [ComImport, Guid("7666e1a2-e587-4946-9dd2-d3728fe90a97"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ReportItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("349b0a94-743b-4b26-9006-a72cf20678bd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface TaskItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("bf043c6d-e230-45d8-a6e4-6f2bad5b2afa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface AppointmentItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("4942aee8-3134-4f6c-8ac7-bc290e287566"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface NoteItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("ca5bac25-1cbd-40fc-bfad-9723c541209c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface JournalItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("3abde01d-5092-41e4-a933-7e2155d18cb9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MeetingItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("49cf42f7-6de7-4a17-9f9d-d903c4168833"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DistListItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }

    [ComImport, Guid("825cafe8-2d41-4fbd-9723-ea375baeb4ea"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DocumentItem
    {
        string Subject { get; }
        void SaveAs(string Path, OlSaveAsType Type);
        void PrintOut();
    }
}
