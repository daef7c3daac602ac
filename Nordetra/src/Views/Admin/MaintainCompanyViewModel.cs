/*
 * Backs the company dialog. Init first reads the master database name, then either creates a new
 * company or loads an existing one; this sets the MstCompany that every company-scoped call reads
 * as CompanyId. Each Init and Set method fetches entities from RepositoryServer, RepositoryLocal
 * or RepositoryCompany and replaces a whole ObservableCollection, whose setter raises
 * PropertyChanged so bound lists refresh. Folder rights appear as PseudoComFolderRole rows in
 * which IsAdded marks a right that is held. Inserts and deletes change the company's entities and
 * save them with RepositoryContext.SaveChanges(CompanyId).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Breeze.Sharp;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// View model of the company dialog: the master company (new, edited or viewed, see
    /// PrimaryModeOfOperation), its users and groups and their links, the folder rights of users
    /// and groups, the signed-in sessions and the archive databases.
    /// </summary>
    public class MaintainCompanyViewModel : INotifyPropertyChanged
    {
        private MstCompany _mstCompany;
        /// <summary>
        /// The mode string the view switches on: EmptyView until Init runs, then New, Edit or View
        /// as the methods below set it.
        /// </summary>
        private string _primaryModeOfOperation = "EmptyView";
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        /// <summary>
        /// All collections start empty rather than null, so bindings and the Count checks in
        /// InitUserGroupInfo work before any load.
        /// </summary>
        private ObservableCollection<ComUser> _users = new ObservableCollection<ComUser>();
        private ObservableCollection<ComGroup> _groups = new ObservableCollection<ComGroup>();
        private ObservableCollection<ComGroup> _userGroups = new ObservableCollection<ComGroup>();
        private ObservableCollection<ComUser> _groupUsers = new ObservableCollection<ComUser>();
        private ObservableCollection<MstSession> _mstSessions = new ObservableCollection<MstSession>();
        private ObservableCollection<ComArchiveDatabase> _comArchiveDatabases = new ObservableCollection<ComArchiveDatabase>();
        private ObservableCollection<PseudoComFolderRole> _folderRoles = new ObservableCollection<PseudoComFolderRole>();
        private ObservableCollection<PseudoComFolderRole> _folderGroupRoles = new ObservableCollection<PseudoComFolderRole>();
        private ObservableCollection<PseudoComFolderRole> _currentFolderRoles = new ObservableCollection<PseudoComFolderRole>();
        private ObservableCollection<UserGroupInfo> _userGroupInfo = new ObservableCollection<UserGroupInfo>();

        public event EventHandler OnRequestClose;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand ShowComUser { get; set; }
        public ICommand ShowComGroup { get; set; }
        public ICommand ShowRolebasedPermissionView { get; set; }
        public string MasterDatabaseName { get; private set; }
        public ComFolder Folder { get; set; }

        public MstCompany MstCompany { get { return _mstCompany; } set { _mstCompany = value; RaisePropertyChanged("MstCompany"); } }
        public string PrimaryModeOfOperation { get { return _primaryModeOfOperation; } set { _primaryModeOfOperation = value; RaisePropertyChanged("PrimaryModeOfOperation"); } }
        public bool IsWaitIndicatorVisible { get { return _isWaitIndicatorVisible; } set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); } }
        public string WaitIndicatorText { get { return _waitIndicatorText; } set { _waitIndicatorText = value; RaisePropertyChanged("WaitIndicatorText"); } }
        public ObservableCollection<ComUser> Users { get { return _users; } set { _users = value; RaisePropertyChanged("Users"); } }
        public ObservableCollection<ComGroup> Groups { get { return _groups; } set { _groups = value; RaisePropertyChanged("Groups"); } }
        public ObservableCollection<ComGroup> UserGroups { get { return _userGroups; } set { _userGroups = value; RaisePropertyChanged("UserGroups"); } }
        public ObservableCollection<ComUser> GroupUsers { get { return _groupUsers; } set { _groupUsers = value; RaisePropertyChanged("GroupUsers"); } }
        public ObservableCollection<MstSession> MstSessions { get { return _mstSessions; } set { _mstSessions = value; RaisePropertyChanged("MstSessions"); } }
        public ObservableCollection<ComArchiveDatabase> ComArchiveDatabases { get { return _comArchiveDatabases; } set { _comArchiveDatabases = value; RaisePropertyChanged("ComArchiveDatabases"); } }
        public ObservableCollection<PseudoComFolderRole> FolderRoles { get { return _folderRoles; } set { _folderRoles = value; RaisePropertyChanged("FolderRoles"); } }
        public ObservableCollection<PseudoComFolderRole> FolderGroupRoles { get { return _folderGroupRoles; } set { _folderGroupRoles = value; RaisePropertyChanged("FolderGroupRoles"); } }
        public ObservableCollection<PseudoComFolderRole> CurrentFolderRoles { get { return _currentFolderRoles; } set { _currentFolderRoles = value; RaisePropertyChanged("CurrentFolderRoles"); } }
        public ObservableCollection<UserGroupInfo> UserGroupInfo { get { return _userGroupInfo; } set { _userGroupInfo = value; RaisePropertyChanged("UserGroupInfo"); } }

        /// <summary>
        /// Throws NullReferenceException if read before Init or NewRecord has set MstCompany, so
        /// every company call below needs one of them to run first.
        /// </summary>
        private long CompanyId => MstCompany.Id;

        /// <summary>A new company when no id is given, else the company shown.</summary>
        public async Task<bool> Init(long? mstCompanyId)
        {
            var master = App.EntityManagerProvider.GetMaster();
            // FirstOrDefault leaves MasterDatabaseName null when the query returns no name.
            var names = await master.ExecuteQuery(new EntityQuery<string>().From("GetMasterDatabaseName"));
            MasterDatabaseName = names.FirstOrDefault();
            // A null id opens a blank company in New mode; any other id takes the company from the
            // local cache and shows it in View mode.
            if (mstCompanyId == null)
            {
                NewRecord();
            }
            else
            {
                MstCompany = RepositoryLocal.GetMstCompany_ById(mstCompanyId.Value);
                PrimaryModeOfOperation = "View";
            }
            // Always true; failures surface as exceptions from the awaited calls.
            return true;
        }

        public void NewRecord()
        {
            // Replaces MstCompany with a new entity from RepositoryCreator, so CompanyId now reads
            // that entity's Id.
            MstCompany = RepositoryCreator.NewCompany();
            PrimaryModeOfOperation = "New";
        }

        public void EditRecord()
        {
            PrimaryModeOfOperation = "Edit";
        }

        /// <summary>Saves the new company; the service creates and migrates its database.</summary>
        public async Task<bool> CreateCompany()
        {
            // The save runs before the cache refresh, and MstCompany.Id is read only after the
            // save has completed.
            await RepositoryContext.SaveChanges();
            await RepositoryBuildCache.RefreshComCache(MstCompany.Id);
            PrimaryModeOfOperation = "View";
            return true;
        }

        public async Task<bool> SaveChanges()
        {
            // Uses the overload without a company id, unlike the company-scoped saves below, then
            // returns to View mode.
            await RepositoryContext.SaveChanges();
            PrimaryModeOfOperation = "View";
            return true;
        }

        public void CancelChanges()
        {
            // Discards pending changes but leaves PrimaryModeOfOperation unchanged.
            RepositoryContext.RejectChanges();
        }

        public async Task<bool> InitUsers(bool fromServer)
        {
            // fromServer chooses a fresh fetch from the service over the locally cached users;
            // either way the collection is replaced, not merged.
            var users = fromServer ? await RepositoryServer.GetComUser_All(CompanyId) : RepositoryLocal.GetComUser_All(CompanyId);
            Users = new ObservableCollection<ComUser>(users);
            return true;
        }

        public async Task<bool> InitGroups(bool fromServer)
        {
            var groups = fromServer ? await RepositoryServer.GetComGroup_All(CompanyId) : RepositoryLocal.GetComGroup_All(CompanyId, true);
            Groups = new ObservableCollection<ComGroup>(groups);
            return true;
        }

        /// <summary>The groups a user can be put in; which ones he is in the view reads from the links.</summary>
        public Task<bool> InitUserGroups()
        {
            // Always read from the local cache, so the result is ready at once and returned as a
            // completed task.
            UserGroups = new ObservableCollection<ComGroup>(RepositoryLocal.GetComGroup_All(CompanyId, true));
            return Task.FromResult(true);
        }

        /// <summary>The users a group can hold; which ones it holds the view reads from the links.</summary>
        public Task<bool> InitGroupUsers()
        {
            GroupUsers = new ObservableCollection<ComUser>(RepositoryLocal.GetComUser_All(CompanyId));
            return Task.FromResult(true);
        }

        public async Task<bool> InitAllActiveUserSessions()
        {
            // Sessions are always fetched from the service for this company.
            MstSessions = new ObservableCollection<MstSession>(await RepositoryServer.GetAllActiveUserSessions(CompanyId));
            return true;
        }

        public async Task<bool> KillActiveUserSession(MstSession session)
        {
            // A null session returns false without calling the service.
            if (session == null)
                return false;
            // The service receives the session's MstUserSid, which is the user's key, not the
            // session's own Guid Sid.
            return await RepositoryServer.KillUserSession(session.MstUserSid);
        }

        public Task<bool> InitArchiveDatabases(bool fromServer)
        {
            // Delegates to GetAllArchiveDatabases, which always queries the service.
            return GetAllArchiveDatabases();
        }

        public async Task<bool> GetAllArchiveDatabases()
        {
            ComArchiveDatabases = new ObservableCollection<ComArchiveDatabase>(await RepositoryServer.GetComArchiveDatabase_All(CompanyId));
            return true;
        }

        /// <summary>Adds an archive database; the service creates it and closes the previous one.</summary>
        public async Task<bool> CreateArchiveDatabase()
        {
            // The new entity is created for CompanyId first, so the SaveChanges for that company
            // that follows includes it.
            RepositoryCreator.NewComArchiveDatabase(CompanyId);
            await RepositoryContext.SaveChanges(CompanyId);
            return true;
        }

        /// <summary>Every folder right a user holds in the company.</summary>
        public async Task<bool> InitUserPermission()
        {
            // Each fetched right becomes a row with IsAdded true, since every listed right is
            // held. The ?. operators give null names when a related role, user or folder is not
            // loaded.
            var rights = await RepositoryCompany.GetUserFolderRoles(CompanyId);
            FolderRoles = new ObservableCollection<PseudoComFolderRole>(rights.Select(p => new PseudoComFolderRole
            {
                ComFolderRoleId = p.ComFolderRoleId,
                ComFolderId = p.ComFolderId,
                ComUserSid = p.ComUserSid,
                Name = p.ComFolderRole?.Name,
                UserName = p.ComUser?.UserName,
                FolderNamePath = p.ComFolder?.NamePath,
                IsAdded = true
            }));
            return true;
        }

        /// <summary>Every folder right a group holds in the company.</summary>
        public async Task<bool> InitGroupPermission()
        {
            // Same mapping as InitUserPermission, keyed by ComGroupId and the group's name instead
            // of the user's.
            var rights = await RepositoryCompany.GetGroupFolderRoles(CompanyId);
            FolderGroupRoles = new ObservableCollection<PseudoComFolderRole>(rights.Select(p => new PseudoComFolderRole
            {
                ComFolderRoleId = p.ComFolderRoleId,
                ComFolderId = p.ComFolderId,
                ComGroupId = p.ComGroupId,
                Name = p.ComFolderRole?.Name,
                GroupName = p.ComGroup?.Name,
                FolderNamePath = p.ComFolder?.NamePath,
                IsAdded = true
            }));
            return true;
        }

        /// <summary>The users and the groups in one list, for the permissions tab.</summary>
        public async Task<bool> InitUserGroupInfo()
        {
            // Users and groups are loaded from the local cache only while their lists are still
            // empty; lists loaded earlier, from either source, are reused as they are.
            if (Users.Count == 0) await InitUsers(false);
            if (Groups.Count == 0) await InitGroups(false);
            // Users get TypeValue 1 and their Sid as Id; groups get TypeValue 2, their numeric Id
            // as a string, and their Name also as UserName. For example, a group with Id 7 becomes
            // Id "7", which SetCurrentGroupPermission turns back into 7.
            var list = Users.Select(p => new UserGroupInfo { Id = p.Sid, Name = p.FullName, UserName = p.UserName, Type = "User", TypeValue = 1 })
                .Concat(Groups.Select(p => new UserGroupInfo { Id = p.Id.ToString(), Name = p.Name, UserName = p.Name, Type = "Group", TypeValue = 2 }));
            UserGroupInfo = new ObservableCollection<UserGroupInfo>(list);
            return true;
        }

        /// <summary>Every folder role, ticked where the user holds it on the folder.</summary>
        public async Task<bool> SetCurrentUserPermission(UserGroupInfo item, long comFolderId)
        {
            // With no selection, the role list is cleared and nothing is fetched.
            if (item == null)
            {
                CurrentFolderRoles = new ObservableCollection<PseudoComFolderRole>();
                return true;
            }
            // For a user item, Id holds the Sid, which is passed straight through as the user key.
            var held = await RepositoryCompany.GetUserFolderRoles_By_UserSid_FolderId(CompanyId, item.Id, comFolderId);
            await SetCurrentFolderRoles(held.Select(p => p.ComFolderRoleId), comFolderId, item.Id, null);
            return true;
        }

        /// <summary>Every folder role, ticked where the group holds it on the folder; none without a group.</summary>
        public async Task<bool> SetCurrentGroupPermission(UserGroupInfo item, long comFolderId)
        {
            if (item == null)
            {
                CurrentFolderRoles = new ObservableCollection<PseudoComFolderRole>();
                return true;
            }
            // Convert.ToInt64 throws FormatException when Id is not numeric, for instance when a
            // user item with a Sid is passed here.
            var groupId = Convert.ToInt64(item.Id);
            var held = await RepositoryCompany.GetGroupFolderRoles_By_GroupId_FolderId(CompanyId, groupId, comFolderId);
            await SetCurrentFolderRoles(held.Select(p => p.ComFolderRoleId), comFolderId, null, groupId);
            return true;
        }

        private async Task SetCurrentFolderRoles(IEnumerable<long> heldRoleIds, long comFolderId, string comUserSid, long? comGroupId)
        {
            // A set makes each membership test constant-time and collapses duplicate held role
            // ids.
            var held = new HashSet<long>(heldRoleIds);
            var roles = await RepositoryCompany.GetAllComFolderRoles(CompanyId);
            // Builds one row per folder role of the company, not only the held ones. With roles 1,
            // 2 and 3 and only 2 held, the rows are 1, 2 and 3 with IsAdded false, true and false.
            // Callers set exactly one of comUserSid and comGroupId and leave the other null.
            CurrentFolderRoles = new ObservableCollection<PseudoComFolderRole>(roles.Select(r => new PseudoComFolderRole
            {
                ComFolderRoleId = r.Id,
                ComFolderId = comFolderId,
                ComUserSid = comUserSid,
                ComGroupId = comGroupId,
                Name = r.Name,
                IsAdded = held.Contains(r.Id)
            }));
        }

        public async Task<bool> InsertUserFolderRole(PseudoComFolderRole role)
        {
            // The entity is created for CompanyId, filled from the row and then saved. FolderRoles
            // is not updated here, so the list shows the new right only after InitUserPermission
            // runs again.
            var entity = RepositoryCompany.NewComUserFolderRole(CompanyId);
            entity.ComUserSid = role.ComUserSid;
            entity.ComFolderId = role.ComFolderId;
            entity.ComFolderRoleId = role.ComFolderRoleId;
            await RepositoryContext.SaveChanges(CompanyId);
            return true;
        }

        public async Task<bool> DeleteUserFolderRole(PseudoComFolderRole role)
        {
            if (role == null)
                return false;
            // Fetches the user's rights on that folder and deletes only those with the row's role,
            // so other roles on the same folder remain.
            var rights = await RepositoryCompany.GetUserFolderRoles_By_UserSid_FolderId(CompanyId, role.ComUserSid, role.ComFolderId);
            // ToList takes a snapshot first, so deleting entities does not alter the sequence
            // being enumerated.
            foreach (var right in rights.Where(p => p.ComFolderRoleId == role.ComFolderRoleId).ToList())
            {
                right.EntityAspect.Delete();
            }
            // The local list changes only after the save returns; if the save throws, the row
            // stays.
            await RepositoryContext.SaveChanges(CompanyId);
            // Removal is by reference, so a row taken from CurrentFolderRoles rather than
            // FolderRoles is not found and the list stays unchanged.
            FolderRoles.Remove(role);
            return true;
        }

        public async Task<bool> InsertGroupFolderRole(PseudoComFolderRole role)
        {
            var entity = RepositoryCompany.NewComGroupFolderRole(CompanyId);
            // ComGroupId.Value throws InvalidOperationException when the row has no group, so only
            // group rows may be passed.
            entity.ComGroupId = role.ComGroupId.Value;
            entity.ComFolderId = role.ComFolderId;
            entity.ComFolderRoleId = role.ComFolderRoleId;
            await RepositoryContext.SaveChanges(CompanyId);
            return true;
        }

        public async Task<bool> DeleteGroupFolderRole(PseudoComFolderRole role)
        {
            // Returns false for a missing row, or one without a group, before any fetch.
            if (role == null || role.ComGroupId == null)
                return false;
            var rights = await RepositoryCompany.GetGroupFolderRoles_By_GroupId_FolderId(CompanyId, role.ComGroupId.Value, role.ComFolderId);
            foreach (var right in rights.Where(p => p.ComFolderRoleId == role.ComFolderRoleId).ToList())
            {
                right.EntityAspect.Delete();
            }
            await RepositoryContext.SaveChanges(CompanyId);
            // As in DeleteUserFolderRole, only the same instance is removed from FolderGroupRoles.
            FolderGroupRoles.Remove(role);
            return true;
        }

        /// <summary>
        /// Public, so code outside the class can also raise PropertyChanged with the name a binding
        /// uses.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
