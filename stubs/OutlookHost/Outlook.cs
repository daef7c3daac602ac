// Stand-in for Outlook itself: a mail store in memory with an Inbox and Sent Items, behind the interfaces of the
// Outlook interop stand-in. Outlook hands its objects to add-ins as COM objects, which add-ins release with
// Marshal.FinalReleaseComObject: Com.Wrap hands the same objects out as COM objects here too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Gives a .NET object to the add-in as a COM object: a small IUnknown of our own in front of the object's
    /// COM-callable wrapper, so the runtime builds a COM wrapper (__ComObject) for it, as it does for Outlook's objects.
    /// </summary>
    static class Com
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr ppv);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int RefFn(IntPtr self);
        static readonly QueryInterfaceFn queryInterface = QueryInterface;
        static readonly RefFn addRef = AddRef, release = Release;
        static readonly Guid IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        static IntPtr vtable;

        // Layout of our IUnknown: vtable, the object's IUnknown, reference count.
        static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
        {
            if (iid == IUnknown) { ppv = self; AddRef(self); return 0; }
            return Marshal.QueryInterface(Marshal.ReadIntPtr(self, IntPtr.Size), ref iid, out ppv);
        }
        static int AddRef(IntPtr self)
        {
            int n = Marshal.ReadInt32(self, 2 * IntPtr.Size) + 1;
            Marshal.WriteInt32(self, 2 * IntPtr.Size, n);
            return n;
        }
        static int Release(IntPtr self)
        {
            int n = Marshal.ReadInt32(self, 2 * IntPtr.Size) - 1;
            Marshal.WriteInt32(self, 2 * IntPtr.Size, n);
            if (n == 0)
            {
                Marshal.Release(Marshal.ReadIntPtr(self, IntPtr.Size));
                Marshal.FreeHGlobal(self);
            }
            return n;
        }

        public static T Wrap<T>(T o) where T : class
        {
            if (o == null) return null;
            if (vtable == IntPtr.Zero)
            {
                vtable = Marshal.AllocHGlobal(3 * IntPtr.Size);
                Marshal.WriteIntPtr(vtable, 0, Marshal.GetFunctionPointerForDelegate(queryInterface));
                Marshal.WriteIntPtr(vtable, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(addRef));
                Marshal.WriteIntPtr(vtable, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(release));
            }
            IntPtr self = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(self, 0, vtable);
            Marshal.WriteIntPtr(self, IntPtr.Size, Marshal.GetIUnknownForObject(o));
            Marshal.WriteInt32(self, 2 * IntPtr.Size, 1);
            object wrapper = Marshal.GetObjectForIUnknown(self);
            Release(self);
            return (T)wrapper;
        }
    }

    class OutlookApplication : Application
    {
        public readonly OutlookNameSpace Session = new OutlookNameSpace();
        public readonly OutlookExplorer Explorer = new OutlookExplorer();
        /// <summary>
        /// GetNamespace ignores Type and always returns the one session, while Outlook accepts only
        /// "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string Type) => Session;
        public object ActiveWindow() => Explorer;
        public Explorer ActiveExplorer() => Explorer;
        public Inspector ActiveInspector() => null;
        /// <summary>
        /// A fixed version string, unlike Outlook, which reports the version installed.
        /// </summary>
        public string Version => "16.0.0.0";
    }

    class OutlookNameSpace : NameSpace
    {
        public readonly OutlookFolder Inbox, SentItems;
        readonly OutlookCategories categories = new OutlookCategories();
        public OutlookNameSpace()
        {
            Inbox = new OutlookFolder("Inbox", this);
            SentItems = new OutlookFolder("Sent Items", this);
        }
        public Categories Categories => categories;
        /// <summary>
        /// Every folder type other than the Inbox gives Sent Items here, while Outlook returns the
        /// default folder of the type asked for.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) =>
            Com.Wrap<MAPIFolder>(FolderType == OlDefaultFolders.olFolderInbox ? Inbox : SentItems);
    }

    class OutlookCategories : Categories
    {
        readonly Dictionary<string, Category> names = new Dictionary<string, Category>(StringComparer.OrdinalIgnoreCase);
        public Category this[object Index] => names.TryGetValue(Index.ToString(), out var c) ? c : null;
        public Category Add(string Name, OlCategoryColor Color, OlCategoryShortcutKey ShortcutKey) => names[Name] = new OutlookCategory();
    }

    class OutlookCategory : Category { }

    class OutlookFolder : Folder
    {
        public readonly OutlookFolders SubFolders = new OutlookFolders();
        public readonly OutlookItems Contents = new OutlookItems();
        public readonly List<TableView> TableViews = new List<TableView>();
        public OutlookFolder(string name, object parent) { Name = name; Parent = parent; SubFolders.Owner = this; }
        public Folders Folders => SubFolders;
        public string Name { get; }
        public Views Views => new OutlookViews { Owner = this };
        public string EntryID { get; } = Guid.NewGuid().ToString("N");
        public Items Items => Contents;
        public object Parent { get; }
        public string Path => Parent is OutlookFolder p ? p.Path + "/" + Name : Name;
        public void Add(OutlookMail mail)
        {
            mail.Folder = this;
            Contents.Add(mail);
        }
    }

    class OutlookFolders : Folders
    {
        public OutlookFolder Owner;
        public readonly List<OutlookFolder> List = new List<OutlookFolder>();
        public MAPIFolder Add(string Name)
        {
            if (List.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("Cannot create the folder.");
            var folder = new OutlookFolder(Name, Owner);
            List.Add(folder);
            return folder;
        }
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    class OutlookItems : Items
    {
        public readonly List<OutlookMail> List = new List<OutlookMail>();
        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public void Add(OutlookMail mail)
        {
            List.Add(mail);
            ItemAdd?.Invoke(Com.Wrap<MailItem>(mail));
        }
    }

    class OutlookViews : Views
    {
        public OutlookFolder Owner;
        /// <summary>
        /// ViewType and SaveOption are ignored and every view is a table view, while Outlook makes
        /// a view of the given type.
        /// </summary>
        public View Add(string Name, OlViewType ViewType, OlViewSaveOption SaveOption)
        {
            var view = new OutlookTableView { Name = Name };
            Owner.TableViews.Add(view);
            return view;
        }
    }

    class OutlookTableView : TableView
    {
        public string Name;
        public readonly List<string> Columns = new List<string>();
        public ViewFields ViewFields => new OutlookViewFields { Owner = this };
        /// <summary>
        /// Save and Apply do nothing here, while Outlook stores the view and shows it in the
        /// explorer.
        /// </summary>
        public void Save() { }
        public void Apply() { }
    }

    class OutlookViewFields : ViewFields
    {
        public OutlookTableView Owner;
        public ViewField Insert(string PropertyName, int Index)
        {
            Owner.Columns.Insert(Index - 1, PropertyName);
            return new OutlookViewField();
        }
    }

    class OutlookViewField : ViewField { }

    class OutlookExplorer : Explorer
    {
        public readonly List<object> Selected = new List<object>();
        public readonly List<OutlookAttachment> SelectedAttachments = new List<OutlookAttachment>();
        // As in Outlook, each read gives the selection of that moment: a mail moved out of the Inbox, the folder shown,
        // is no longer in it.
        public Selection Selection => new OutlookSelection { Items = Selected.Where(m => ((OutlookMail)m).Folder.Path == "Inbox").ToList() };
        /// <summary>
        /// Every pane counts as visible here, while Outlook reports whether that pane is shown.
        /// </summary>
        public bool IsPaneVisible(OlPane Pane) => true;
        public AttachmentSelection AttachmentSelection => new OutlookAttachments { Items = SelectedAttachments };
    }

    class OutlookSelection : Selection
    {
        public List<object> Items;
        public int Count => Items.Count;
        public object this[object Index] => Com.Wrap(Items[Convert.ToInt32(Index) - 1]);
    }

    class OutlookAttachments : AttachmentSelection, Attachments
    {
        public List<OutlookAttachment> Items;
        public int Count => Items.Count;
        public Attachment this[object Index] => Com.Wrap<Attachment>(Items[Convert.ToInt32(Index) - 1]);
    }

    class OutlookAttachment : Attachment
    {
        public byte[] Content;
        public string FileName { get; set; }
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    /// <summary>
    /// A mail made from a text file: "Subject:" and "Attachment: &lt;file&gt;" lines, a blank line, the body.
    /// SaveAs writes it back in that form (a plain stand-in of an Outlook .msg file).
    /// </summary>
    class OutlookMail : MailItem
    {
        public string Body = "";
        public OutlookFolder Folder;
        public readonly List<OutlookAttachment> AttachmentList = new List<OutlookAttachment>();

        public static OutlookMail Read(string file)
        {
            var mail = new OutlookMail();
            var lines = File.ReadAllLines(file);
            int i = 0;
            for (; i < lines.Length && lines[i] != ""; i++)
            {
                int colon = lines[i].IndexOf(':');
                string name = lines[i].Substring(0, colon), value = lines[i].Substring(colon + 1).Trim();
                if (name == "Subject") mail.Subject = value;
                if (name == "Attachment")
                    mail.AttachmentList.Add(new OutlookAttachment { FileName = System.IO.Path.GetFileName(value), Content = File.ReadAllBytes(value) });
            }
            mail.Body = string.Join(Environment.NewLine, lines.Skip(i + 1));
            return mail;
        }

        public string Subject { get; set; }
        public string Categories { get; set; }
        public bool Saved;
        /// <summary>
        /// Save only sets a flag and stores nothing, unlike Outlook, which writes the item to its
        /// store.
        /// </summary>
        public void Save() => Saved = true;
        /// <summary>
        /// Type is ignored, so every format gets the same text.
        /// </summary>
        public void SaveAs(string Path, OlSaveAsType Type)
        {
            var text = "Subject: " + Subject + Environment.NewLine;
            foreach (var a in AttachmentList) text += "Attachment: " + a.FileName + Environment.NewLine;
            File.WriteAllText(Path, text + Environment.NewLine + Body);
        }
        public object Move(MAPIFolder DestFldr)
        {
            var to = (OutlookFolder)DestFldr;
            Folder.Contents.List.Remove(this);
            to.Contents.List.Add(this);
            Folder = to;
            return this;
        }
        public object Parent => Folder;
        public Attachments Attachments => new OutlookAttachments { Items = AttachmentList };
        /// <summary>
        /// Printing always fails here, while Outlook prints to the default printer.
        /// </summary>
        public void PrintOut() => throw new COMException("No printer.");
    }
}
