#pragma warning disable 1998

namespace Nordetra.Views.Main
{
    using DevExpress.Mvvm.Native;
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Core.Native;
    using DevExpress.Xpf.Core.ServerMode;
    using DevExpress.Xpf.Grid.TreeList;
    using Nordetra.Helpers;
    using Nordetra.Models;
    using Nordetra.Models.Company;
    using Nordetra.Models.Master;
    using Nordetra.Repository;
    using Nordetra.Services;
    using Nordetra.ViewModels;
    using Nordetra.Views.Admin;
    using Nordetra.Views.Main.Explorer;
    using Nordetra.Views.TaskDialogs;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Nordetra.Views.Main.TreeViewHelpers;
    using FileOperationHelper = Helpers.FileOperationHelper;
    using Color = System.Windows.Media.Color;
    using DockLayoutManager = DevExpress.Xpf.Docking.DockLayoutManager;
    using Point = System.Windows.Point;
    using DragEventArgs = System.Windows.DragEventArgs;
    using MessageBox = System.Windows.MessageBox;
    using UserControl = System.Windows.Controls.UserControl;
    using Newtonsoft.Json;
    using TreeView = System.Windows.Controls.TreeView;

    /// <summary>
    /// Interaction logic for Explorer.xaml
    /// </summary>
    public partial class ExplorerView: UserControl
    {
        #region Private Fields
        private ODataInstantFeedbackDataSource comTaskSource;
        /// <summary>
        /// The view model that holds ComDocuments, CurrentFolder, ComFolderId, LoggedInUser and the
        /// lock object used when rows are added. It is also the DataContext, so the XAML bindings
        /// and this code-behind read and change the same state.
        /// </summary>
        public readonly ExplorerViewModel _vm;
        /// <summary>
        /// The folder tree built in the constructor. Navigation, quick find, node reloads,
        /// allowed-operation lists, task-document display and uploads are all handed to it.
        /// ReleaseResources sets it to null, and every member that reaches through it stops working
        /// after that.
        /// </summary>
        private FolderHierarchyView folderHierarchyView;

        /// <summary>
        /// Set once in the constructor. It is passed to every local repository lookup, server
        /// request and URL built in this view, so the whole pane works for a single company.
        /// </summary>
        private long CompanyId;

        private int CompanyRecordState;

        /// <summary>
        /// Folder half of the pending navigation target. Init and GotoFolder write it, and
        /// SetActiveFolder compares it with the folder being opened before it selects the pending
        /// document.
        /// </summary>
        private long? DefaultComFolderId;

        /// <summary>
        /// Document half of the pending navigation target. SetActiveFolder reads it only when
        /// DefaultComFolderId matches the folder being opened, then sets it to null.
        /// DefaultComFolderId itself is not reset there.
        /// </summary>
        private long? DefaultComDocumentId;
        private Button _findButton;
        private DevExpress.Xpf.Editors.ComboBoxEdit _findComboBoxEdit;
        /// <summary>
        /// Refreshed from the local store by user name each time the grid menu opens. Its UserKind,
        /// together with the audit-trail setting, decides whether View Audit Log appears.
        /// </summary>
        private MstUser _loggedInUser;
        #endregion

        #region Public Properties

        /// <summary>
        /// Reads straight through to the view model. ReloadNode and GotoFolder write the view
        /// model's value, so what this returns changes with them, and
        /// DocumentLocation_PreviewMouseDown passes it on when it opens the explorer elsewhere.
        /// </summary>
        public ObjectStatesEnum ConsolidatedObjectState => _vm.ConsolidatedObjectState;

        public long Company
        {
            get
            {
                return CompanyId;
            }
        }

        /// <summary>
        /// The id of the view model's CurrentFolder, which is the folder whose documents the grid
        /// is showing. AddComDocument and AddComDocumentAndGoto compare incoming folder ids against
        /// the same CurrentFolder.Id.
        /// </summary>
        public long ComFolderId
        {
            get
            {
                return _vm.CurrentFolder.Id;
            }
        }

        /// <summary>
        /// Reads the tree's focused node instead of the view model. It can therefore differ from
        /// ComFolderId until the tree's node-change message has been handled. It gives null when no
        /// node is focused or when the node's Content is not a MyFileSystemItem.
        /// </summary>
        public long? FolderHierarchyComFolderId
        {
            get
            {
                var treeListView = folderHierarchyView.TreeListView;
                var node = treeListView.FocusedNode;
                if (node == null)
                    return null;

                var nodeContent = node.Content as MyFileSystemItem;
                if (nodeContent == null)
                    return null;

                return nodeContent.Id;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The new state is written to both the view model and the tree before the reload is
        /// requested, so the reload and any later folder load use the same object state.
        /// </summary>
        public void ReloadNode(ObjectStatesEnum consolidatedObjectState)
        {
            _vm.ConsolidatedObjectState = consolidatedObjectState;
            folderHierarchyView.ConsolidatedObjectState = consolidatedObjectState;
            folderHierarchyView.ReloadNode();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Assigned in Init from the company id and the view model's logged-in user. It stays null
        /// until Init has finished loading the view model, and stays null for good if Init fails
        /// before that point.
        /// </summary>
        private FileSystemDataProviderBase Helper { get; set; }
        private void OnBuildingRequest(object sender, Microsoft.OData.Client.BuildingRequestEventArgs e)
        {
            // Every OData request carries the current bearer token.
            e.Headers.Add("Authorization","Bearer " + AuthenticationToken.AccessToken);
        }

        public void ReleaseResources()
        {
            // After this call the tree view is gone, and members that use it will throw.
            _documentItemChangedTimer.Stop();
            // The timer is stopped before the reference is dropped, so a tick that is already
            // scheduled cannot fire after the tree below has been released.
            _documentItemChangedTimer = null;
            folderHierarchyView.ReleaseResources();
            folderHierarchyView = null;
        }

        /// <summary>
        /// The purpose is to find comDocumentId's row and navigate to it.
        /// </summary>
        /// <param name="comDocumentId"></param>
        /// <returns></returns>
        public async Task<bool> AddComDocumentAndGoto(long comDocumentId)
        {
            // The document is always fetched first, because its FolderId decides between adding a
            // row to the grid here and navigating the tree to another folder.
            PseudoComDocument2 comDocument =
                await RepositoryServer.GetPseudoComDocument2_ById(CompanyId, comDocumentId);
            if (_vm.CurrentFolder.Id == comDocument.FolderId)
            {
                // Clearing the selection first means that when the new row is found, it becomes
                // the only selected row instead of joining whatever was selected before.
                ElementDocuments.SelectedItems.Clear();

                // Document list changes are made under the view model's lock. The duplicate check
                // below relies on nobody else adding rows in between.
                lock ( _vm.obj )
                {
                    // A document already in the list is not added again, and selection is left
                    // cleared.
                    if (_vm.ComDocuments.FirstOrDefault( p => p.Id == comDocumentId ) == null)
                    {
                        _vm.ComDocuments.Add(comDocument);

                        // after adding new document, try to find its row handle, then set .FocusedRowHandle and .SelectItem
                        int rowHandle = ElementDocuments.FindRowByValue("Id", comDocumentId);
                        // FindRowByValue gives an invalid handle when no grid row has that Id yet.
                        // In that case the document stays in the collection but nothing is focused
                        // or selected.
                        if (ElementDocuments.IsValidRowHandle(rowHandle))
                        {
                            ElementDocuments.View.FocusedRowHandle = rowHandle;
                            ElementDocuments.SelectItem(rowHandle);
                        }
                    }
                }
            }
            else
            {
                // When the document belongs to another folder, the tree navigates there.
                // SetActiveFolder then selects it through DefaultComDocumentId.
                await GotoFolder(comDocument.FolderId, comDocumentId, ConsolidatedObjectState);
            }
            // The result is true on both branches, including when GotoFolder returns false because
            // the target folder could not be reached.
            return true;
        }

        /// <summary>
        /// The purpose is to find comDocumentId's row and navigate to it.
        /// Only the current folder is involved in updating the UI.
        /// </summary>
        /// <param name="comFolderId"></param>
        /// <param name="comDocumentId"></param>
        /// <returns></returns>
        public async Task<bool> AddComDocument(long comFolderId, long comDocumentId)
        {
            // Only the current folder is updated. For any other folder, the call just returns
            // true.
            if (_vm.CurrentFolder.Id == comFolderId)
            {
                PseudoComDocument2 comDocument =
                    await RepositoryServer.GetPseudoComDocument2_ById(CompanyId, comDocumentId);
                // The selection is cleared only for the current folder. For any other folder the
                // grid is not touched at all, and no server request is made.
                ElementDocuments.SelectedItems.Clear();

                // This uses the same lock and duplicate check as AddComDocumentAndGoto, so both
                // methods can be called for the same id without creating two rows for one
                // document.
                lock ( _vm.obj )
                {
                    if (_vm.ComDocuments.FirstOrDefault( p => p.Id == comDocumentId ) == null)
                    {
                        _vm.ComDocuments.Add(comDocument);

                        // after adding new document, try to find its row handle, then set .FocusedRowHandle and .SelectItem
                        int rowHandle = ElementDocuments.FindRowByValue("Id", comDocumentId);
                        if (ElementDocuments.IsValidRowHandle(rowHandle))
                        {
                            ElementDocuments.View.FocusedRowHandle = rowHandle;
                            ElementDocuments.SelectItem(rowHandle);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Prepares the grid for a folder and loads it. It sets column visibility for the folder
        /// kind, best-fits, asks the view model to load the folder, selects a pending document,
        /// clears the grid filter, and for real folders fetches the folder record and empties the
        /// memo text. It is called for the tree's node-change message and again after a paste.
        /// </summary>
        public async Task<bool> SetActiveFolder(long comFolderId, long? comTaskId)
        {
            // Special Folder Id -4 : Locked Documents; Id -3 : Files On Other Location
            if (comFolderId == (long)SpecialFolderIdEnums.LockedDocuments)
            {
                // Locked Documents shows where each file is and who holds it: name, document
                // location, checkout location, lock holder and locking date. Class, upload date
                // and size are hidden. Each of the three branches sets all eight columns, so no
                // column from the previous folder kind stays visible.
                ElementDocuments.Columns["Name"].Visible = true;
                ElementDocuments.Columns["DocumentClassName"].Visible = false;
                ElementDocuments.Columns["UploadDateTime"].Visible = false;
                ElementDocuments.Columns["DocumentSizePretty"].Visible = false;
                ElementDocuments.Columns["DocumentLocation"].Visible = true;
                ElementDocuments.Columns["CheckoutLocation"].Visible = true;
                ElementDocuments.Columns["LockedBy"].Visible = true;
                ElementDocuments.Columns["LockingDate"].Visible = true;
            }
            else if (comFolderId == (long)SpecialFolderIdEnums.OtherFiles)
            {
                // Other Files shows only the name and the document location. Every class, size,
                // date and lock column is hidden.
                ElementDocuments.Columns["Name"].Visible = true;
                ElementDocuments.Columns["DocumentClassName"].Visible = false;
                ElementDocuments.Columns["UploadDateTime"].Visible = false;
                ElementDocuments.Columns["DocumentSizePretty"].Visible = false;
                ElementDocuments.Columns["LockedBy"].Visible = false;
                ElementDocuments.Columns["LockingDate"].Visible = false;
                ElementDocuments.Columns["DocumentLocation"].Visible = true;
                ElementDocuments.Columns["CheckoutLocation"].Visible = false;
            }
            else
            {
                // Ordinary folders show name, class, upload date and size, and hide all four lock
                // and location columns that the two special folders use.
                ElementDocuments.Columns["Name"].Visible = true;
                ElementDocuments.Columns["DocumentClassName"].Visible = true;
                ElementDocuments.Columns["UploadDateTime"].Visible = true;
                ElementDocuments.Columns["DocumentSizePretty"].Visible = true;
                ElementDocuments.Columns["LockedBy"].Visible = false;
                ElementDocuments.Columns["LockingDate"].Visible = false;
                ElementDocuments.Columns["DocumentLocation"].Visible = false;
                ElementDocuments.Columns["CheckoutLocation"].Visible = false;
            }

            ((TableView)ElementDocuments.View).BestFitColumns();

            // The view model loads the folder's documents here. The pending-document lookup below
            // searches the grid by Id, so it must come after this await or it would search the
            // previous folder's rows.
            await _vm.SetActiveFolder(comFolderId, comTaskId);

            // The pending document is taken once and then cleared, so later folder changes do not
            // reselect it.
            if (DefaultComDocumentId != null && DefaultComFolderId != null && DefaultComFolderId == comFolderId)
            {
                var defaultComDocumentId = DefaultComDocumentId.Value;
                DefaultComDocumentId = null;
                // Selection is cleared before the lookup, so no row selected in the previous
                // folder stays selected when the pending document is not found.
                ElementDocuments.SelectedItems.Clear();

                // after changing folder, try to find the document row handle, then set .FocusedRowHandle and .SelectItem
                int rowHandle = ElementDocuments.FindRowByValue("Id", defaultComDocumentId);
                if (ElementDocuments.IsValidRowHandle(rowHandle))
                {
                    ElementDocuments.View.FocusedRowHandle = rowHandle;
                    ElementDocuments.SelectItem(rowHandle);
                }
            }

            // Any filter typed for the previous folder is removed after the load, so the new
            // folder's documents are all visible.
            ElementDocuments.FilterString = null;

            // Only positive ids are real folders. The negative special folders have nothing to
            // fetch.
            if (comFolderId > 0)
            {
                ComFolder comFolder = await RepositoryComFolder.FetchFolder(CompanyId, comFolderId);
                _vm.MemoText = string.Empty;
            }

            return true;
        }

        public async void MessageReceived(object sender, MessageEventArgs e)
        {
            if (e.Message == "FolderHierarchy_Created_Note")
            {
                long comNoteId = Convert.ToInt64(e.Params[0]);
            }

            // The handler is async void, so a bad folder id or a failed folder load is caught just
            // below and shown in a message box instead of escaping to the dispatcher.
            if (e.Message == "FolderHierarchy_NodeChangedTimerTick")
            {
                // fetch and update the folder selector
                try
                {
                    // The first message parameter carries the folder id.
                    var folderId = long.Parse(e.Params[0].ToString());
                    // A null task id is passed, and the view model's SetActiveFolder receives it
                    // unchanged.
                    await SetActiveFolder(folderId, null);
                }
                catch (Exception ex)
                {
                    var msg = ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                }
            }
        }
        /// <summary>
        /// Stores the target as the pending folder and document, resolves a missing folder from the
        /// document, and then asks the tree to navigate. The document is selected later by
        /// SetActiveFolder only when a folder id was passed in, because that check needs
        /// DefaultComFolderId to be non-null.
        /// </summary>
        public async Task<bool> GotoFolder(long? comFolderId, long? comDocumentId, ObjectStatesEnum consolidatedObjectState)
        {
            // The object state is written to the view model first, even on the path that later
            // shows a permission message and returns false.
            _vm.ConsolidatedObjectState = consolidatedObjectState;
            DefaultComDocumentId = comDocumentId;
            DefaultComFolderId = comFolderId;

            // When only a document is given, its folder is looked up in the local store first and
            // then on the server. If neither finds it, a permission message is shown and false is
            // returned.
            if (DefaultComDocumentId != null && DefaultComFolderId == null)
            {
                // due to performance, search normal folders first, instead of searching the whole ComDocument table
                ComDocument comDocument = RepositoryLocal.GetComDocument_ById(CompanyId, comDocumentId.Value);
                if (comDocument == null)
                {
                    // The server is asked only after the local store has no such document.
                    comDocument = await RepositoryServer.GetComDocument_ById(CompanyId, comDocumentId.Value);
                }
                if (comDocument != null)
                {
                    comFolderId = comDocument.ComFolderId;
                }
                else
                {
                    // Parsing the enum's own name gives back the same value. Its number is then
                    // used as the id of the error-message row looked up in the local store.
                    var myEnum = (ExceptionEnums)Enum.Parse(typeof(ExceptionEnums), ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                    MstErrorMessage comErrorMessage = RepositoryLocal.GetMstErrorMessage_ById((int)myEnum);
                    MessageBox.Show(comErrorMessage.ErrorMessage, "Error");
                    return false;
                }
            }

            // The tree gets the same object state as the view model right before it navigates. The
            // tree's boolean result becomes this method's result.
            folderHierarchyView.ConsolidatedObjectState = consolidatedObjectState;
            // Here comFolderId must have a value. Either it was passed in, or it was found through
            // the document above.
            return await folderHierarchyView.GotoFolder(comFolderId.Value, true);
        }

        public void QuickFind(string quickFindSearchString, ObjectStatesEnum consolidateObjectState, bool doFullMatch)
        {
            folderHierarchyView.QuickFind(quickFindSearchString, doFullMatch);
        }

        public void clearNodeSelection()
        {
            folderHierarchyView.clearSelection();
        }

        #endregion
        /// <summary>
        /// An internal clipboard for Copy and Cut, separate from the system clipboard.
        /// PlaceDocumentsOnClipBoard fills it, the menu offers Paste only while it is non-empty,
        /// and pasting a Cut empties it again.
        /// </summary>
        public string clipboardData = "";
        int? currentRowHandle = null;
        private bool finished = false;
        private string _startNamePath = "";
        private string _lastSearchString = "";
        private bool _loopStarted = false;
        /// <summary>
        /// The debounce timer for row changes. It is created disabled with a one-second interval.
        /// Init attaches its Tick handler, every current-item change restarts it, and
        /// ReleaseResources stops it and drops it.
        /// </summary>
        private DispatcherTimer _documentItemChangedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1), IsEnabled = false };


        /// <summary>
        /// Builds the pane and starts loading. It reads the company state, makes the view model the
        /// DataContext, creates the tree and subscribes to its messages, then starts Init without
        /// awaiting it. The last arguments are handed to Init as the starting folder, document and
        /// quick-find search.
        /// </summary>
        public ExplorerView(long companyId, long? comFolderId, long? comDocumentId, string quickFindSearchString, ObjectStatesEnum consolidatedObjectState, bool doFullMatch)
        {
            InitializeComponent();
           
            CompanyId = companyId;
            // CompanyRecordState is read once. A value of 1 enables the editing actions in the
            // menu and double-click.
            CompanyRecordState = RepositoryLocal.GetMstCompany_ById(CompanyId).RecordState;

            // The view model is assigned as DataContext right after it is created, so the XAML
            // bindings see the same object that the handlers in this class change.
            _vm = new ExplorerViewModel(companyId, consolidatedObjectState);
            this.DataContext = _vm;

            // The tree is created with the same company and object state. NewMessage is subscribed
            // before Init starts, so a node change raised while Init is running still reaches
            // MessageReceived.
            folderHierarchyView = new FolderHierarchyView(companyId, "ExplorerView", consolidatedObjectState);
            folderHierarchyView.NewMessage += MessageReceived;
            this.GridFolderSelector.Children.Add(folderHierarchyView);
            
            // Init is async void, so the constructor continues before the folders and the view
            // model have finished loading.
            Init(companyId, comFolderId, comDocumentId, quickFindSearchString, doFullMatch);
            // The main window's information pane is told about this company with a null document.
            // The cast assumes the application's main window is a MainWindow.
            MainWindow mwin = Application.Current.MainWindow as MainWindow;
            mwin.SetDocumentInformationViewFromConstructor(companyId, null);
        }

        /// <summary>
        /// Loads in an order the later steps depend on: the view model first, then the tree's root
        /// folders, then the pending target and any starting navigation, then the file-system
        /// helper, the timer hookup and quick find. Any failure along the way stops the rest and
        /// shows one message box.
        /// </summary>
        public async void Init(long companyId, long? comFolderId, long? comDocumentId, string quickFindSearchString, bool doFullMatch)
        {

            try
            {
                // The view model must finish loading before the helper below is created, because
                // the helper takes _vm.LoggedInUser.
                await _vm.Init();

                folderHierarchyView.InitRootFolders();
                // The defaults are set after the tree's root folders are built and before
                // navigating, so SetActiveFolder can select the requested document.
                DefaultComFolderId = comFolderId;
                DefaultComDocumentId = comDocumentId;
                // A null folder skips navigation. A document id given on its own is stored as
                // pending, but no folder is looked up for it here the way GotoFolder does.
                if (comFolderId != null)
                {
                    await folderHierarchyView.GotoFolder(comFolderId.Value, true);
                }

                Helper = new FileSystemHelper(companyId, _vm.LoggedInUser);
                // The tick handler is attached only after Init succeeds. If Init fails, the
                // debounce timer never updates the pane.
                _documentItemChangedTimer.Tick += DocumentItemChangedTimerTick;
                // Quick find runs last, after any starting-folder navigation has been awaited. A
                // null or empty string skips it.
                if (quickFindSearchString != null && quickFindSearchString != "")
                {
                    folderHierarchyView.QuickFind(quickFindSearchString, doFullMatch);
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }


        private void DockLayoutManager_DockItemClosed(object sender, DevExpress.Xpf.Docking.Base.DockItemClosedEventArgs e)
        {

        }

        public List<List<ComFolder>> SplitToSublists(List<ComFolder> source)
        {
            // This splits the list into chunks of 100 while keeping the order. For example, 250
            // folders become lists of 100, 100 and 50. An empty source gives an empty list.
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / 100)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        #region Events

        /// <summary>
        /// Runs once per burst of row changes. It passes the grid's current document to the main
        /// window's information pane, and any failure is shown in a message box.
        /// </summary>
        private async void DocumentItemChangedTimerTick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped first so that each burst of changes refreshes the pane only
                // once.
                _documentItemChangedTimer.Stop();

                // The row is read when the timer fires, not when the change happened, so only the
                // row the user finally stopped on is sent to the pane.
                PseudoComDocument2 itm = ElementDocuments.CurrentItem as PseudoComDocument2;

                MainWindow mwin = Application.Current.MainWindow as MainWindow;

                // When no row is current, the pane is cleared by passing a null document id.
                if (itm == null)
                {
                    await mwin.SetDocumentInformationView(_vm.CompanyId, null);
                    return;
                }

                await mwin.SetDocumentInformationView(_vm.CompanyId, itm.Id);
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }


        private void ElementDocuments_OnCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            MainWindow mwin = Application.Current.MainWindow as MainWindow;
            // Restarting the timer debounces row changes. The information pane is updated one
            // second after the last change, not on every move.
            _documentItemChangedTimer.Stop();
            _documentItemChangedTimer.Start();
        }

        /// <summary>
        /// Opens the current document through the main window, either read-only or with short-term
        /// access. The rules that pick between them are given below. Errors from the class lookup
        /// or the open are shown in a message box.
        /// </summary>
        private async void TableView_OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            try
            {
                // CurrentItem is used rather than the row in the event arguments. When there is no
                // current document row the handler does nothing.
                PseudoComDocument2 pseudoComDocument = ElementDocuments.CurrentItem as PseudoComDocument2;
                if (pseudoComDocument == null) return;
                ComDocumentClass comDocumentClass = RepositoryLocal.GetComDocumentClass_ById(_vm.CompanyId, pseudoComDocument.ComDocumentClassId);

                // The document opens read-only when the company state is not 1, when the class has
                // ActionOnModification 3, when the class is "Task Document", or when the row's
                // ObjectState is not 1. Otherwise it opens with short-term access, and the row is
                // refreshed on success.
                if (CompanyRecordState != 1 || (comDocumentClass.ActionOnModification == 3 || comDocumentClass.Name == "Task Document" || pseudoComDocument.ObjectState != 1))
                {
                    var result = await (((MainWindow)Application.Current.MainWindow)).OpenFile(_vm.CompanyId, pseudoComDocument.Id,
                        RequiredAccessTypesEnum.Readonly.ToString(), pseudoComDocument, null);
                }
                else
                {
                    var result = await (((MainWindow)Application.Current.MainWindow)).OpenFile(_vm.CompanyId, pseudoComDocument.Id,
                        RequiredAccessTypesEnum.ShortTerm.ToString(), pseudoComDocument, null);

                    // OpenFile receives the row object itself. After a successful short-term open
                    // the row is found again by Id and redrawn, so any fields that changed on it
                    // become visible.
                    if (result)
                    {
                        int rowHandle = ElementDocuments.FindRowByValue("Id", pseudoComDocument.Id);
                        if (ElementDocuments.IsValidRowHandle(rowHandle))
                        {
                            PseudoComDocument2 pcd = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;

                            ElementDocuments.RefreshRow(rowHandle);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }


        /// <summary>
        /// When something fails, this method will reset the lock status.
        /// </summary>
        /// <param name="comDocumentId">the document whose lock status is reset</param>
        public async void ReleaseLock(long comDocumentId)
        {
            int rowHandle = ElementDocuments.FindRowByValue("Id", comDocumentId);
            if (ElementDocuments.IsValidRowHandle(rowHandle))
            {
                // loop in the item source and refresh
                PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                // All three lock fields are cleared together. The menu builder tests LockType for
                // Checkout and Release Lock and LockedBy for CheckIn, so leaving any one of them
                // set would keep the wrong items in the menu.
                row.LockType = null;
                row.LockedBy = null;
                row.CheckoutLocation = null;
                ElementDocuments.RefreshRow(rowHandle);
            }
            MainWindow mwin = Application.Current.MainWindow as MainWindow;
            await mwin.SetDocumentInformationView(_vm.CompanyId, comDocumentId);
        }
        private void ElementDocuments_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Supplies values for the grid's unbound columns one row at a time. Although it is marked
        /// async void, it contains no await, so it runs to completion before the grid reads
        /// e.Value. Any failure shows a message box.
        /// </summary>
        private async void ElementDocuments_OnCustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                // Rows without an Id get no unbound values.
                if (e.GetListSourceFieldValue("Id") == null) return;

                // Only reads are handled. Writes to unbound columns are ignored.
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "DocumentClassName")
                    {
                        long comDocumentClassId = Convert.ToInt64(e.GetListSourceFieldValue("ComDocumentClassId"));
                        var comDocumentClass = RepositoryLocal.GetComDocumentClass_ById(_vm.CompanyId, comDocumentClassId);
                        // When a class is missing locally, it is fetched from the server. If it is
                        // missing there too, the cell stays empty.
                        if (comDocumentClass == null)
                        {
                            // The server lookup runs on a pool thread and the handler blocks on
                            // its Result, so the class name is set before the handler returns.
                            comDocumentClass = Task.Run(() => RepositoryServer.GetComDocumentClass_ById(_vm.CompanyId, comDocumentClassId)).Result;
                            if (comDocumentClass == null) return;
                            e.Value = comDocumentClass.Name;
                        }
                        else
                            e.Value = comDocumentClass.Name;
                    }
                    else if (e.Column.FieldName == "Attachments")
                    {
                        long comDocumentClassId = Convert.ToInt64(e.GetListSourceFieldValue("ComDocumentClassId"));
                        var comDocumentClass = RepositoryLocal.GetComDocumentClass_ById(_vm.CompanyId, comDocumentClassId);
                        // Classes with ActionOnModification 3 always show the task icon, whatever
                        // their attachments.
                        if (comDocumentClass != null && comDocumentClass.ActionOnModification == 3)
                        {
                            e.Value = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("BOTask_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            return;
                        }

                        var hasAttachments = Convert.ToBoolean(e.GetListSourceFieldValue("HasAttachments"));
                        if (hasAttachments)
                        {
                            e.Value = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Attach_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        }
                        else
                        {
                            // Rows without attachments get an icon chosen from their file name.
                            // Tabs are removed from the name before the lookup.
                            var docName = e.GetListSourceFieldValue("Name").ToString();

                            // remove tabs(s) from file name, because they cause trouble in UI
                            docName = docName.Replace("\t", "");

                            e.Value = FileIconManager.FindIconForFilename(docName, false);
                        }
                    }
                    else if (e.Column.FieldName == "Notes")
                    {
                        // Notes cells are given no value here.
                        return;
                    }
                    else if (e.Column.FieldName == "DocumentSizePretty")
                    {
                        // The size is read as a 32-bit int before it is formatted.
                        var docSize = Convert.ToInt32(e.GetListSourceFieldValue("DocumentSize"));
                        e.Value = docSize.ToPrettySize();
                    }
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }


        /// <summary>
        /// Builds the row context menu from scratch on each right-click. Three things decide what
        /// appears: the clicked row's ObjectState (2 and 4 get short fixed menus and return early),
        /// the company's RecordState (only 1 allows editing items), and the folder's allowed
        /// operations (Add, Cut, Delete). The number of selected rows switches between single-row
        /// items, such as Properties and Outlook, and multi-row items, such as Send to
        /// MailRecipient.
        /// </summary>
        private void FileView_OnShowGridMenu(object sender, GridMenuEventArgs e)
        {
            try
            {
                // The user and the audit-log setting are re-read each time the menu opens, so
                // changes apply without reopening the view.
                _loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
                var mstSystemSetting = RepositoryLocal.GetMstSystemSetting_ById((long)SettingVariablesEnum.IsSuperAdminAccessToAuditTrail);

                var barButton = new BarButtonItem();
                BarItemSeparator separator;
                bool selectMultiple = false;
                // More than one selected row counts as a multiple selection. A single selected
                // row, or none, counts as single.
                if (ElementDocuments.SelectedItems != null && ElementDocuments.SelectedItems.Count > 1)
                {
                    selectMultiple = true;
                }

                currentRowHandle = null;
                // The menu is customised only when the click lands on a cell. Other targets get
                // the default menu.
                if (!((e.TargetElement is DevExpress.Xpf.Grid.LightweightCellEditor cellEditor))) return;
                // fs is the row under the pointer. The lock items further down use the grid's
                // current item instead, and the two need not be the same row.
                PseudoComDocument2 fs = cellEditor.RowData.Row as PseudoComDocument2;

                // The Task Document class id is looked up by name on every menu open. Comparing
                // against it keeps Restore, Checkout, Copy, Cut and Delete away from task
                // documents.
                ComDocumentClass comDocumentClass = RepositoryLocal.GetComDocumentClass_ByName(_vm.CompanyId, "Task Document");
                long comDocumentClassIdTaskDocument = comDocumentClass.Id;

                ComDocumentClass comDocumentClass1 = RepositoryLocal.GetComDocumentClass_ByName(_vm.CompanyId, "Task");
                long comDocumentClassIdTask = comDocumentClass1.Id;

                string allowedOperations;
                // The special folders have no tree node of their own, so permissions come from the
                // server for the clicked row's folder. The call blocks until the result arrives.
                if (_vm.ComFolderId == (long)SpecialFolderIdEnums.OtherFiles || _vm.ComFolderId == (long)SpecialFolderIdEnums.LockedDocuments)
                {
                    var task = Task.Run(() => RepositoryServer.GetAllowedOperations_ByFolderId(_vm.CompanyId, fs.FolderId));
                    allowedOperations = task.Result;
                }
                else
                {
                    // For other folders the tree supplies the list for its focused node, without a
                    // server call.
                    allowedOperations = folderHierarchyView.GetAllowedOperationsForCurrentNode();
                }
                // Allowed operations arrive as a comma-separated list of OperationTypesEnum
                // numbers. For example, "1,3" means the values 1 and 3.
                List<string> ops = allowedOperations.Split(',').ToList();
                // For readonly file
                if (fs.ObjectState == 2)
                {
                    // For state 2 rows, the export items appear only when ActionOnModification is
                    // not 3. What follows depends on how many rows are selected.
                    if (fs.ActionOnModification != 3)
                    {
                        barButton = new BarButtonItem { Content = "Send To Documents" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Open2_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += sendToMyDocuments_ItemClick;

                        barButton = new BarButtonItem { Content = "Copy To Clipboard" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("CopyModelDifferences_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += sendToClipboard_ItemClick;
                    }
                    // A single row gets Show Task Documents when its ActionOnModification is 3,
                    // then Send to Outlook, Properties, and possibly View Audit Log. Several
                    // selected rows get only Send to MailRecipient.
                    if (!(selectMultiple))
                    {
                        if (fs.ActionOnModification == 3)
                        {
                            barButton = new BarButtonItem { Content = "Show Task Documents" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("ListBullets_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += showTaskDocuments_ItemClick;
                        }

                        barButton = new BarButtonItem { Content = "Send to Outlook" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom send to outlook.png", UriKind.Relative));
                        barButton.ItemClick += sendFileToOutlook_ItemClick;

                        barButton = new BarButtonItem { Content = "Properties" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("DocumentProperties_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += DocumentProperties_OnClick;
                        // The audit log is offered to system administrators, or to everyone when
                        // the audit-trail setting's value is "true" in any letter case.
                        if (_loggedInUser.UserKind == UserKindsEnum.SystemAdministrator || _loggedInUser.UserKind == UserKindsEnum.SystemAdministrator || string.Equals(mstSystemSetting.VariableValue, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            barButton = new BarButtonItem { Content = "View Audit Log" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("BOChangeHistory_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += AuditLog_OnItemClick;
                        }
                    }
                    else
                    {
                        barButton = new BarButtonItem { Content = "Send to MailRecipient" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom send to mail recipient.png", UriKind.Relative));
                        barButton.ItemClick += sendFileToMailRecipient_ItemClick;
                    }

                    // State 2 rows return here and never reach the lock, copy, paste, cut or
                    // delete items below.
                    return;
                }
                else if (fs.ObjectState == 4) // For deleted items
                {
                    // For deleted rows, Restore File needs a class other than Task Document and
                    // company state 1. Properties is added even when several rows are selected,
                    // unlike the later branches.
                    if (fs.ComDocumentClassId != comDocumentClassIdTaskDocument && CompanyRecordState == 1)
                    {
                        barButton = new BarButtonItem { Content = "Restore File" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom restore.png", UriKind.Relative));
                        barButton.ItemClick += restoreFile_ItemClick;
                    }

                    if (!(selectMultiple))
                    {
                        if (fs.ActionOnModification == 3)
                        {
                            barButton = new BarButtonItem { Content = "Show Task Documents" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("ListBullets_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += showTaskDocuments_ItemClick;
                        }
                    }

                    barButton = new BarButtonItem { Content = "Properties" };
                    e.Customizations.Add(barButton);
                    barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("DocumentProperties_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                    barButton.ItemClick += DocumentProperties_OnClick;
                    if (_loggedInUser.UserKind == UserKindsEnum.SystemAdministrator || _loggedInUser.UserKind == UserKindsEnum.SystemAdministrator || string.Equals(mstSystemSetting.VariableValue, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        barButton = new BarButtonItem();

                        barButton = new BarButtonItem { Content = "View Audit Log" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("BOChangeHistory_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += AuditLog_OnItemClick;
                    }
                    // Deleted rows also return here, before the separators and the
                    // permission-based items.
                    return;
                }
                else
                {
                    // General Options
                    if (fs.ActionOnModification != 3)
                    {
                        // In every other state, several rows are sent to the mail recipient and a
                        // single row to Outlook. Both are followed by Send To Documents and Copy
                        // To Clipboard.
                        if (selectMultiple)
                        {
                            barButton = new BarButtonItem { Content = "Send to MailRecipient" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom send to mail recipient.png", UriKind.Relative));
                            barButton.ItemClick += sendFileToMailRecipient_ItemClick;
                        }
                        else
                        {
                            barButton = new BarButtonItem { Content = "Send to Outlook" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom send to outlook.png", UriKind.Relative));
                            barButton.ItemClick += sendFileToOutlook_ItemClick;
                        }


                        barButton = new BarButtonItem { Content = "Send To Documents" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Open2_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += sendToMyDocuments_ItemClick;

                        barButton = new BarButtonItem { Content = "Copy To Clipboard" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("CopyModelDifferences_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += sendToClipboard_ItemClick;
                    }
                }


                separator = new BarItemSeparator();
                e.Customizations.Add(separator);

                // Notes, reminders, notifications, checkout, check-in and lock release all need
                // the Add operation on the folder.
                if (ops.Any(o => o == ((int)OperationTypesEnum.Add).ToString()))
                {
                    if (!(selectMultiple))
                    {
                        if (fs.ActionOnModification == 3)
                        {
                            separator = new BarItemSeparator();
                            e.Customizations.Add(separator);

                            barButton = new BarButtonItem { Content = "Show Task Documents" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("ListBullets_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += showTaskDocuments_ItemClick;
                        }
                        separator = new BarItemSeparator();
                        e.Customizations.Add(separator);

                        if (CompanyRecordState == 1)
                        {
                            barButton = new BarButtonItem { Content = "Add Note" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("AddHeader_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += addNote_ItemClick;
                            barButton = new BarButtonItem { Content = "Add Reminder" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Reminder_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += addReminder_ItemClick;
                            barButton = new BarButtonItem { Content = "Add Notification" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Announcement_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += addNotification_ItemClick;
                        }
                    }

                    // pv is the grid's current item. When nothing is current it is null, and none
                    // of the checkout, check-in or release items are added.
                    PseudoComDocument2 pv = ElementDocuments.CurrentItem as PseudoComDocument2;
                    if (pv != null)
                    {
                        separator = new BarItemSeparator();
                        e.Customizations.Add(separator);
                        if (pv.ComDocumentClassId != comDocumentClassIdTaskDocument && fs.ActionOnModification != 3)
                        {
                            // Checkout is offered only for unlocked rows.
                            if (pv.LockType == null && CompanyRecordState == 1)
                            {
                                barButton = new BarButtonItem { Content = "Checkout" };
                                e.Customizations.Add(barButton);
                                barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom checkout.png", UriKind.Relative));
                                barButton.ItemClick += checkout_ItemClick;
                            }

                            if (!(selectMultiple))
                            {
                                if ((pv != null && pv.LockedBy != null) && (CompanyRecordState == 1))
                                {
                                    // Check-in is offered to the lock holder and to super, system
                                    // or company administrators.
                                    if (pv.LockedBy == _vm.LoggedInUser.UserName || _vm.LoggedInUser.UserKind == UserKindsEnum.SystemAdministrator || _vm.LoggedInUser.UserKind == UserKindsEnum.SystemAdministrator || _vm.LoggedInUser.UserKind == UserKindsEnum.CompanyAdministrator)
                                    {
                                        barButton = new BarButtonItem { Content = "CheckIn" };
                                        e.Customizations.Add(barButton);
                                        barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom checkin.png", UriKind.Relative));
                                        barButton.ItemClick += checkin_ItemClick;
                                    }
                                }
                            }

                            // This tests the clicked row, while the checks above test the current
                            // row.
                            if (fs.LockType != null)
                            {
                                barButton = new BarButtonItem { Content = "Release Lock (Reject Changes)", ToolTip = "File(s) locked  by one user can not  be released by others." };
                                e.Customizations.Add(barButton);
                                barButton.Glyph = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom unlock.png", UriKind.Relative));
                                barButton.ItemClick += releaseLock_ItemClick;
                            }
                        }
                    }

                    separator = new BarItemSeparator();
                    e.Customizations.Add(separator);
                }

                // The same Add check also gates Copy and Paste. Paste depends only on the internal
                // clipboardData and the company state, not on the clicked row.
                if (ops.Any(o => o == ((int)OperationTypesEnum.Add).ToString()))
                {
                    if (fs.ComDocumentClassId != comDocumentClassIdTaskDocument && fs.ActionOnModification != 3 && CompanyRecordState == 1)
                    {
                        barButton = new BarButtonItem { Content = "Copy" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("CopyModelDifferences_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += copyFiles_ItemClick;
                    }
                    if (!string.IsNullOrEmpty(clipboardData) && CompanyRecordState == 1)
                    {
                        barButton = new BarButtonItem { Content = "Paste" };
                        e.Customizations.Add(barButton);
                        barButton.ItemClick += pasteFiles_ItemClick;
                    }
                }

                // -3 and -4 are the special folders (other locations and locked documents). Cut
                // and delete are never offered there.
                if (_vm.ComFolderId != -3 && _vm.ComFolderId != -4)
                {
                    if (fs.ComDocumentClassId != comDocumentClassIdTaskDocument && CompanyRecordState == 1)
                    {
                        if (ops.Any(o => o == ((int)OperationTypesEnum.Cut).ToString()))
                        {
                            barButton = new BarButtonItem { Content = "Cut" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Cut_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += cutFiles_ItemClick;
                        }

                        if (ops.Any(o => o == ((int)OperationTypesEnum.Delete).ToString()))
                        {
                            separator = new BarItemSeparator();
                            e.Customizations.Add(separator);

                            barButton = new BarButtonItem { Content = "Delete File" };
                            e.Customizations.Add(barButton);
                            barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("DeleteList2_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            barButton.ItemClick += deleteFiles_ItemClick;

                            // Archive File is added together with Delete File, so archiving is
                            // offered only when the folder allows Delete.
                            barButton = new BarButtonItem { Content = "Archive File" };
                            e.Customizations.Add(barButton);
                            barButton.ItemClick += archiveFiles_ItemClick;
                        }
                    }
                }

                // For a single selected row the menu ends with Properties and, under the same rule
                // as above, View Audit Log.
                if (!(selectMultiple))
                {
                    barButton = new BarButtonItem { Content = "Properties" };
                    e.Customizations.Add(barButton);
                    barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("DocumentProperties_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                    barButton.ItemClick += DocumentProperties_OnClick;

                    if (_loggedInUser.UserKind == UserKindsEnum.SystemAdministrator || _loggedInUser.UserKind == UserKindsEnum.SystemAdministrator || string.Equals(mstSystemSetting.VariableValue, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        barButton = new BarButtonItem { Content = "View Audit Log" };
                        e.Customizations.Add(barButton);
                        barButton.Glyph = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("BOChangeHistory_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                        barButton.ItemClick += AuditLog_OnItemClick;
                    }
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Opens the audit log for the focused row, not for the row that was right-clicked. The
        /// main window is found from this control's window.
        /// </summary>
        private void AuditLog_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
            if (comDocument == null) return;

            MainWindow mwin = Window.GetWindow(this) as MainWindow;
            mwin.OpenAuditLog(CompanyId, null, comDocument.Id);
        }
        /// <summary>
        /// Downloads each selected document read-only into the configured temp folder. Then it puts
        /// the whole contents of that folder on the system clipboard as a file drop list, so the
        /// files can be pasted as files elsewhere.
        /// </summary>
        private async void sendToClipboard_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (ElementDocuments.SelectedItems.Count == 0)
                {
                    MessageBox.Show("No documents are selected!", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                var myDocumentdataPath = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);

                var paths = new StringCollection();
                try
                {
                    // A failure to clear the clipboard is shown, but the copy continues.
                    Clipboard.Clear();
                }
                catch (Exception exc)
                {
                    var msg = ExceptionHelper.GetCustomMessage(exc);
                    MessageBox.Show(msg, "Error");
                }

                string folderPath = string.Empty;
                // Each selected item is cast to PseudoComDocument2 by the foreach, and the
                // downloads run one after another. ExtractFile shows its own errors and returns,
                // so a failed file does not stop the loop.
                foreach (PseudoComDocument2 comDocument in ElementDocuments.SelectedItems)
                {
                    await ExtractFile(comDocument, RequiredAccessTypesEnum.Readonly.ToString(), myDocumentdataPath, "SendToClipboard");
                    folderPath =
                        Path.Combine(myDocumentdataPath, FileOperationHelper.GetCleanFileName(comDocument.Name));
                }

                var fileDropList = new StringCollection();
                // Everything in the temp folder is put on the clipboard, not just the files
                // extracted by this call.
                fileDropList.AddRange(Directory.GetDirectories(myDocumentdataPath));
                fileDropList.AddRange(Directory.GetFiles(myDocumentdataPath));

                // Clipboard calls need an STA thread, so a new STA thread is started for
                // SetFileDropList.
                Thread thread = new Thread(() =>
                {
                    System.Windows.Clipboard.SetFileDropList(fileDropList);
                });
                thread.SetApartmentState(ApartmentState.STA);   //Set the thread to STA
                // The thread is not joined, so the handler returns before the clipboard has been
                // set.
                thread.Start();
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Downloads each selected document read-only into the configured Documents folder,
        /// skipping names that already exist there, then opens that folder in the shell.
        /// </summary>
        private async void sendToMyDocuments_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (ElementDocuments.SelectedItems.Count == 0)
                {
                    MessageBox.Show("No documents are selected!", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The Documents folder path comes from the same settings store as the temp path
                // and the check-out path.
                var myDocumentdataPath = RegistryHelper.GetSettingValue(SettingNamesEnum.MyDocument);

                foreach (var selectedItem in ElementDocuments.SelectedItems)
                {
                    var comDocument = selectedItem as PseudoComDocument2;

                    // A name clash in the Documents folder skips that file and does not overwrite
                    // it.
                    if (System.IO.File.Exists(System.IO.Path.Combine(myDocumentdataPath,comDocument.Name)))
                    {
                        MessageBox.Show("File with the same name already exists in "+ myDocumentdataPath +". This file will not be sent to Documents folder.");
                        continue;
                    }

                    // ExtractFile catches its own errors and always returns true, so one failed
                    // download does not stop the others.
                    await ExtractFile(comDocument, RequiredAccessTypesEnum.Readonly.ToString(),
                        myDocumentdataPath, "SendToMyDocuments");
                }

                // The folder is opened even if every file was skipped.
                System.Diagnostics.Process.Start(myDocumentdataPath);
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// For each selected row, asks the server to release the lock on the document's latest
        /// version and clears the row's lock fields. No file is uploaded and no local file is
        /// touched.
        /// </summary>
        private async void releaseLock_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ElementDocuments.View != null)
            {
                foreach (var selectedItem in ElementDocuments.SelectedItems)
                {
                    PseudoComDocument2 comDocument = selectedItem as PseudoComDocument2;
                    if (comDocument == null)
                    {
                        // A row that is not a document ends processing of the rest of the
                        // selection.
                        break;
                    }
                    // Users who are not administrators may release only locks they hold
                    // themselves. Hitting someone else's lock stops the loop for all remaining
                    // rows.
                    if (_vm.LoggedInUser.UserKind != UserKindsEnum.SystemAdministrator && _vm.LoggedInUser.UserKind != UserKindsEnum.SystemAdministrator && _vm.LoggedInUser.UserKind != UserKindsEnum.CompanyAdministrator)
                    {
                        if (comDocument.LockedBy != _vm.LoggedInUser.UserName)
                        {
                            break;
                        }
                    }

                    try
                    {
                        // Getting the largest comDocumentVersion Id for the supplied comDocumentId
                        ComDocument comDocumentTmp = await RepositoryServer.GetComDocument_ById(CompanyId, comDocument.Id);

                        List<ComDocumentVersion> lstComDocumentVersions;

                        // Versions already loaded with the document are used. Only an empty or
                        // missing collection triggers a second request.
                        if (comDocumentTmp.ComDocumentVersions == null ||
                            comDocumentTmp.ComDocumentVersions.Count == 0)
                        {
                            lstComDocumentVersions =
                                await RepositoryServer.GetComDocumentVersions_ByComDocumentId(CompanyId, comDocument.Id);
                        }
                        else
                        {
                            lstComDocumentVersions = comDocumentTmp.ComDocumentVersions.ToList();
                        }
                        // The version with the highest DocumentVersion is the one whose id the
                        // release or upload call expects.
                        ComDocumentVersion latestComDocumentVersion =
                            lstComDocumentVersions.MaxBy(p => p.DocumentVersion);

                        var em = App.EntityManagerProvider.GetCompany(CompanyId);
                        var dxcomDocumentVersionId = new { comDocumentVersionId = latestComDocumentVersion.Id };
                        // The body is JSON such as {"comDocumentVersionId":42}, holding the id of
                        // the latest version found above.
                        var dxToJson = JsonConvert.SerializeObject(dxcomDocumentVersionId);
                        var content = new StringContent(dxToJson, Encoding.UTF8, "application/json");
                        // This handler posts to ReleaseComDocument2. The unchanged-file path of
                        // check-in posts the same body to ReleaseComDocument.
                        var response = await em.DataService.HttpClient.PostAsync("ReleaseComDocument2", content);
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new Exception(response.ReasonPhrase);
                        }

                        // After the server accepts the release, the row is found again by Id and
                        // its lock fields are cleared through the dispatcher, rather than changing
                        // the object taken from the selection.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                        {
                            int rowHandle = ElementDocuments.FindRowByValue("Id", comDocument.Id);
                            if (ElementDocuments.IsValidRowHandle(rowHandle))
                            {
                                // loop in the item source and refresh
                                PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                                row.LockType = null;
                                row.LockedBy = null;
                                row.CheckoutLocation = null;
                                ElementDocuments.RefreshRow(rowHandle);
                            }
                        }));
                    }
                    catch (AggregateException exc)
                    {
                        // Aggregate errors show each inner message and stop the loop. Other errors
                        // are shown and the loop goes on with the next row.
                        foreach (var ex in exc.Flatten().InnerExceptions)
                        {
                            System.Windows.MessageBox.Show(ex.Message, "Error Releasing the Lock!", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                    }
                    catch (Exception exc)
                    {
                        var msg = ExceptionHelper.GetCustomMessage(exc);
                        MessageBox.Show(msg, "Error");
                    }

                }
            }
        }
        /// <summary>
        /// For each selected row, it finds the checked-out copy on disk. If the file is unchanged
        /// it releases the lock and deletes the copy. If it changed, it uploads the file as new
        /// content for the latest version. Every exception caught in this loop stops the remaining
        /// rows.
        /// </summary>
        private async void checkin_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ElementDocuments.View != null)
            {
                foreach (var selectedItem in ElementDocuments.SelectedItems)
                {
                    var comDocument = selectedItem as PseudoComDocument2;
                    if (comDocument == null)
                    {
                        break;
                    }

                    // Check-in is allowed for the lock holder and for super, system or company
                    // administrators. Anyone else stops the loop.
                    if (comDocument.LockedBy != _vm.LoggedInUser.UserName && _vm.LoggedInUser.UserKind != UserKindsEnum.SystemAdministrator && _vm.LoggedInUser.UserKind != UserKindsEnum.SystemAdministrator && _vm.LoggedInUser.UserKind != UserKindsEnum.CompanyAdministrator)
                    {
                        break;
                    }

                    // CheckoutLocation is stored as "machine,path" (see checkout, which writes
                    // it). Taking everything after the first comma gives the folder, so
                    // "PC01,C:\Out\" becomes "C:\Out\". A path that itself contains a comma still
                    // survives, because only the first comma is used.
                    string dir = comDocument.CheckoutLocation.Substring(comDocument.CheckoutLocation.IndexOf(',') + 1);
                    // The cleaned name is used here too, matching how ExtractFile named the file
                    // when it was checked out.
                    string fn = Path.Combine(dir, FileOperationHelper.GetCleanFileName(comDocument.Name));

                    // This uses the same 259-character rule as ExtractFile, so check-in looks for
                    // the exact file that checkout wrote. If the two rules drift apart, check-in
                    // will look in the wrong place.
                    if (fn.Length > 259)
                    {
                        int lastIndex = fn.LastIndexOf(".");
                        if (lastIndex > -1)
                        {
                            var extension = fn.Substring(lastIndex);
                            var namePath = fn.Substring(0, fn.Length - extension.Length);
                            if (namePath.Length > 259 - extension.Length)
                            {
                                fn = namePath.Substring(0, 259 - extension.Length) + extension;
                            }
                        }
                    }

                    // ExtractFile stamps the local file's write time with ModificationDateTime. If
                    // the times still match, the file was not edited, so the lock is only released
                    // and nothing is uploaded. Any difference sends the file back as a new upload.
                    if (comDocument.ModificationDateTime.Value.LocalDateTime == File.GetLastWriteTime(fn))
                    {
                        try
                        {
                            // Getting the largest comDocumentVersion Id for the supplied comDocumentId
                            ComDocument comDocumentTmp = await RepositoryServer.GetComDocument_ById(CompanyId, comDocument.Id);

                            List<ComDocumentVersion> lstComDocumentVersions;

                            if (comDocumentTmp.ComDocumentVersions == null ||
                                comDocumentTmp.ComDocumentVersions.Count == 0)
                            {
                                lstComDocumentVersions =
                                    await RepositoryServer.GetComDocumentVersions_ByComDocumentId(CompanyId, comDocument.Id);
                            }
                            else
                            {
                                lstComDocumentVersions = comDocumentTmp.ComDocumentVersions.ToList();
                            }
                            ComDocumentVersion latestComDocumentVersion =
                                lstComDocumentVersions.MaxBy(p => p.DocumentVersion);

                            var em = App.EntityManagerProvider.GetCompany(CompanyId);
                            var dxcomDocumentVersionId = new { comDocumentVersionId = latestComDocumentVersion.Id };
                            var dxToJson = JsonConvert.SerializeObject(dxcomDocumentVersionId);
                            var content = new StringContent(dxToJson, Encoding.UTF8, "application/json");
                            // The JSON body has the same shape as in releaseLock,
                            // {"comDocumentVersionId":...}, but it goes to ReleaseComDocument.
                            var response = await em.DataService.HttpClient.PostAsync("ReleaseComDocument", content);
                            if (!response.IsSuccessStatusCode)
                            {
                                throw new Exception(response.ReasonPhrase);
                            }

                            // The unchanged local copy is removed only after the server has
                            // accepted the release.
                            File.Delete(fn);

                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                            {
                                int rowHandle = ElementDocuments.FindRowByValue("Id", comDocument.Id);
                                if (ElementDocuments.IsValidRowHandle(rowHandle))
                                {
                                    // loop in the item source and refresh
                                    PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                                    row.LockType = null;
                                    row.LockedBy = null;
                                    row.CheckoutLocation = null;
                                    ElementDocuments.RefreshRow(rowHandle);
                                }
                            }));
                        }
                        catch (AggregateException exc)
                        {
                            foreach (var ex in exc.Flatten().InnerExceptions)
                            {
                                System.Windows.MessageBox.Show(ex.Message, "Error Releasing the Lock!", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            break;
                        }
                        catch (Exception exc)
                        {
                            var msg = ExceptionHelper.GetCustomMessage(exc);
                            MessageBox.Show(msg, "Error");
                            break;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The upload runs inside Dispatcher.Invoke with an async lambda.
                            // Invoke returns that lambda's Task, and awaiting it waits until the
                            // upload and its continuation have finished.
                            await Dispatcher.Invoke(new Func<Task>(async () =>
                            {
                                // Getting the largest comDocumentVersion Id for the supplied comDocumentId
                                ComDocument comDocumentTmp = await RepositoryServer.GetComDocument_ById(CompanyId, comDocument.Id);

                                List<ComDocumentVersion> lstComDocumentVersions;

                                if (comDocumentTmp.ComDocumentVersions == null ||
                                    comDocumentTmp.ComDocumentVersions.Count == 0)
                                {
                                    lstComDocumentVersions =
                                        await RepositoryServer.GetComDocumentVersions_ByComDocumentId(CompanyId, comDocument.Id);
                                }
                                else
                                {
                                    lstComDocumentVersions = comDocumentTmp.ComDocumentVersions.ToList();
                                }
                                ComDocumentVersion latestComDocumentVersion =
                                    lstComDocumentVersions.MaxBy(p => p.DocumentVersion);


                                // The upload uses its own HttpClient and request, with the bearer
                                // token added by hand and a multipart body, rather than the
                                // company's data-service client.
                                HttpClient httpClient = HttpClientFactory.Create();
                                HttpRequestMessage httpRequestMessage = new HttpRequestMessage();
                                MultipartFormDataContent httpContent = new MultipartFormDataContent();
                                List<FileStream> fileStreamList = new List<FileStream>();
                                MemoryStream ms = new MemoryStream();
                                httpRequestMessage.Method = HttpMethod.Post;
                                httpRequestMessage.Content = httpContent;
                                httpRequestMessage.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);

                                // The upload targets the latest version's id, not the document id.
                                httpRequestMessage.RequestUri = new Uri(Branding.ApiBaseUri + "api/reuploaddocument/" + _vm.CompanyId + "/" + latestComDocumentVersion.Id);

                                // FileInfo can be created for a path that does not exist. Its Name
                                // and FullName come from the path, so reading them after the check
                                // below is fine.
                                FileInfo fileInfo = new FileInfo(fn);

                                if (!File.Exists(fn))
                                {
                                    string directory = System.IO.Path.GetDirectoryName(fn);
                                    System.Windows.MessageBox.Show("Document does not exists in " + directory + ".", "CheckIn failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                    // This return leaves only the lambda. The outer loop goes on
                                    // with the next selected row.
                                    return;
                                }
                                // The stream is opened only after the existence check above, so a
                                // file that is missing shows a message instead of throwing.
                                var filestream = new FileStream(fn, FileMode.Open);

                                fileStreamList.Add(filestream);
                                var fileName = fileInfo.Name;
                                // The full local path goes with the file part, URL-escaped. The
                                // response's fullNamePath is compared with it below to decide
                                // whether to delete the local copy.
                                var formValues = new { fullNamePath = Uri.EscapeDataString(fileInfo.FullName) };
                                httpContent.Add(new StreamContent(filestream), "file", fileName, formValues);
                                // The request starts here. The continuation may run off the UI
                                // thread, so the row update inside it is sent through the
                                // application's dispatcher.
                                var taskUploadReuploadDocument = httpClient.SendAsync(httpRequestMessage);

                                await taskUploadReuploadDocument.ContinueWith(task =>
                                {
                                    // For a 400 response, a body that is exactly the "company not
                                    // live" message is turned into its own exception. Every other
                                    // failure only shows the reason phrase.
                                    if (!task.Result.IsSuccessStatusCode)
                                    {

                                        if (task.Result.ReasonPhrase == "Bad Request")
                                        {
                                            if (task.Result.Content != null)
                                            {
                                                Task<string> responseString = task.Result.Content.ReadAsStringAsync();

                                                if (responseString.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                                                {
                                                    // Awaiting the Task that ContinueWith returns
                                                    // rethrows this exception itself, so it reaches the
                                                    // general catch below and is mapped through
                                                    // ExceptionHelper.
                                                    throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                                                }
                                            }
                                        }
                                        var msg = ExceptionHelper.GetCustomMessage(task.Result.ReasonPhrase);
                                        MessageBox.Show(msg, "Error");
                                    }
                                    else
                                    {
                                        var jsonResponse = task.Result.Content.ReadAsStringAsync();
                                        // The response is read as a FileDescription but held as
                                        // dynamic, so id and fullNamePath are resolved at run
                                        // time.
                                        dynamic json = JsonConvert.DeserializeObject<FileDescription>(jsonResponse.Result);
                                        var decodedFilePath = Uri.UnescapeDataString(json.fullNamePath);

                                        // The action is an async lambda. Its row update runs
                                        // before Invoke returns, but the information-pane refresh
                                        // may still be running when the file check below deletes
                                        // the local copy.
                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(async () =>
                                        {
                                            // A returned id of zero leaves the row's lock fields
                                            // and the information pane untouched.
                                            if (json.id != 0)
                                            {
                                                int rowHandle = ElementDocuments.FindRowByValue("Id", comDocument.Id);
                                                if (ElementDocuments.IsValidRowHandle(rowHandle))
                                                {
                                                    // loop in the item source and refresh
                                                    PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                                                    row.LockType = null;
                                                    row.LockedBy = null;
                                                    row.CheckoutLocation = null;
                                                    ElementDocuments.RefreshRow(rowHandle);
                                                }
                                                MainWindow mwin = Application.Current.MainWindow as MainWindow;
                                                await mwin.SetDocumentInformationView(_vm.CompanyId, comDocument.Id);
                                            }
                                        }));

                                        // The local file is deleted only when the server echoes
                                        // back the same full path that was uploaded, compared
                                        // without regard to case.
                                        if (string.Equals((string)decodedFilePath, fileInfo.FullName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            File.Delete(fileInfo.FullName);
                                        }
                                    }
                                });
                            }));
                        }
                        catch (AggregateException exc)
                        {
                            foreach (var ex in exc.Flatten().InnerExceptions)
                            {
                                System.Windows.MessageBox.Show(ex.Message, "Error Uploaing the Changes!", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            break;
                        }
                        catch (Exception exc)
                        {
                            var msg = ExceptionHelper.GetCustomMessage(exc);
                            MessageBox.Show(msg, "Error");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads each selected document with checkout access into the configured check-out
        /// folder, marks its row as checked out by the current user on this machine, and opens the
        /// folder at the end.
        /// </summary>
        private async void checkout_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ElementDocuments.View != null)
            {
                // One path serves the whole loop. Once the user picks a folder in the dialog, that
                // choice is used for the following files as well.
                string checkOutPath = RegistryHelper.GetSettingValue(SettingNamesEnum.CheckOutCheckInFolderLocation);
                foreach (var selectedItem in ElementDocuments.SelectedItems)
                {
                    var comDocument = selectedItem as PseudoComDocument2;
                    if (System.IO.File.Exists(System.IO.Path.Combine(checkOutPath, comDocument.Name)))
                    {
                        MessageBox.Show("File with the same name already exists in "+ checkOutPath + ". Kindly select the new path for checkout!");
                        // Setting the path to null makes the Directory.Exists check below fail,
                        // which forces the folder picker for this file.
                        checkOutPath = null;

                    }
                    // A configured folder that does not exist, or a missing setting, also opens
                    // the folder picker.
                    if (!Directory.Exists(checkOutPath))
                    {
                        using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                        {
                            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                            if (result ==System.Windows.Forms.DialogResult.OK)
                            {
                                // The trailing backslash keeps the stored CheckoutLocation in the
                                // same form as the configured path.
                                checkOutPath = dialog.SelectedPath + "\\";
                            }
                            else
                            {
                                // Cancelling the picker stops the whole loop. Documents already
                                // extracted stay checked out, and the folder is not opened.
                                return;
                            }
                        }
                    }

                    await ExtractFile(comDocument, RequiredAccessTypesEnum.Checkedout.ToString(), checkOutPath, "Checkout");


                    int rowHandle = ElementDocuments.FindRowByValue("Id", comDocument.Id);
                    if (ElementDocuments.IsValidRowHandle(rowHandle))
                    {
                        // loop in the item source and refresh
                        PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                        // The row is marked locally without reloading the folder: lock type
                        // Checkedout, and the current user as holder.
                        row.LockType = LockTypesEnum.Checkedout.ToString();
                        row.LockedBy = _vm.LoggedInUser.UserName;
                        // This must stay in "machine,path" form, because check-in splits it at the
                        // first comma.
                        row.CheckoutLocation = Environment.MachineName + "," + checkOutPath;
                        ElementDocuments.RefreshRow(rowHandle);
                        ElementDocuments.RefreshData();
                    }

                }
                // The folder is opened once, after all the files, using whichever path was in
                // effect last.
                Process.Start(checkOutPath);
            }
        }

        /// <summary>
        /// Downloads the latest content of one document into tempPath with the given access type
        /// and purpose. The file is named from the cleaned document name, trimmed to 259
        /// characters, and its times are stamped from the document. Errors are shown here and true
        /// is returned either way, so callers cannot tell success from failure by the result.
        /// </summary>
        private async Task<bool> ExtractFile(PseudoComDocument2 comDocument, string requiredAccessType, string tempPath, string purpose)
        {
            try
            {
                // timespanoffset is the local UTC offset in milliseconds. For example, UTC+02:00
                // sends 7200000.
                var uriString = Branding.ApiBaseUri + "api/downloaddocumentlatestcontent/" + CompanyId + "/" + comDocument.Id + "/" + requiredAccessType + "?timespanoffset=" + DateTimeOffset.Now.Offset.TotalMilliseconds + "&purpose="+purpose.Trim();
                var uri = new Uri(uriString);
                // A POST request is used, and its body is written before the response is
                // requested.
                var request = WebRequest.CreateHttp(uri);
                request.Method = "POST";
                request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);

                using ( StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()) )
                {
                    // The request body uses the same "machine,path" form that checkout later
                    // stores in CheckoutLocation.
                    streamWriter.Write(Environment.MachineName + "," + tempPath);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var response = await request.GetResponseAsync();

                string fn = Path.Combine(tempPath, FileOperationHelper.GetCleanFileName(comDocument.Name));

                // This keeps full paths at 259 characters or less while keeping the extension. For
                // example, a 300-character path ending in ".docx" becomes its first 254 characters
                // plus ".docx", which is 259 in total. A path with no dot is left as it is.
                if (fn.Length > 259)
                {
                    int lastIndex = fn.LastIndexOf(".");
                    if (lastIndex > -1)
                    {
                        var extension = fn.Substring(lastIndex);
                        var namePath = fn.Substring(0, fn.Length - extension.Length);
                        if (namePath.Length > 259 - extension.Length)
                        {
                            fn = namePath.Substring(0, 259 - extension.Length) + extension;
                        }
                    }
                }
                // FileMode.Create replaces an existing file with the same name. FileShare.None
                // keeps other processes out until the copy has finished.
                using ( FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None) )
                {
                    await response.GetResponseStream().CopyToAsync(fs);
                }

                // These stamps are what check-in compares against to decide whether the file
                // changed.
                File.SetCreationTime(fn, comDocument.CreationDateTime.Value.LocalDateTime);
                // The access time is also set to the modification time, so both match what the
                // server recorded for the latest content.
                File.SetLastWriteTime(fn, comDocument.ModificationDateTime.Value.LocalDateTime);
                File.SetLastAccessTime(fn, comDocument.ModificationDateTime.Value.LocalDateTime);
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
            return true;
        }

        /// <summary>
        /// This only fills the internal clipboardData. Nothing moves until Paste runs in the target
        /// folder.
        /// </summary>
        private void cutFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            PlaceDocumentsOnClipBoard(FileSystemOperationsEnum.Cut);
        }

        /// <summary>
        /// Copies or moves the documents put on the clipboard by Copy or Cut into the current
        /// folder (ProcessPasteOperation), then lists the folder again. A cut is pasted once.
        /// </summary>
        private async void pasteFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Paste needs a real folder. A null id, or any id below 1 (which covers the
                // negative special folders), returns at once.
                if (!_vm.ComFolderId.HasValue || _vm.ComFolderId.Value < 1) return;
                var comFolderId = _vm.ComFolderId.Value;
                // CommandHelper builds the request text from the target folder and the stored
                // clipboard text. An empty result means there is nothing to paste.
                var dataString = CommandHelper.GetDataString(comFolderId, clipboardData);
                if (dataString == "") return;
                await CommandHelper.PasteContentsFromClipboard(dataString, CompanyId);
                // A Copy stays in clipboardData and can be pasted again into other folders.
                if (clipboardData.StartsWith(FileSystemOperationsEnum.Cut.ToString()))
                {
                    clipboardData = "";
                }
                // The folder is loaded again through SetActiveFolder, so the pasted documents
                // appear and the grid filter is cleared.
                await SetActiveFolder(comFolderId, null);
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }

        private void copyFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            PlaceDocumentsOnClipBoard(FileSystemOperationsEnum.Copy);
        }
        private async void showTaskDocuments_ItemClick(object sender, ItemClickEventArgs e)
        {
            var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
            if (comDocument == null) return;
            await folderHierarchyView.ShowTaskDocuments(_vm.CompanyId, comDocument.Id);
        }
        /// <summary>
        /// Opens the note dialog modally for the focused row. After it closes, a note created for
        /// this same document sets HasNotes and redraws the grid row. The focused object and the
        /// grid row can be different instances, so both are updated.
        /// </summary>
        private void addNote_ItemClick(object sender, ItemClickEventArgs e)
        {
            var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
            if (comDocument == null) return;

            MaintainNoteView dlg = new MaintainNoteView(CompanyId, (int)ObjectKindsEnum.File, comDocument.Id, NoticeTypeEnum.Note, comDocument.FolderPath + comDocument.Name);
            dlg.Owner = null;

            dlg.ShowDialog();

            if (dlg.ComDocumentId == comDocument.Id)
            {
                if (dlg.ComNoteId != null)
                {
                    comDocument.HasNotes = true;
                    int rowHandle = ElementDocuments.FindRowByValue("Id", comDocument.Id);
                    // Int32.MinValue is the "not found" handle tested here. The other handlers use
                    // IsValidRowHandle instead.
                    if (rowHandle != Int32.MinValue)
                    {
                        // loop in the item source and refresh
                        PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                        row.HasNotes = comDocument.HasNotes;
                        ElementDocuments.RefreshRow(rowHandle);
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as addNote, but only the dialog's note id is checked, not its document id,
        /// before HasReminders is set.
        /// </summary>
        private void addReminder_ItemClick(object sender, ItemClickEventArgs e)
        {
            var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
            if (comDocument == null) return;

            MaintainNoteView dlg = new MaintainNoteView(CompanyId, (int)ObjectKindsEnum.File, comDocument.Id, NoticeTypeEnum.Reminder, comDocument.FolderPath + "\\" + comDocument.Name);
            dlg.Owner = null;
            dlg.ShowDialog();
            if (dlg.ComNoteId != null)
            {
                comDocument.HasReminders = true;
                int rowHandle = ElementDocuments.FindRowByValue("Id", comDocument.Id);
                if (rowHandle != Int32.MinValue)
                {
                    // loop in the item source and refresh
                    PseudoComDocument2 row = ElementDocuments.GetRow(rowHandle) as PseudoComDocument2;
                    row.HasReminders = comDocument.HasReminders;
                    ElementDocuments.RefreshRow(rowHandle);
                }
            }
        }

        /// <summary>
        /// After a notification is added, no row flag is changed and the grid is not redrawn.
        /// </summary>
        private void addNotification_ItemClick(object sender, ItemClickEventArgs e)
        {
            var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
            if (comDocument == null) return;
            MaintainNoteView dlg = new MaintainNoteView(CompanyId, (int)ObjectKindsEnum.File, comDocument.Id, NoticeTypeEnum.Notification, comDocument.FolderPath + comDocument.Name);
            dlg.Owner = null;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Downloads the current row read-only into the temp folder, stamps the file's times, and
        /// starts Outlook.exe with the /a switch and the quoted file path. Only a
        /// ConfigurationException is reported to the user.
        /// </summary>
        private async void sendFileToOutlook_ItemClick(object sender, ItemClickEventArgs e)
        {
            PseudoComDocument2 comDocument = ElementDocuments.CurrentItem as PseudoComDocument2;
            if (comDocument == null) return;
            try
            {
                string requiredAccessType = RequiredAccessTypesEnum.Readonly.ToString();
                var uriString = Branding.ApiBaseUri + "api/downloaddocumentlatestcontent/" + CompanyId + "/" + comDocument.Id + "/" + requiredAccessType + "?timespanoffset=" + DateTimeOffset.Now.Offset.TotalMilliseconds + "&purpose=SendFileToOutlook";
                var uri = new Uri(uriString);
                var request = WebRequest.CreateHttp(uri);
                request.Method = "POST";
                request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                // The request body is left empty: the stream is only opened and closed.
                // ExtractFile, by contrast, writes the machine name and path.
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                var response = await request.GetResponseAsync();

                var tempPath = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);

                // No 259-character trim is applied to this path, unlike ExtractFile.
                string fn = Path.Combine(tempPath, FileOperationHelper.GetCleanFileName(comDocument.Name));

                using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await response.GetResponseStream().CopyToAsync(fs);
                }

                File.SetCreationTime(fn, comDocument.CreationDateTime.Value.LocalDateTime);
                File.SetLastWriteTime(fn, comDocument.ModificationDateTime.Value.LocalDateTime);
                File.SetLastAccessTime(fn, comDocument.ModificationDateTime.Value.LocalDateTime);

                // The path is wrapped in quotes so that a path with spaces stays one argument.
                String[] arguments = { "/a", "\"" + fn + "\"" };
                System.Diagnostics.Process.Start("Outlook.exe", String.Join(" ", arguments));

            }
            catch (Exception exc)
            {
                // Only configuration errors are shown. Any other failure, such as Outlook not
                // starting, is silently ignored.
                if (exc is ConfigurationException)
                {
                    var msg = ExceptionHelper.GetCustomMessage(exc);
                    MessageBox.Show(msg, "Error");
                }
            }
        }

        /// <summary>
        /// Downloads every selected row read-only into the temp folder, then hands that folder to
        /// App.SendToOrg together with the SendTo mail shortcut found in the user's application
        /// data.
        /// </summary>
        private async void sendFileToMailRecipient_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (ElementDocuments.SelectedItems == null || ElementDocuments.SelectedItems.Count == 0) return;
            
            try
            {
                var tempPath = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);

                string fn;

                string requiredAccessType = RequiredAccessTypesEnum.Readonly.ToString();

                // Downloads run in turn. A failure on any row jumps to the catch, so the mail step
                // never runs for that click.
                foreach (var selectedItem in ElementDocuments.SelectedItems)
                {
                    var comDocument = selectedItem as PseudoComDocument2;
                    
                    var uriString = Branding.ApiBaseUri + "api/downloaddocumentlatestcontent/" + CompanyId + "/" + comDocument.Id + "/" + requiredAccessType + "?timespanoffset=" + DateTimeOffset.Now.Offset.TotalMilliseconds + "&purpose=SendFileToMailRecipient";
                    var uri = new Uri(uriString);
                    var request = WebRequest.CreateHttp(uri);
                    request.Method = "POST";
                    request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                    using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    var response = await request.GetResponseAsync();

                    var cleanName = FileOperationHelper.GetCleanFileName(comDocument.Name);
                    fn = Path.Combine(tempPath, cleanName);

                    using (System.IO.FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await response.GetResponseStream().CopyToAsync(fs);
                    }

                    File.SetCreationTime(fn, comDocument.CreationDateTime.Value.LocalDateTime);
                    File.SetLastWriteTime(fn, comDocument.ModificationDateTime.Value.LocalDateTime);
                    File.SetLastAccessTime(fn, comDocument.ModificationDateTime.Value.LocalDateTime);
                }
                String appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Both known names of the SendTo mail shortcut are tried. If neither exists,
                // nothing is sent.
                string mapiMailPath = appData + @"\Microsoft\Windows\SendTo\Mail Recipient.MAPIMail";
                if (!File.Exists(mapiMailPath))
                {
                    mapiMailPath = appData + @"\Microsoft\Windows\SendTo\MailRecipient.MAPIMail";
                }
                // The temp folder is passed with a trailing backslash, not a list of the
                // downloaded files.
                if (File.Exists(mapiMailPath))
                {
                    // send the files as attachments to the mail recipient
                    Nordetra.App.SendToOrg(tempPath + "\\", mapiMailPath);
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// After checking that a live archive database exists and that the user confirms, it sends
        /// the ids of the selected unlocked, live rows to ArchiveComDocuments. Those rows are then
        /// removed from the grid.
        /// </summary>
        private async void archiveFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var itemCollection = ElementDocuments.SelectedItems;
                if (itemCollection == null) return;
                if (itemCollection.Count == 0) return;

                // Without a live archive database the action stops before the confirmation is
                // shown.
                ComArchiveDatabase comArchiveDatabase = await RepositoryServer.GetComArchiveDatabase_Live(CompanyId);
                if (comArchiveDatabase == null)
                {
                    MessageBox.Show("Archive Database does not exists. Kindly ask your administrator to create one, in order to enable archiving!", "Archival Missing Prerequisite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // No is the default button, so pressing Enter cancels the archive.
                if (
                    MessageBox.Show("This is irreversible process. Do you want to proceed with archival of selected document(s)?", "Archive Document(s) Confirmation?",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    return;

                string csv = null;
                List<PseudoComDocument2> comDocuments = new List<PseudoComDocument2>();
                foreach (var selectedItem in itemCollection)
                {
                    var comDocument = selectedItem as PseudoComDocument2;
                    if (comDocument.LockType != null)
                    {
                        continue;
                    }
                    // Archiving takes only unlocked, live rows. The rest are skipped silently.
                    if (comDocument.ObjectState != (int)ObjectStatesEnum.Live)
                    {
                        continue;
                    }
                    comDocuments.Add(comDocument);
                    if (csv != null)
                    {
                        csv += ",";
                    }
                    // This builds an id list such as "12,15". It stays null when nothing
                    // qualifies, so no request is sent.
                    csv += comDocument.Id.ToString();
                }
                if (csv != null)
                {
                    var em = App.EntityManagerProvider.GetCompany(CompanyId);
                    // The body is JSON such as {"comDocumentIds":"12,15"}: a single comma-joined
                    // string, not an array.
                    var comDocumentIds = new { comDocumentIds = csv };
                    var stringToJson = JsonConvert.SerializeObject(comDocumentIds);
                    var content = new StringContent(stringToJson, Encoding.UTF8, "application/json");
                    var response = await em.DataService.HttpClient.PostAsync("ArchiveComDocuments", content);

                    // For a 400 response the body is read to detect the company-not-live message.
                    // Every failure throws, so no row is removed.
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.ReasonPhrase == "Bad Request")
                        {
                            if (response.Content != null)
                            {
                                Task<string> responseString = response.Content.ReadAsStringAsync();
                                if (responseString.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                                {
                                    throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                                }
                            }
                        }
                        throw new Exception(response.ReasonPhrase);
                    }

                    // delete archived files from itemsource
                    foreach (var comDocument in comDocuments)
                    {
                        // Only the rows sent in the request are removed. Locked or non-live rows
                        // that were skipped stay in the grid.
                        _vm.ComDocuments.Remove(comDocument);
                    }
                }
            }
            catch (AggregateException exc)
            {
                foreach (var exception in exc.Flatten().InnerExceptions)
                {
                    System.Windows.MessageBox.Show(exception.Message, "Error archiving the file", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Deletes the selected rows that are unlocked and live, after checking the folder's Delete
        /// operation and asking once for confirmation. It returns true on every path and reports
        /// server failures by throwing to deleteFiles_ItemClick.
        /// </summary>
        private async Task<bool> DeleteDocuments()
        {
            ComDocumentClass comInternalDocumentClass =
                RepositoryLocal.GetComDocumentClass_ByName(_vm.CompanyId, "Task Document");
            long comInternalDocumentId = comInternalDocumentClass.Id;

            ComDocumentClass comTaskClass =
                RepositoryLocal.GetComDocumentClass_ByName(_vm.CompanyId, "Task");
            long comTaskClassId = comTaskClass.Id;

            var itemCollection = ElementDocuments.SelectedItems;
            if (itemCollection == null) return true;
            if (itemCollection.Count == 0) return true;

            string allowedOperations = folderHierarchyView.GetAllowedOperationsForCurrentNode();
            List<string> ops = allowedOperations.Split(',').ToList();
            // Without the Delete operation on the current folder, nothing happens and no message
            // is shown.
            if (!ops.Any(o => o == ((int)OperationTypesEnum.Delete).ToString()))
            {
                return true;
            }

            string csv = null;
            List<PseudoComDocument2> comDocuments = new List<PseudoComDocument2>();

            bool showLockedMessage = false;
            foreach (var selectedItem in itemCollection)
            {
                var comDocument = (PseudoComDocument2)selectedItem;


                // Locked rows are skipped and reported once after the loop. Rows that are not live
                // are skipped silently.
                if (comDocument.LockType != null)
                {
                    showLockedMessage = true;
                    continue;
                }
                if (comDocument.ObjectState != (int)ObjectStatesEnum.Live)
                {
                    continue;
                }

                comDocuments.Add(comDocument);
                if (csv != null)
                {
                    csv += ",";
                }
                csv += comDocument.Id.ToString();
            }


            if (showLockedMessage)
            {
                // The locked-rows message is shown before the confirmation, so the user sees it
                // even when no row is left to delete.
                System.Windows.MessageBox.Show("Locked documents can’t be deleted!", "Delete Document(s)", MessageBoxButton.OK,
                   MessageBoxImage.Asterisk);
            }
            if (csv != null)
            { 
                // Confirmation is asked only when at least one row qualifies.
                if (
                    System.Windows.MessageBox.Show("Are you sure, you want to delete the selected document(s)?", "Delete Document(s) Confirmation?",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    return true;
                var em = App.EntityManagerProvider.GetCompany(CompanyId);
                var comDocumentIds = new { comDocumentIds = csv };
                var stringToJson = JsonConvert.SerializeObject(comDocumentIds);
                var content = new StringContent(stringToJson, Encoding.UTF8, "application/json");
                // This uses the same comma-joined id JSON as archiving, sent to
                // DeleteComDocuments.
                var response = await em.DataService.HttpClient.PostAsync("DeleteComDocuments", content);
                if (!response.IsSuccessStatusCode)
                {
                    if (response.ReasonPhrase == "Bad Request")
                    {
                        if (response.Content != null)
                        {
                            Task<string> responseString = response.Content.ReadAsStringAsync();
                            if (responseString.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                            {
                                throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                            }
                        }
                    }
                    throw new Exception(response.ReasonPhrase);
                }

                // delete deleted files from itemsource
                foreach (var comDocument in comDocuments)
                {
                    _vm.ComDocuments.Remove(comDocument);
                }
            }
            return true;
        }
       
        /// <summary>
        /// Errors thrown by DeleteDocuments end up here. Aggregate errors show one box for each
        /// inner message, and other errors go through ExceptionHelper.
        /// </summary>
        private async void deleteFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var itemCollection = ElementDocuments.SelectedItems;

                if (itemCollection == null) return;

                await DeleteDocuments();
            }
            catch (AggregateException exc)
            {
                foreach (var exception in exc.Flatten().InnerExceptions)
                {
                    System.Windows.MessageBox.Show(exception.Message, "Error Deleting the Document", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Restores one deleted document. It checks the folder's Delete operation, asks for
        /// confirmation and posts RestoreComDocument. On a name conflict it asks for a target
        /// folder and posts RestoreComDocumentTo instead.
        /// </summary>
        private async void restoreFile_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var itemCollection = ElementDocuments.SelectedItems;
                if (itemCollection == null) return;

                // Only one document can be restored at a time.
                if (itemCollection.Count > 1)
                {
                    MessageBox.Show("Multiple documents can not be restored!", "Restore Document(s) Confirmation",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
                if (comDocument == null) return;
                // A focused row that is not in the Deleted state is ignored without a message.
                if (comDocument.ObjectState != (int)ObjectStatesEnum.Deleted)
                {
                    return;
                }

                string allowedOperations = folderHierarchyView.GetAllowedOperationsForCurrentNode();
                List<string> ops = allowedOperations.Split(',').ToList();
                // Restoring requires the Delete operation on the current folder.
                if (!ops.Any(o => o == ((int)OperationTypesEnum.Delete).ToString()))
                {
                    return;
                }

                if (
                    MessageBox.Show("Are you sure, you want to restore document \"" + comDocument.Name + "\"?",
                    "Restore Document Confirmation?", MessageBoxButton.YesNo, MessageBoxImage.Warning,
                    MessageBoxResult.No) == MessageBoxResult.No)
                    return;
                var em = App.EntityManagerProvider.GetCompany(CompanyId);
                // The body is JSON such as {"comDocumentId":42}.
                var comDocumentId = new { comDocumentId = comDocument.Id };
                var stringToJson = JsonConvert.SerializeObject(comDocumentId);
                var content = new StringContent(stringToJson, Encoding.UTF8, "application/json");
                var response = await em.DataService.HttpClient.PostAsync("RestoreComDocument", content);

                if (!response.IsSuccessStatusCode)
                {
                    if (response.ReasonPhrase == "Bad Request")
                    {
                        if (response.Content != null)
                        {
                            Task<string> responseString = response.Content.ReadAsStringAsync();
                            if (responseString.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                            {
                                throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                            }
                        }
                    }

                    // On a name conflict, the user picks a live folder and the restore is retried
                    // into it. Cancelling the picker leaves the row in the list.
                    if (response.ReasonPhrase == ExceptionEnums.VeltevikExceptionFolderRestorationFailedNameOfFolderOrItsParentAlreadyExistsInLiveOrArchive.ToString() || response.ReasonPhrase == ExceptionEnums.VeltevikExceptionDocumentRestorationFailedNameOfDocumentAlreadyExistsInLive.ToString())
                    {
                        string msg = ExceptionHelper.GetCustomMessage(response.ReasonPhrase);
                        MessageBox.Show(msg, "Error while Restoring Folder", MessageBoxButton.OK, MessageBoxImage.Error);
                        // The picker is opened with ObjectStatesEnum.Live for the same company.
                        FolderSelectorView dlg1 = new FolderSelectorView(_vm.CompanyId, ObjectStatesEnum.Live);
                        if (dlg1.ShowDialog() == true)
                        {
                            // The retry body adds newComFolderParentId, which is the folder id
                            // chosen in the picker.
                            var restoreData = new { comDocumentId = comDocument.Id, newComFolderParentId = dlg1.SelectedFolderId };
                            stringToJson = JsonConvert.SerializeObject(restoreData);
                            content = new StringContent(stringToJson, Encoding.UTF8, "application/json");
                            response = await em.DataService.HttpClient.PostAsync("RestoreComDocumentTo", content);
                            if (!response.IsSuccessStatusCode)
                            {
                                if (response.ReasonPhrase == "Bad Request")
                                {
                                    if (response.Content != null)
                                    {
                                        Task<string> responseString = response.Content.ReadAsStringAsync();
                                        if (responseString.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                                        {
                                            throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                                        }
                                    }
                                }
                                throw new Exception(response.ReasonPhrase);
                            }
                            _vm.ComDocuments.Remove(comDocument);
                        }
                        // After the conflict path the method returns whether or not the retry ran,
                        // so the generic failure below is skipped.
                        return;
                    }

                    throw new Exception(response.ReasonPhrase);
                }

                // delete restored document from itemsource
                _vm.ComDocuments.Remove(comDocument);
            }
            catch (AggregateException exc)
            {
                foreach (var exception in exc.Flatten().InnerExceptions)
                {
                    System.Windows.MessageBox.Show(exception.Message, "Error Restoring the Document", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }
        private void FileView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A is swallowed, so the grid does not select all rows at once.
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Turns the selection into clipboardData: tab-separated text that names the operation and
        /// each document id. Paste later passes this text to CommandHelper.
        /// </summary>
        public void PlaceDocumentsOnClipBoard(FileSystemOperationsEnum operation)
        {
            // Cleared first, so an aborted or empty operation leaves no older data to paste.
            clipboardData = "";
            if (ElementDocuments.View != null)
            {
                var s = operation.ToString();
                bool seperatorAdded = false;
                foreach (var selectedItem in ElementDocuments.SelectedItems)
                {
                    PseudoComDocument2 comDocument = selectedItem as PseudoComDocument2;

                    // Any deleted (4), read-only (2) or state-0 row aborts the whole operation,
                    // and clipboardData stays empty.
                    if (comDocument.ObjectState == 4 || comDocument.ObjectState == 2 || comDocument.ObjectState == 0)
                    {
                        MessageBox.Show("Operation not allowed on " + ((ObjectStatesEnum)comDocument.ObjectState).ToString() + " file.", "File Operations", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // The Task Document class is looked up by name once for each selected row.
                    ComDocumentClass comDocumentClass = RepositoryLocal.GetComDocumentClass_ByName(_vm.CompanyId, "Task Document");
                    long comDocumentClassIdTaskDocument = comDocumentClass.Id;

                    // Task documents are left out of the clipboard text without any message.
                    if (comDocument.ComDocumentClassId != comDocumentClassIdTaskDocument)
                    {
                        if (!seperatorAdded)
                        {
                            // The text format is the operation name, then "\t\t\t" before the
                            // first entry and "\t\t" between entries. Each entry is "File\t" plus
                            // the id. For example, copying ids 5 and 7 gives
                            // "Copy\t\t\tFile\t5\t\tFile\t7".
                            s += "\t\t\t";
                            seperatorAdded = true;
                        }
                        else
                        {
                            s += "\t\t";
                        }
                        s += ObjectKindsEnum.File.ToString() + "\t" + comDocument.Id;
                    }
                }
                // When no rows other than task documents are selected, clipboardData is just the
                // operation name, for example "Copy". The menu still offers Paste, because the
                // string is not empty.
                clipboardData = s;
            }
        }

        private void GridControlNotes_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "ObjectNamePathLocation")
                    {
                        // ObjectKind 1 rows take their path and icon from the row. Other kinds use
                        // the company icon, and the closed image for dual-state icons.
                        if (Convert.ToInt32(e.GetListSourceFieldValue("ObjectKind")) == 1)
                        {
                            e.Value = e.GetListSourceFieldValue("ObjectNamePathLocation");
                        }
                        return;

                    }
                    if (e.Column.FieldName == "Attachments")
                    {
                        if (Convert.ToInt32(e.GetListSourceFieldValue("ObjectKind")) == 1)
                        {
                            var hasAttachments = Convert.ToBoolean(e.GetListSourceFieldValue("HasAttachments"));
                            if (hasAttachments)
                            {
                                e.Value = new DXImageExtension { Image = new DXImageConverter().ConvertFrom("Attach_16x16.png") as DXImageInfo }.ProvideValue(null) as ImageSource;
                            }
                            else
                            {
                                e.Value = FileIconManager.FindIconForFilename(Convert.ToString(e.GetListSourceFieldValue("ObjectName")), false);
                            }
                        }
                        else
                        {
                            // A missing icon leaves the cell empty.
                            var comIconId = Convert.ToInt32(e.GetListSourceFieldValue("ComIconId"));
                            var comIcon = RepositoryLocal.GetComIconById(_vm.CompanyId, comIconId);

                            if (comIcon != null)
                            {
                                if (!comIcon.IsDualState)
                                {
                                    e.Value = comIcon.Bitmap;
                                }
                                else
                                {
                                    e.Value = comIcon.BitmapClose;
                                }
                            }
                        }
                        return;

                    }

                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }

        }

        private async void DocumentProperties_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var comDocument = ElementDocuments.GetFocusedRow() as PseudoComDocument2;
                if (comDocument == null)
                    return;

                MaintainDocumentView frm = new MaintainDocumentView( _vm.CompanyId, null, null, comDocument.FolderId, comDocument.Id);
                
                frm.Owner = null;
                if (frm.ShowDialog() == true)
                {
                    // The dialog's returned id is reloaded and refocused, not necessarily the row
                    // that was clicked.
                    var id = frm.comDocumentId;
                    // The view model reloads the document before the row is redrawn, so the grid
                    // shows the saved properties.
                    await _vm.UpdateDocument(id);
                    int rowId = ElementDocuments.FindRowByValue("Id", id);

                    if (ElementDocuments.IsValidRowHandle(rowId))
                    {
                        ElementDocuments.RefreshRow(rowId);
                        ElementDocuments.View.FocusedRowHandle = rowId;
                    }
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }

        }
        /// <summary>
        /// Shared by the notes and reminders handlers. It opens the dialog modally and changes no
        /// row flags afterwards.
        /// </summary>
        private void OpenNotes(int objectKind, long objectId, string namePath, NoticeTypeEnum noticeType)
        {
            MaintainNoteView dlg = new MaintainNoteView(CompanyId, objectKind, objectId, noticeType, namePath);
            dlg.Owner = null;
            dlg.ShowDialog();
        }
        private void DocumentsOpenRemindersClick(object sender, RoutedEventArgs e)
        {
            PseudoComDocument2 comDocument = ElementDocuments.CurrentItem as PseudoComDocument2;
            if (comDocument == null) return;
            OpenNotes((int)ObjectKindsEnum.File, comDocument.Id, comDocument.FolderPath + "\\" + comDocument.Name, NoticeTypeEnum.Reminder);
        }

        private void DocumentsOpenNotesClick(object sender, RoutedEventArgs e)
        {
            PseudoComDocument2 comDocument = ElementDocuments.CurrentItem as PseudoComDocument2;
            if (comDocument == null) return;
            OpenNotes((int)ObjectKindsEnum.File, comDocument.Id, comDocument.FolderPath + "\\" + comDocument.Name, NoticeTypeEnum.Note);
        }

        /// <summary>
        /// Takes the row from the clicked cell's data context and falls back to the current item.
        /// It then asks the main window to open the explorer at that document's folder and id, with
        /// the current object state and no search text.
        /// </summary>
        private void DocumentLocation_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var comDocument = (((sender as FrameworkElement)?.DataContext as DevExpress.Xpf.Grid.EditGridCellData)?.RowData?.Row ?? ElementDocuments.CurrentItem) as PseudoComDocument2;
            if (comDocument == null)
            {
                return;
            }

            var mwin = Window.GetWindow(this) as MainWindow;
            mwin.OpenExplorer(CompanyId, comDocument.FolderId, comDocument.Id, null, ConsolidatedObjectState,false);
        }

        /// <summary>
        /// The upload itself is done by the tree for the given folder id. This method is async
        /// void, so callers cannot wait for it to finish.
        /// </summary>
        public async void UploadFiles(long fldrIdValue, WindowsObject[] toArray)
        {
            await folderHierarchyView.UploadFiles(fldrIdValue, toArray);
        }

        private void GridDragDropManager_OnStartDrag(object sender, DevExpress.Xpf.Grid.DragDrop.GridStartDragEventArgs e)
        {
            try
            {
                // The Cut check comes first, so in a folder without Cut no row can be dragged,
                // whatever its state.
                string allowedOperations = folderHierarchyView.GetAllowedOperationsForCurrentNode();
                List<string> ops = allowedOperations.Split(',').ToList();
                if (!ops.Any(o => o == ((int)OperationTypesEnum.Cut).ToString()))
                {
                    e.CanDrag = false;
                    return;
                }

                var pcd = e.Row as PseudoComDocument2;
                if (pcd == null)
                {
                    e.CanDrag = false;
                    return;
                }

                // Rows in state 2 or 4 cannot be dragged. Dragging also needs the Cut operation on
                // the current folder.
                if (pcd.ObjectState == 2 || pcd.ObjectState == 4)
                {
                    e.CanDrag = false;
                    return;
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementDocuments_OnSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                if (ElementDocuments.View != null)
                {
                    if (ElementDocuments.SelectedItems == null) return;
                    if (ElementDocuments.SelectedItems.Count == 0) return;
                    List<long> itemsToBeRemoved = new List<long>();
                    // The first selected row sets the ActionOnModification that every other
                    // selected row must match. Rows that differ are unselected after one message.
                    int actionOnModificationFirst = ((PseudoComDocument2)ElementDocuments.SelectedItems[0]).ActionOnModification;
                    foreach (var selectedItem in ElementDocuments.SelectedItems)
                    {
                        PseudoComDocument2 comDocument = selectedItem as PseudoComDocument2;
                        // For example, if SelectedItems lists A (0), B (3) and C (0), the first
                        // value is 0, so only B is collected for unselecting.
                        if (actionOnModificationFirst != comDocument.ActionOnModification)
                        {
                            var rateItem = selectedItem as PseudoComDocument2;
                            itemsToBeRemoved.Add(comDocument.Id);
                        }
                    }
                    // The message is shown once, however many rows differ, and e.Handled is set
                    // only in that case.
                    if (itemsToBeRemoved.Count > 0)
                    {
                        System.Windows.MessageBox.Show("Task and normal documents can not be selected together.", "File Operations", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        e.Handled = true;
                    }

                    foreach (var comDocumentId in itemsToBeRemoved)
                    {
                        int rowHandle = ElementDocuments.FindRowByValue("Id", comDocumentId);
                        if (ElementDocuments.IsValidRowHandle(rowHandle))
                        {
                            ElementDocuments.UnselectItem(rowHandle);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                var msg = ExceptionHelper.GetCustomMessage(exc);
                MessageBox.Show(msg, "Error");
            }
        }
        #endregion
    }
}
