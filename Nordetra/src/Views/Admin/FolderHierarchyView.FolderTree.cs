/*
 * Builds and navigates a company's folder tree in a DevExpress tree list, loading folders only
 * when needed, and uploads files and folders into it. The constructor sets up a view model, a
 * FileSystemHelper for the signed-in user and a 300 ms node-change timer. InitRootFolders fills
 * the top level, and RefreshNode loads one node's children on demand. GotoFolder and QuickFind
 * reuse RefreshNode to open the path down to a folder, and the optional UserGroupInfo decides
 * whose rights the folder queries use. UploadFiles posts each dropped object to the web API in
 * turn, and ReleaseResources stops the timer and empties the tree.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Nordetra.Services;
using Nordetra.ViewModels;
using DevExpress;
using DevExpress.Xpf;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using Nordetra.Repository;
using Nordetra.Models.Master;
using DevExpress.Xpf.Grid.TreeList;
using Nordetra.Views.Main;
using IOPath = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using Nordetra.Helpers;
using Nordetra.Views.Main.TreeViewHelpers;
using Nordetra.Models;

using DevExpress.Xpf.Editors; 
using DevExpress.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using Newtonsoft.Json;
using Nordetra.Models.Company;


namespace Nordetra.Views.Admin
{
    /// <summary>
    /// Interaction logic for FolderHierarchyView.xaml
    /// </summary>
    public partial class FolderHierarchyView : UserControl
    {
        #region Folder tree related methods

        /// <summary>
        /// Created in the constructor from the company id, caller and object state; it holds
        /// Caller, CompanyId, ConsolidatedObjectState and the wait indicator flag that the async
        /// methods switch on and off.
        /// </summary>
        public readonly FolderHierarchyViewModel _vm;
        /// <summary>
        /// Runs the folder queries for the company as the signed-in user sees it; InitRootFolders,
        /// RefreshNode and GotoFolder load through it.
        /// </summary>
        private readonly FileSystemHelper _helper;
        /// <summary>
        /// A 300 ms timer whose Tick handler is attached in the constructor and detached, with the
        /// timer stopped, in ReleaseResources.
        /// </summary>
        private DispatcherTimer _nodeChangedTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        private UserGroupInfo _userGroupInfo;

        /// <summary>The node a navigation is heading for; while set, its ancestors are not collapsed.</summary>
        private TreeListNode FocusedNode;
        private bool UserNodeRefresh;
        private bool autoExpand = true;
        /// <summary>
        /// Names reported as already present in the target folder. UploadFiles empties this and the
        /// flag below before its first request, and after the last one shows the list only if the
        /// flag is set.
        /// </summary>
        private string duplicateFileList = "";
        private bool flagShowDuplicateMessage;

        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// A folder tree of the company. caller says who hosts it ("ExplorerView", "Permissions",
        /// "FolderSelectorView" or "NewDocumentView"); only the explorer gets the add and bookmark
        /// tool bar. Children of a folder are loaded when it is first selected.
        /// </summary>
        public FolderHierarchyView(long companyId, string caller, ObjectStatesEnum consolidatedObjectState)
        {
            InitializeComponent();
            _vm = new FolderHierarchyViewModel(companyId, caller, consolidatedObjectState);
            DataContext = _vm;
            // The user record comes from the local repository by the token's user name and is
            // given to the helper, so folder loading follows that user's rights.
            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            _helper = new FileSystemHelper(companyId, loggedInUser);
            _nodeChangedTimer.Tick += NodeChangedTimerTick;
            // Only the explorer host shows the folder tool bar and accepts drops onto the tree;
            // the other hosts get neither.
            ElementFolderToolBar.Visibility = caller == "ExplorerView" ? Visibility.Visible : Visibility.Collapsed;
            treeList.AllowDrop = caller == "ExplorerView";
        }

        public long CompanyId => _vm.CompanyId;

        public ObjectStatesEnum ConsolidatedObjectState
        {
            get { return _vm.ConsolidatedObjectState; }
            set { _vm.ConsolidatedObjectState = value; }
        }

        /// <summary>
        /// Null when no node is focused or the focused node holds something other than a
        /// MyFileSystemItem; CurrentFolderId and CurrentFolderIdPath pass that null on.
        /// </summary>
        private MyFileSystemItem CurrentItem => TreeListView.FocusedNode?.Content as MyFileSystemItem;

        public long? CurrentFolderId => CurrentItem?.Id;

        public string CurrentFolderIdPath => CurrentItem?.ComFolder?.IdPath;

        /// <summary>The user or group whose rights the tree shows (permissions tab); null for the signed-in user.</summary>
        public UserGroupInfo UserGroupInfo
        {
            get { return _userGroupInfo; }
            set { _userGroupInfo = value; }
        }

        /// <summary>
        /// Empty strings stand for no chosen user or group; both values go to GetDirectories and
        /// QuickFindComFolder to pick whose rights apply.
        /// </summary>
        private string GroupUserSid => _userGroupInfo?.Id ?? "";
        private string UserType => _userGroupInfo?.Type ?? "";

        /// <summary>
        /// Makes a collapsed node without children. Its expand arrow comes from folder.HasFolders
        /// alone, so RefreshNode fetches the real children later. A dual-state icon starts with its
        /// closed bitmap.
        /// </summary>
        private TreeListNode NewNode(ComFolder folder)
        {
            var item = new MyFileSystemItem(folder.Id, null, folder.ComIconId, folder.AllowedOperations, folder.Name,
                folder.FolderKind, folder.ObjectState, false, folder);
            var icon = folder.ComIcon;
            var node = new TreeListNode
            {
                Content = item,
                Image = icon == null ? null : (icon.IsDualState ? icon.BitmapClose : icon.Bitmap),
                IsCheckBoxEnabled = false,
                IsExpandButtonVisible = folder.HasFolders ? DefaultBoolean.True : DefaultBoolean.False
            };
            return node;
        }

        /// <summary>
        /// Shows the root folders the user may see and, in the explorer's tree, after them the static folders
        /// (ComStaticFoldersEnum ids, IconsEnum icons of the same name): the bookmarked folders, the recent and the
        /// locked documents, which the explorer lists for these ids.
        /// </summary>
        public async void InitRootFolders()
        {
            try
            {
                _vm.IsWaitIndicatorVisible = true;
                // Cleared first so a second call rebuilds the top level instead of adding the
                // roots twice.
                TreeListView.Nodes.Clear();
                foreach (var folder in await _helper.GetRootFolders())
                {
                    TreeListView.Nodes.Add(NewNode(folder));
                }
                // Returning here still runs the finally block, so the wait indicator is switched
                // off for non-explorer hosts too.
                if (_vm.Caller != "ExplorerView")
                    return;
                foreach (var id in new[] { ComStaticFoldersEnum.Favourites, ComStaticFoldersEnum.RecentDocuments, ComStaticFoldersEnum.LockedDocuments })
                {
                    // The icon id is found by name, so Favourites maps to IconsEnum.Favourites;
                    // Enum.Parse throws if IconsEnum has no member of that name, and the catch
                    // below reports it.
                    var icon = (long)(IconsEnum)Enum.Parse(typeof(IconsEnum), id.ToString());
                    // Static nodes carry no ComFolder and a Live state; only Favourites gets an
                    // expand arrow, since RefreshNode gives the others no children.
                    TreeListView.Nodes.Add(new TreeListNode
                    {
                        Content = new MyFileSystemItem((long)id, null, icon, null, id.ToString(), 0, (int)ObjectStatesEnum.Live, false, null),
                        Image = RepositoryLocal.GetComIconById(CompanyId, icon)?.Bitmap,
                        IsCheckBoxEnabled = false,
                        IsExpandButtonVisible = id == ComStaticFoldersEnum.Favourites ? DefaultBoolean.True : DefaultBoolean.False
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetCustomMessage(), "Error");
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Loads the subfolders of the node again (in the chosen object states) and expands it; the favourites node
        /// loads the bookmarked folders, the other static folders have none.
        /// </summary>
        public async Task<bool> RefreshNode(TreeListNode node)
        {
            var item = node?.Content as MyFileSystemItem;
            if (item == null)
                return false;
            // There are three sources. The Favourites id loads bookmarks from the repository, and
            // any other negative id yields an empty array. A real folder asks the helper for its
            // subfolders, filtered by ConsolidatedObjectState and the chosen user or group.
            // Exceptions are not caught here and reach the caller.
            var children = item.Id == (long)ComStaticFoldersEnum.Favourites ? (await RepositoryComFolder.GetFavourites(CompanyId)).ToArray()
                : item.Id < 0 ? new ComFolder[0] : await _helper.GetDirectories(item.ComFolder, item.Id, ConsolidatedObjectState, GroupUserSid, UserType);
            node.Nodes.Clear();
            // Old children are dropped before the fresh list is added. A child with the parent's
            // own id is skipped so a folder never appears inside itself, and the rest are ordered
            // by name.
            foreach (var child in children.Where(p => p.Id != item.Id).OrderBy(p => p.Name))
            {
                node.Nodes.Add(NewNode(child));
            }
            // Both marks record that the node's children are loaded; GotoFolder reads
            // IsFullyLoaded to avoid reloading a node it passes through.
            item.IsFullyLoaded = true;
            node.Tag = true;
            // An empty result hides the arrow, so a folder whose HasFolders was true but which
            // returns no visible subfolders stops offering expansion.
            node.IsExpandButtonVisible = node.Nodes.Count > 0 ? DefaultBoolean.True : DefaultBoolean.False;
            node.IsExpanded = true;
            return true;
        }

        /// <summary>Reloads the selected folder's children, after the object states changed.</summary>
        public async void ReloadNode()
        {
            try
            {
                // With nothing focused, the first top-level node is reloaded; an empty tree does
                // nothing.
                var node = TreeListView.FocusedNode ?? TreeListView.Nodes.FirstOrDefault();
                if (node != null)
                    await RefreshNode(node);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetCustomMessage(), "Error");
            }
        }

        /// <summary>
        /// Opens the tree down to the folder, loading each folder on its path (IdPath "1\5\9\"),
        /// and selects it when select is true.
        /// </summary>
        public async Task<bool> GotoFolder(long comFolderId, bool select)
        {
            if (comFolderId <= 0)
                return false;
            var folder = await _helper.GetFolder(comFolderId);
            if (folder == null)
                return false;
            // For IdPath "1\5\9\" the trailing separator is trimmed and the split gives [1, 5, 9];
            // a segment that is not a number makes long.Parse throw to the caller.
            var ids = folder.IdPath.TrimEnd('\\').Split('\\').Select(long.Parse).ToList();
            var nodes = TreeListView.Nodes;
            TreeListNode node = null;
            foreach (var id in ids)
            {
                // Each id is searched only among the children of the previous match, starting with
                // the top-level nodes.
                var next = nodes.FirstOrDefault(n => (n.Content as MyFileSystemItem)?.Id == id);
                if (next == null)
                {
                    // Ids before the first visible root are skipped. For [1, 5, 9] with a root
                    // node only for 5, id 1 is passed over and 5 is then found at the top level,
                    // because nodes still points there.
                    if (node == null)
                        continue;
                    // A matched parent may hold stale or unloaded children, so it is reloaded
                    // once; if the id is still missing, the method returns false.
                    await RefreshNode(node);
                    next = node.Nodes.FirstOrDefault(n => (n.Content as MyFileSystemItem)?.Id == id);
                    if (next == null)
                        return false;
                }
                node = next;
                // Ancestors on the path are loaded so the next id can be found among their
                // children; the target folder itself is only expanded, not loaded.
                if (id != comFolderId && !((MyFileSystemItem)node.Content).IsFullyLoaded)
                    await RefreshNode(node);
                node.IsExpanded = true;
                nodes = node.Nodes;
            }
            // Null here means no id of the path matched any top-level node.
            if (node == null)
                return false;
            if (select)
            {
                // The field is assigned before the view's focus, so it is already set when the
                // focus changes and the opened ancestors stay expanded.
                FocusedNode = node;
                TreeListView.FocusedNode = node;
            }
            return true;
        }

        /// <summary>Finds the deepest folder below the selected one (or the root) whose name matches, and goes there.</summary>
        public async void QuickFind(string searchString, bool doFullMatch)
        {
            try
            {
                _vm.IsWaitIndicatorVisible = true;
                // The search starts at the focused folder, else at the first top-level node, else
                // at id 1 when the tree is empty or its first node has no item.
                var start = CurrentItem?.ComFolder?.Id ?? (TreeListView.Nodes.FirstOrDefault()?.Content as MyFileSystemItem)?.Id ?? 1;
                // The server search applies the chosen object states, the full-match switch and
                // the chosen user or group.
                var found = await RepositoryComFolder.QuickFindComFolder(CompanyId, start, searchString, (int)ConsolidatedObjectState, doFullMatch, GroupUserSid, UserType);
                if (found == null)
                {
                    MessageBox.Show("No folder named \"" + searchString + "\" was found.", "Quick Find");
                    return;
                }
                // The result is opened and selected by the same path walk as any other navigation.
                await GotoFolder(found.Id, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetCustomMessage(), "Error");
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Clears both the focused node and the multi-selection, so no folder counts as current
        /// afterwards.
        /// </summary>
        public void clearSelection()
        {
            TreeListView.FocusedNode = null;
            treeList.SelectedItems.Clear();
        }

        /// <summary>Lists the documents of the task (in its folder) in the explorer.</summary>
        public async Task<bool> ShowTaskDocuments(long companyId, long comTaskId)
        {
            // The task's documents are shown for the focused folder; without one, or when the main
            // window is not a MainWindow, the result is false.
            var folderId = CurrentFolderId;
            if (folderId == null)
                return false;
            var mainWindow = Application.Current.MainWindow as MainWindow;
            return mainWindow != null && await mainWindow.SetActiveFolder(companyId, folderId.Value, comTaskId);
        }

        /// <summary>
        /// Uploads dropped files and folders into the folder (api/uploaddocument, one request each);
        /// the replies add them to the tree and the explorer, and names already there are listed
        /// at the end.
        /// </summary>
        public async Task<bool> UploadFiles(long comFolderId, WindowsObject[] windowsObjects)
        {
            // Reset on each call so duplicates from an earlier upload are not reported again.
            duplicateFileList = "";
            flagShowDuplicateMessage = false;
            // Every uploaded file gets the "Unclassified" document class and every folder the
            // "Unclassified" folder category. The lookups run before the try, but a missing one
            // only fails at its .Id inside the loop, where the catch reports it.
            var documentClass = RepositoryLocal.GetComDocumentClass_ByName(CompanyId, "Unclassified");
            var folderCategory = RepositoryLocal.GetComFolderCategory_ByName(CompanyId, "Unclassified");
            try
            {
                _vm.IsWaitIndicatorVisible = true;
                foreach (var windowsObject in windowsObjects)
                {
                    // One client and one multipart body per object, with no client timeout, so a
                    // long transfer is never aborted by the client; objects are sent strictly one
                    // after another.
                    using (var client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
                    using (var content = new MultipartFormDataContent())
                    {
                        Stream stream;
                        object formValues;
                        // Any ObjectKind other than "File" is sent as a folder.
                        if (windowsObject.ObjectKind == "File")
                        {
                            var fileInfo = new FileInfo(windowsObject.NamePath);
                            stream = File.OpenRead(fileInfo.FullName);
                            // Text fields are percent-escaped with Uri.EscapeDataString; times are
                            // taken in UTC and written in the invariant sortable pattern without
                            // an offset.
                            formValues = new
                            {
                                ObjectKind = "File",
                                SelectedNodePath = Uri.EscapeDataString(windowsObject.SelectedNodePath ?? ""),
                                ComDocumentClassId = documentClass.Id,
                                ComFolderId = comFolderId,
                                FileDescription = Uri.EscapeDataString(IOPath.GetFileNameWithoutExtension(fileInfo.Name)),
                                DocumentName = Uri.EscapeDataString(fileInfo.Name),
                                FullNamePath = Uri.EscapeDataString(fileInfo.FullName),
                                CreationDateTime = Uri.EscapeDataString(fileInfo.CreationTimeUtc.ToString("s", CultureInfo.InvariantCulture)),
                                ModificationDateTime = Uri.EscapeDataString(fileInfo.LastWriteTimeUtc.ToString("s", CultureInfo.InvariantCulture))
                            };
                        }
                        else
                        {
                            // A folder has no content, but an empty stream still fills the
                            // multipart "file" part, so both kinds share one request shape.
                            stream = new MemoryStream(new byte[0]);
                            formValues = new
                            {
                                ObjectKind = "Folder",
                                SelectedNodePath = Uri.EscapeDataString(windowsObject.SelectedNodePath ?? ""),
                                ComFolderCategoryId = folderCategory.Id,
                                ComFolderId = comFolderId,
                                FolderName = Uri.EscapeDataString(windowsObject.Name),
                                FullNamePath = Uri.EscapeDataString(windowsObject.NamePath)
                            };
                        }
                        // The stream, including an opened file, is disposed once the request has
                        // finished or failed.
                        using (stream)
                        {
                            content.Add(new StreamContent(stream), "file", windowsObject.Name, formValues);
                            // The base URI is joined without a separator, so it must end with a
                            // slash; the company id is the last path segment.
                            var request = new HttpRequestMessage(HttpMethod.Post, new Uri($"{Branding.ApiBaseUri}api/uploaddocument/{CompanyId}")) { Content = content };
                            request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                            var response = await client.SendAsync(request);
                            // A failed reply throws with its reason phrase. The catch shows it and
                            // returns false, leaving earlier objects uploaded and later ones
                            // unsent.
                            if (!response.IsSuccessStatusCode)
                                throw new Exception(response.ReasonPhrase);
                            // The reply is read as a FileDescription; because the variable is
                            // dynamic, the InitialLoad overload is picked at run time.
                            dynamic json = JsonConvert.DeserializeObject<FileDescription>(await response.Content.ReadAsStringAsync());
                            InitialLoad(json);
                        }
                    }
                }
                if (flagShowDuplicateMessage)
                {
                    MessageBox.Show("These files already exist in the folder and were not uploaded:" + duplicateFileList, "Upload");
                }
                // True only when every object was sent without an error reply.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetCustomMessage(), "Error");
                return false;
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        public void ReleaseResources()
        {
            _nodeChangedTimer.Stop();
            _nodeChangedTimer.Tick -= NodeChangedTimerTick;
            TreeListView.Nodes.Clear();
        }

        #endregion
    }
}
