/*
 * Backs an explorer view for one company by tracking the active folder, the documents listed for
 * it and whether they may be shown. The constructor stores the company id and object state, and
 * Init then loads the logged-in user by the authenticated user name. SetActiveFolder fills
 * ComDocuments either from a static pseudo-folder (ids below 1) or from a real folder fetched from
 * the server, then raises ShowDocuments. The ShowDocuments getter combines the folder id, the
 * folder kind and the folder's allowed operations. A version counter shared by SetActiveFolder
 * calls discards results from any call a newer call has overtaken.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Printing;
using NHotkey;
using NHotkey.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Nordetra.Models;
using Nordetra.Models.Master;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Helpers;
using Nordetra.Extensions;

using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Core.Native;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors;
using DevExpress.XtraSpreadsheet;
using System.Dynamic;
using System.Windows.Threading;

namespace Nordetra.Views.Main
{
    //==================================================================================
    //==================================================================================
    //==================================================================================
    public class ExplorerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set through CurrentFolder by SetActiveFolder. Location and ShowDocuments read it when
        /// the folder id is positive.
        /// </summary>
        private ComFolder _currentFolder = null;

        private ObservableCollection<PseudoComDocument2> _comDocuments = new ObservableCollection<PseudoComDocument2>();

        //==================================================================================
        public ObjectStatesEnum ConsolidatedObjectState { get; set; }

        private bool _hasSelectedFolders = false;

        public bool HasSelectedFolders
        {
            get { return _hasSelectedFolders; }
            set
            {
                _hasSelectedFolders = value;
                RaisePropertyChanged("HasSelectedFolders");
            }
        }

        private List<TreeListNode> _selectedNodes = null;

        public List<TreeListNode> SelectedNodes
        {
            get { return _selectedNodes; }
            set
            {
                _selectedNodes = value;
                RaisePropertyChanged("SelectedNodes");
            }
        }

        //==================================================================================
        // Read from MstUser where UserName = AuthenticationToken.Username
        //==================================================================================
        MstUser _loggedInUser;
        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }

        public string Location
        {
            get
            {
                // Location is null until a folder has been chosen. Ids below 1 name static
                // pseudo-folders, so the enum member's name is shown. Positive ids use the fetched
                // folder's NamePath, which requires CurrentFolder to be set.
                if (!ComFolderId.HasValue) return null;

                if (ComFolderId.Value < 1)
                {
                    return ((ComStaticFoldersEnum)ComFolderId.Value).ToString();
                }
                else
                {
                    return CurrentFolder.NamePath;
                }
            }
        }

        #region Constructor

        /// <summary>
        /// Lock object taken around each AddRange into ComDocuments in SetActiveFolder.
        /// </summary>
        public object obj = new object();
        /// <summary>
        /// Incremented on every SetActiveFolder call. A call whose captured number no longer
        /// matches after an await knows that a newer call has started.
        /// </summary>
        private int _setActiveFolderVersion = 0;
        /// <summary>
        /// Only stores the company and object state. Init must be awaited before LoggedInUser is
        /// available.
        /// </summary>
        public ExplorerViewModel(long companyId, ObjectStatesEnum consolidatedObjectState) : base()
        {
            CompanyId = companyId;
            ConsolidatedObjectState = consolidatedObjectState;
        }

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        long _companyId;
        public long CompanyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;
                RaisePropertyChanged("CompanyId");
            }
        }
        long? _comFolderId;
        public long? ComFolderId
        {
            get { return _comFolderId; }
            set
            {
                _comFolderId = value;
                // Only Location is announced, since it is derived from this id; CurrentFolder
                // raises its own notification.
                RaisePropertyChanged("Location");
            }
        }

        public ComFolder CurrentFolder
        {
            get { return _currentFolder; }
            set
            {
                _currentFolder = value;
                RaisePropertyChanged("CurrentFolder");
            }
        }

        bool _isWaitIndicatorVisible;
        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set
            {
                _isWaitIndicatorVisible = value;
                RaisePropertyChanged("IsWaitIndicatorVisible");
            }
        }

        string _waitIndicatorText;
        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set
            {
                _waitIndicatorText = value;
                RaisePropertyChanged("WaitIndicatorText");
            }
        }

        string _memoText;
        public string MemoText
        {
            get { return _memoText; }
            set
            {
                _memoText = value;
                RaisePropertyChanged("MemoText");
            }
        }

        string _reminderMemoText;
        public string ReminderMemoText
        {
            get { return _reminderMemoText; }
            set
            {
                _reminderMemoText = value;
                RaisePropertyChanged("ReminderMemoText");
            }
        }
        #endregion

        #region Collections

        public ObservableCollection<PseudoComDocument2> ComDocuments
        {
            get { return _comDocuments; }
            set
            {
                _comDocuments = value;
                RaisePropertyChanged("ComDocuments");
            }
        }
        #endregion

        #region Methods

        //==================================================================================
        public async Task<bool> Init()
        {
            // The user is looked up on the server by the name held in AuthenticationToken.
            LoggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);

            return true;
        }
        //==================================================================================
        public async Task<bool> SetActiveFolder(long folderId, long? comTaskId)
        {
            // Example: a click on folder 5 takes version 1 and awaits its fetch, then a click on a
            // static folder takes version 2. When the first fetch returns, 1 differs from 2, so
            // that call returns true without touching CurrentFolder or ComDocuments, and the newer
            // call's list stands.
            int version = ++_setActiveFolderVersion;
            // The list is emptied at once, before any await, so the view never shows the previous
            // folder's documents while the new ones load.
            ComDocuments.Clear();

            if (folderId < 1)
            {
                // For static folders the id is set before fetching, so Location updates
                // immediately. Ids below 1 other than RecentDocuments and LockedDocuments leave
                // the list empty.
                ComFolderId = folderId;

                if (folderId == (long)ComStaticFoldersEnum.RecentDocuments)
                {
                    var tmp = await RepositoryServer.GetComRecentDocuments(CompanyId);
                    if (version != _setActiveFolderVersion) return true;
                    // The query result is materialised outside the lock, so the lock covers only
                    // the insertion.
                    var tmpList = tmp.ToList();

                    lock (obj)
                    {
                        ComDocuments.AddRange(tmpList);
                    }

                }
                else if (folderId == (long)ComStaticFoldersEnum.LockedDocuments)
                {

                    var tmp = await RepositoryServer.GetComLockedDocuments(CompanyId);
                    if (version != _setActiveFolderVersion) return true;
                    var tmpList = tmp.ToList();

                    lock (obj)
                    {
                        ComDocuments.AddRange(tmpList);
                    }
                }
            }
            else
            {
                // We need CurrentFolder also in case the FolderKind holds no documents.
                // In that case we don't need to read the documents.
                var fetchedFolder = await RepositoryComFolder.FetchFolder(CompanyId, folderId, "", "");
                // Checked before CurrentFolder is assigned, so an overtaken call cannot replace
                // the folder chosen by a newer call.
                if (version != _setActiveFolderVersion) return true;
                CurrentFolder = fetchedFolder;

                if (CurrentFolder == null)
                {
                    // A missing folder returns false without updating ComFolderId or raising
                    // ShowDocuments, and the list stays cleared.
                    return false;
                }

                ComFolderId = CurrentFolder.Id;

                // If FolderKind is one that holds documents (Folder, Entity, EntityGroupHead or TemplateFolder)...
                if (CurrentFolder.FolderKind == (long)FolderKindsEnum.Folder || CurrentFolder.FolderKind == (long)FolderKindsEnum.Entity || CurrentFolder.FolderKind == (long)FolderKindsEnum.EntityGroupHead || CurrentFolder.FolderKind == (long)FolderKindsEnum.TemplateFolder)
                {
                    // Documents are filtered by the optional task id and by
                    // ConsolidatedObjectState, which is passed as its integer value.
                    var tmp = await RepositoryServer.GetComDocuments_By_FolderId(CompanyId, CurrentFolder.Id, comTaskId, (int)ConsolidatedObjectState);
                    if (version != _setActiveFolderVersion) return true;
                    var tmpList = tmp.ToList();

                    lock (obj)
                    {
                        ComDocuments.AddRange(tmpList);
                    }
                }
            }

            // ShowDocuments has no field, so raising it here makes the view re-run its getter
            // against the new folder id and CurrentFolder. Overtaken calls return earlier and skip
            // this.
            RaisePropertyChanged("ShowDocuments");
            return true;
        }

        //==================================================================================
        public bool ShowDocuments
        {
            get
            {
                try
                {
                    // Ids -2 and -1, and no folder at all, hide the list. An id of 0 and ids below
                    // -2 fall through to the final branch and show it.
                    if (ComFolderId == -2 || ComFolderId == -1 || ComFolderId == null)
                    {
                        return false;
                    }
                    else if (ComFolderId > 0)
                    {
                        // The structural Nordetra, Site and Cabinet folders never show documents,
                        // whatever their permissions.
                        if (CurrentFolder.FolderKind == (long)FolderKindsEnum.Nordetra || CurrentFolder.FolderKind == (long)FolderKindsEnum.Site || CurrentFolder.FolderKind == (long)FolderKindsEnum.Cabinet)
                        {
                            return false;
                        }
                        else
                        {
                            if (CurrentFolder.AllowedOperations == null)
                            {
                                // Allowed operations are fetched on demand, once per folder
                                // object. The call runs on the thread pool and the getter blocks
                                // on Result until it completes, then caches the string on the
                                // folder.
                                var getAllowedOperationsTask = Task.Run(() => RepositoryServer.GetAllowedOperations_ByFolderId(CompanyId, CurrentFolder.Id));
                                CurrentFolder.AllowedOperations = getAllowedOperationsTask.Result;
                                // Assigning AllowedOperations marks the Breeze entity as modified.
                                // Resetting its state to Unchanged keeps this cached value from
                                // being treated as a pending edit by a later SaveChanges.
                                CurrentFolder.EntityAspect.EntityState = Breeze.Sharp.EntityState.Unchanged;
                            }

                            // AllowedOperations is a comma-separated list of integer codes, and
                            // documents show only when one token equals the Read code as text. For
                            // example, tokens 3 and 7 match only if Read's value is 3 or 7. An
                            // empty string yields a single empty token and so hides the documents.
                            var allowedOperations = CurrentFolder.AllowedOperations.Split(',').ToList<string>();
                            if (allowedOperations.Any(o => o == ((int)ComUserFolderAssignmentsEnum.Read).ToString()))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from the blocking fetch, is shown in a message
                    // box, and the documents are hidden.
                    string errorMessage = ExceptionHelper.GetCustomMessage(e);
                    System.Windows.MessageBox.Show(errorMessage, "Error");
                    return false;
                }
            }
        }

        //==================================================================================
        public async Task<bool> SaveChanges()
        {
            // Saves the pending changes of this company's context. True is returned only after the
            // save completes, and any error propagates to the caller.
            await RepositoryContext.SaveChanges(CompanyId);

            return true;
        }
        //==================================================================================
        public async Task<bool> UpdateDocument(long comDocumentId)
        {
            // The old entry is removed before the server fetch, so it is absent while the call
            // awaits, and the refreshed document is appended at the end rather than at its former
            // position. An id not in the list removes nothing, and the fetched document is simply
            // added.
            PseudoComDocument2 tmp = ComDocuments.FirstOrDefault(p => p.Id == comDocumentId);
            ComDocuments.Remove(tmp);
            var comDocument = await RepositoryServer.GetPseudoComDocument2_ById(CompanyId, comDocumentId);
            ComDocuments.Add(comDocument);

            return true;
        }
        //==================================================================================
        #endregion
        //==================================================================================
        //==================================================================================
    }
}
