/*
 * Handles the user actions of a folder tree: files and folders dropped from Windows, context-menu
 * commands that add documents, tasks, notes, bookmarks and subfolders, and changes of the current
 * node. Each command reads the MyFileSystemItem of the TreeListView's focused node and opens a
 * modal dialog. When the dialog succeeds, the command updates the tree in place or hands the work
 * to the enclosing ExplorerView or the MainWindow. Current-item changes are routed by _vm.Caller:
 * some callers restart a timer so that NodeChangedTimerTick does the expand and load work once,
 * while the others do it at once. Both paths read and then clear the shared FocusedNode and
 * UserNodeRefresh fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Breeze.Sharp;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.HitInfo;

using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Views;
using Nordetra.Views.Main;
using Nordetra.Views.Main.Explorer;
using Nordetra.Views.Main.TreeViewHelpers;
using Nordetra.Views.TaskDialogs;

using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for FolderHierarchyView.xaml
    /// </summary>
    public partial class FolderHierarchyView
    {
        #region "Methods"  
        #region "Methods-DragAndDrop"  
        /// <summary>
        /// Files and folders dropped from Windows on a folder of the explorer's tree are uploaded into it, a
        /// dropped folder with everything in it (SelectedNodePath: the path below the drop, which the server
        /// makes into subfolders).
        /// </summary>
        private void TreeList_OnDrop(object sender, DragEventArgs e)
        {
            // The drop point is hit-tested to get a row handle, and the node at that row must hold
            // a MyFileSystemItem.
            var item = TreeListView.GetNodeByRowHandle(TreeListView.CalcHitInfo(e.OriginalSource as DependencyObject).RowHandle)?.Content as MyFileSystemItem;
            // The drop is ignored if it falls off any row, lands on an item whose Id is below 1,
            // or carries no FileDrop data.
            if (item == null || item.Id < 1 || !e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            var windowsObjects = new List<Views.Main.WindowsObject>();
            foreach (var path in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                // parentLength is the length of the folder that contains the dropped path, and it
                // is used to cut every entry down to a path relative to that folder. For example,
                // dropping C:\a\b gives parentLength 4 ("C:\a"). The entry C:\a\b\c.txt then
                // becomes "\b\c.txt", and the trim turns it into "b\c.txt".
                var parentLength = Path.GetDirectoryName(path).Length;
                // A dropped folder contributes itself first through Prepend, followed by all
                // nested entries at every depth. A dropped file contributes only itself, and each
                // entry's kind is decided by checking whether it exists as a directory.
                foreach (var p in Directory.Exists(path) ? Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories).Prepend(path) : new[] { path })
                    windowsObjects.Add(new Views.Main.WindowsObject { Name = Path.GetFileName(p), NamePath = p, ObjectKind = Directory.Exists(p) ? "Folder" : "File", SelectedNodePath = p.Substring(parentLength).TrimStart('\\') });
            }
            // The upload is done by the nearest ExplorerView ancestor. If the view has no such
            // ancestor, the null-conditional call means the drop does nothing.
            LayoutTreeHelper.GetVisualParents(this).OfType<ExplorerView>().FirstOrDefault()?.UploadFiles(item.Id, windowsObjects.ToArray());
        }
        #endregion

        #region "Methods-RibbonAndContextMenu-Executers" 
        /// <summary>
        /// Lets the user pick a file and describe it in NewDocumentView for the focused folder,
        /// then asks the explorer to add the new document and go to it.
        /// </summary>
        private async void addFile_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {            
                var treeListNode = TreeListView.FocusedNode;
                if (treeListNode == null) return;
                MyFileSystemItem item = treeListNode.Content as MyFileSystemItem;

                string fileNamePath = string.Empty;

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                // ShowDialog returns a nullable bool, and the command continues only when it is
                // true.
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    fileNamePath = dlg.FileName;

                    var frm = new NewDocumentView(CompanyId, item.Id, fileNamePath, null, true);

                    if (frm.ShowDialog() == true)
                    {
                        var visualParents = LayoutTreeHelper.GetVisualParents(this).OfType<ExplorerView>();
                        // If no ExplorerView ancestor exists, indexing the empty list throws, and
                        // the catch below reports that error.
                        var explorerView = visualParents.ToList()[0] as ExplorerView;
                        await explorerView.AddComDocumentAndGoto(frm.ComDocumentId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so any failure, including failures from the awaited
                // explorer call, has to be shown here or it would be lost.
                string msg = ex.GetCustomMessage();
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Opens MaintainTaskDocumentView for the focused folder. On success, the new task is added
        /// to the explorer and then opened read-only in the main window.
        /// </summary>
        private async void addTaskFile_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var treeListNode = TreeListView.FocusedNode;
                if (treeListNode == null) return;
                MyFileSystemItem item = treeListNode.Content as MyFileSystemItem;

                var frm = new MaintainTaskDocumentView(this.CompanyId, item.Id, null, null);

                var result = frm.ShowDialog();
                if (result == true)
                {
                    long taskDocumentId = frm.ComTaskId;

                    var visualParents = LayoutTreeHelper.GetVisualParents(this).OfType<ExplorerView>();
                    var explorerView = visualParents.ToList()[0] as ExplorerView;
                    // The task id is passed to AddComDocumentAndGoto before the file is opened, so
                    // the explorer moves to the new entry first.
                    await explorerView.AddComDocumentAndGoto(frm.ComTaskId);

                    var mwin = (MainWindow)System.Windows.Application.Current.MainWindow;
                    await mwin.OpenFile(_vm.CompanyId, taskDocumentId, RequiredAccessTypesEnum.Readonly.ToString());
                }
            }
            catch (Exception ex)
            {
                string msg = ex.GetCustomMessage();
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// One handler serves three buttons, and the notice kind comes from the button's text. "Add
        /// Reminder" gives Reminder, "Add Notification" gives Notification, and any other text
        /// gives Note.
        /// </summary>
        private void addNote_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var treeListNode = TreeListView.FocusedNode;
            if (treeListNode == null) return;
            MyFileSystemItem item = (MyFileSystemItem)treeListNode.Content;
            var btn = (BarButtonItem)sender;
            NoticeTypeEnum type = NoticeTypeEnum.Note;
            if (btn.Content.ToString() == "Add Reminder")
                type = NoticeTypeEnum.Reminder;
            else if (btn.Content.ToString() == "Add Notification")
                type = NoticeTypeEnum.Notification;

            MaintainNoteView frm = new MaintainNoteView(CompanyId, 2, item.Id, type, item.ComFolder.NamePath);
            frm.ShowDialog();
            // The tree is updated only when the dialog reports the same folder and a created note
            // id.
            if (frm.ComFolderId == item.Id)
            {
                if (frm.ComNoteId != null)
                {

                    // A Notification sets neither flag; only reminders and notes mark the folder.
                    if (type == NoticeTypeEnum.Reminder) item.HasReminders = true;
                    if (type == NoticeTypeEnum.Note) item.HasNotes = true;

                    //In case when there is logical filter the row handle will be int.MinValue for not visible rows
                    int rowHandle = treeList.FindRowByValue("Id", item.Id);
                    if (rowHandle != int.MinValue)
                    {
                        // The flags are copied onto the row object found by Id, which may be a
                        // different instance from the focused node's content. RefreshRow then
                        // redraws the row.
                        var folderProp = treeList.GetRow(rowHandle) as MyFileSystemItem;
                        folderProp.HasNotes = item.HasNotes;
                        folderProp.HasReminders = item.HasReminders;

                        treeList.RefreshRow(rowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a bookmark (a ComFavourite) for the focused folder and saves the company's pending
        /// changes.
        /// </summary>
        private async void bookmark_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            ComFavourite bookMark = null;

            try
            {
                // The view is disabled and the wait indicator shown for the whole operation. The
                // finally block restores both, even when the early return inside the try is taken.
                this.IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;

                var treeListNode = TreeListView.FocusedNode;
                if (treeListNode == null) return;
                MyFileSystemItem item = (MyFileSystemItem)treeListNode.Content;

                bookMark = RepositoryCreator.NewComFolderBookmark(this.CompanyId, item.ComFolder.Id, item.ComFolder);

                SaveResult saveResult = await RepositoryContext.SaveChanges(this.CompanyId);
            }
            catch (Exception ex)
            {
                // A bookmark that is still in the Added state after a failure is detached, so it
                // leaves the entity manager and is not part of a later save.
                if (bookMark != null && bookMark.EntityAspect.EntityState == EntityState.Added)
                {
                    bookMark.EntityAspect.EntityState = EntityState.Detached;
                }
                string msg = ex.GetCustomMessage();
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                this.IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Looks up the bookmark for the focused folder on the server, marks it Deleted and saves.
        /// It then removes the node from the tree.
        /// </summary>
        private async void removebookmark_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            ComFavourite bookMark = null;

            var treeListNode = TreeListView.FocusedNode;
            if (treeListNode == null) return;

            try
            {
                this.IsEnabled = false;
                _vm.IsWaitIndicatorVisible = true;

                MyFileSystemItem item = (MyFileSystemItem)treeListNode.Content;

                bookMark = await RepositoryServer.GetBookMarkFolder_ByFolderId(this.CompanyId, item.ComFolder.Id);
                if (bookMark != null)
                {
                    bookMark.EntityAspect.EntityState = EntityState.Deleted;

                    var saveResult = RepositoryContext.SaveChanges(this.CompanyId);
                }
            }
            catch (Exception ex)
            {
                string msg = ex.GetCustomMessage();
                MessageBox.Show(msg, "Error");

                if (bookMark != null)
                {
                    bookMark.EntityAspect.EntityState = EntityState.Detached;
                }
            }
            finally
            {
                // This runs in finally, so the node is removed from its parent's children in every
                // case: on success, when no bookmark was found, and after an error.
                treeListNode.ParentNode.Nodes.Remove(treeListNode);

                this.IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Opens MaintainFolderView to create a child of the focused folder. It then shows the new
        /// folder under that node, either by re-expanding the node or by fetching the folder and
        /// adding a node for it.
        /// </summary>
        private async void addNode_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var treeListNode = TreeListView.FocusedNode;

            if (treeListNode == null)
                return;

            var item = (MyFileSystemItem)treeListNode.Content;

            MaintainFolderView frm = new MaintainFolderView(CompanyId, item.Id, null);

            if (frm.ShowDialog() == true)
            {
                // If a row with the new folder's Id is already in the tree, its node is removed so
                // the folder does not appear twice. A not-found result is int.MinValue.
                int rowHandle = treeList.FindRowByValue("Id", frm.comFolderId);

                if (rowHandle != int.MinValue)
                {
                    var dupTreeListNode = TreeListView.GetNodeByRowHandle(rowHandle);
                    if (dupTreeListNode != null)
                    {
                        dupTreeListNode.ParentNode.Nodes.Remove(dupTreeListNode);
                    }
                }

                // When the parent has no child nodes, it is collapsed, its Tag cleared and its
                // expand button hidden, then expanded again. This expands it afresh instead of
                // adding the child node here.
                if (treeListNode.Nodes.Count == 0)
                {
                    treeListNode.IsExpanded = false;
                    treeListNode.Tag = null;
                    treeListNode.IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.False;
                    treeListNode.IsExpanded = true;
                }
                else
                {

                    long childFolderId = frm.comFolderId;
                    try
                    {
                        // Otherwise the new folder is fetched from the server and appended, and a
                        // fetch failure is shown without changing the tree.
                        var childFolder = await Repository.RepositoryComFolder.FetchFolder(this.CompanyId, childFolderId);
                        AddChildFolderNode(treeListNode,childFolder);
                    }
                    catch (Exception ex)
                    {
                        string msg = ex.GetCustomMessage();
                        MessageBox.Show(msg, "Error");
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a ComFolder in a MyFileSystemItem and a TreeListNode with its icon, then appends
        /// the node under treeListNode. It expands the parent and moves focus to the new node.
        /// </summary>
        public void AddChildFolderNode(TreeListNode treeListNode,  ComFolder childFolder)
        {
            MyFileSystemItem t = new MyFileSystemItem(childFolder.Id, null, childFolder.ComIconId, childFolder.AllowedOperations,  childFolder.Name, childFolder.FolderKind, childFolder.ObjectState, false, childFolder);

                    var image = (ImageSource)null;
                    // For a dual-state icon, the closed bitmap is used, since the new node starts
                    // collapsed.
                    if (!childFolder.ComIcon.IsDualState)
                    {
                        image = childFolder.ComIcon.Bitmap;
                    }
                    else 
                    {
                        image = childFolder.ComIcon.BitmapClose;
                    }

                    TreeListNode d = new TreeListNode {Content = t, Image = image};

                    // A checkbox is enabled only when ObjectState is 1 and the folder kind is
                    // Task, ProcessType or AccessControlList.
                    d.IsCheckBoxEnabled = t.ObjectState == 1 && (t.FolderKind == (int) FolderKinds.Task || t.FolderKind == (int) FolderKinds.ProcessType || t.FolderKind == (int) FolderKinds.AccessControlList);

                    treeListNode.IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.False;

                    treeListNode.Nodes.Add(d);

                    treeListNode.IsExpanded = true;

                    this.TreeListView.FocusedNode = d;

                    // The new node's expand button is set to hidden only when the folder reports
                    // subfolders. Otherwise it keeps the node's default.
                    if (childFolder.SubFolders.Count > 0 || childFolder.HasFolders)
                    {
                        d.IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.False;
                    }
        }

        private void view_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs after the timer restarted in TreeList_OnCurrentItemChanged elapses. It expands or
        /// loads the current node, then tells the main window or the company permissions view which
        /// folder is current.
        /// </summary>
        private async void NodeChangedTimerTick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped first so that each burst of changes yields one tick.
                this._nodeChangedTimer.Stop();

                MyFileSystemItem item = this.treeList.CurrentItem as MyFileSystemItem;
                if (item == null) return;

                // If FocusedNode is set, a loaded node is expanded only when DoExpand allows it. A
                // node that is not fully loaded is reloaded through RefreshNode instead.
                if (FocusedNode != null)
                {
                    if (item.IsFullyLoaded)
                    {
                        TreeListView.FocusedNode.IsExpanded = DoExpand(TreeListView.FocusedNode, FocusedNode);
                    }
                    else
                    {
                        await RefreshNode(TreeListView.FocusedNode);
                    }
                }
                else
                {
                    if (item.IsFullyLoaded)
                    {
                        TreeListView.FocusedNode.IsExpanded = true;
                    }
                    else
                    {
                        await RefreshNode(TreeListView.FocusedNode);
                    }
                }

                // Both fields are cleared after each tick, so they affect only the next change.
                FocusedNode = null;
                UserNodeRefresh = false;

                if (_vm.Caller == "ExplorerView")
                {
                    //dont load root, its always loaded
                    if (item.FolderKind == -6) return;

                    long folderId = 1;
                    folderId = item.Id;

                    var mwin = System.Windows.Application.Current.MainWindow as MainWindow;

                    // The main window is told which folder is active, identified by the current
                    // item's Id.
                    await mwin.SetActiveFolder(_vm.CompanyId, folderId, null);
                }

                if (_vm.Caller == "Permissions")
                {
                    // Permission loading happens only when the visual root is a
                    // MaintainCompanyView and a user or group is set. A Type of "User" loads user
                    // permissions, and any other type loads group permissions, for this folder.
                    var frm = LayoutHelper.GetRoot(this);
                    if (frm is MaintainCompanyView)
                    {
                        MaintainCompanyView companyView = (MaintainCompanyView)frm;
                        if (_userGroupInfo != null)
                        {
                            if (_userGroupInfo.Type == "User")
                            {
                                await companyView._vm.SetCurrentUserPermission(_userGroupInfo, item.Id);
                            }
                            else
                            {
                                await companyView._vm.SetCurrentGroupPermission(_userGroupInfo, item.Id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ex.GetCustomMessage();
                MessageBox.Show(msg, "Error");
            }          
        }

        private void TreeList_OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Walks from childNode up through its ancestors. It returns false when parentNode is
        /// childNode itself or one of its ancestors, and true otherwise, including when childNode
        /// is null. For a node P with child C, DoExpand(P, C) is false and DoExpand(C, P) is true.
        /// </summary>
        private bool DoExpand(TreeListNode parentNode, TreeListNode childNode)
        {
            for (TreeListNode node = childNode; node != null; node = node.ParentNode)
            {
                if (node == parentNode)
                    return false;
            }
            return true;
        }

        private async void TreeList_OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (e.NewItem == null) return;

                EntityManager em = App.EntityManagerProvider.GetCompany(this.CompanyId);

                MyFileSystemItem fsOld = e.OldItem as MyFileSystemItem;
                if (fsOld != null)
                {
                    // Listeners get the previous item's Id before the new item is handled.
                    this.NewMessage?.Invoke(this, new Views.Main.MessageEventArgs("FolderHierarchy_NodeBecameOld", fsOld.Id));                   
                }

                if (this._vm.Caller == "ExplorerView" || this._vm.Caller == "Permissions" || this._vm.Caller == "FolderSelectorView")
                {
                    // Stopping and then starting the timer restarts its interval. When the current
                    // item changes quickly, only the last change produces a tick.
                    this._nodeChangedTimer.Stop();
                    this._nodeChangedTimer.Start();
                }
                else
                {
                    MyFileSystemItem item = e.NewItem as MyFileSystemItem;
                    if (item == null) return;

                    // Other callers are notified and handled at once, with no timer.
                    this.NewMessage?.Invoke(this, new Views.Main.MessageEventArgs("FolderHierarchy_NodeChangedTimerTick", item.Id));

                    // Expansion happens only while autoExpand is true. Because it is set back to
                    // true just after, a false value skips expansion for a single change.
                    if (autoExpand)
                    {
                        if (FocusedNode != null)
                        {
                            if (item.IsFullyLoaded)
                            {
                                TreeListView.FocusedNode.IsExpanded = DoExpand(TreeListView.FocusedNode, FocusedNode);
                            }
                            else
                            {
                                await RefreshNode(TreeListView.FocusedNode);
                            }
                        }
                        else
                        {
                            if (item.IsFullyLoaded)
                            {
                                TreeListView.FocusedNode.IsExpanded = true;
                            }
                            else
                            {
                                await RefreshNode(TreeListView.FocusedNode);
                            }
                        }
                    }

                    autoExpand = true;
                    FocusedNode = null;
                    UserNodeRefresh = false;
                }
            }
            catch (Exception ex)
            {
                string msg = ex.GetCustomMessage();
                MessageBox.Show(msg, "Error");
            }          
        }   

        /// <summary>
        /// Returns "" when no node is focused. Otherwise it returns the item's allowed operations,
        /// fetching them from the server the first time they are null and storing them on the item
        /// for later calls.
        /// </summary>
        public string GetAllowedOperationsForCurrentNode()
        {
            var focusedNode = this.TreeListView.FocusedNode;
            if (focusedNode == null) return "";

            MyFileSystemItem fs = focusedNode.Content as MyFileSystemItem;
            if (fs.AllowedOperations == null)
            {
                // Reading Result blocks the calling thread until the server call finishes. A
                // failure surfaces as an AggregateException from that read.
                var sortTask = Task.Run(() => RepositoryServer.GetAllowedOperations_ByFolderId(this._vm.CompanyId, fs.Id));
                fs.AllowedOperations = sortTask.Result;
            }

            return fs.AllowedOperations;
        }

        /// <summary>
        /// Walks upward from the node's parent, not from the node itself, and returns the first
        /// ancestor whose ObjectState is Live. It returns null if it reaches the root without one
        /// or meets an ancestor whose content is not a MyFileSystemItem.
        /// </summary>
        private TreeListNode GetLiveNode(TreeListNode treeListNode)
        {
            TreeListNode parentNode = treeListNode;
            while (parentNode.ParentNode != null)
            {
                parentNode = parentNode.ParentNode;
                MyFileSystemItem parentItem = parentNode.Content as MyFileSystemItem;
                if (parentItem == null) return null;
                if (parentItem.ObjectState == (int)ObjectStatesEnum.Live)
                {
                    return parentNode;
                }
            }

            return null;
        }
        #endregion
    }  
}
