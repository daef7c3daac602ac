/*
 * Two dialogs grant and revoke folder roles on one folder, one for a chosen user and one for a
 * chosen group. Their shared base loads the company and folder and builds the tick list. Selecting
 * a user or group fetches its rows for the folder into a private list. SetFolderRoles turns that
 * list into one PseudoComFolderRole per company folder role, with IsAdded set for the held ones.
 * The insert and delete commands change rows in the company entity manager, save that company, and
 * keep the private list in step, so a later delete finds a row inserted earlier.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// What both folder-access dialogs share: the company, the folder, and every folder role with
    /// IsAdded ticked where the selected user or group holds it on the folder.
    /// </summary>
    public abstract class ManageFolderAccessViewModelBase : INotifyPropertyChanged
    {
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        private ObservableCollection<PseudoComFolderRole> _folderRoles = new ObservableCollection<PseudoComFolderRole>();

        protected ManageFolderAccessViewModelBase(long companyId, long folderId)
        {
            Company = RepositoryLocal.GetMstCompany_ById(companyId);
            // Not awaited: the constructor returns before Folder is set, and bindings learn of the
            // folder through its change notice.
            LoadFolder(companyId, folderId);
        }

        private async void LoadFolder(long companyId, long folderId)
        {
            Folder = await RepositoryComFolder.FetchFolder(companyId, folderId);
            RaisePropertyChanged("Folder");
        }

        public MstCompany Company { get; }
        public ComFolder Folder { get; private set; }
        public MstUser LoggedInUser { get; set; }
        public ICommand ShowRolebasedPermissionView { get; set; }

        public ObservableCollection<PseudoComFolderRole> FolderRoles
        {
            get { return _folderRoles; }
            set { _folderRoles = value; RaisePropertyChanged("FolderRoles"); }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set { _waitIndicatorText = value; RaisePropertyChanged("WaitIndicatorText"); }
        }

        protected async Task SetFolderRoles(IEnumerable<long> heldRoleIds, string comUserSid, long? comGroupId)
        {
            // The set gives each IsAdded lookup a constant-time check and folds duplicate role ids
            // into one.
            var held = new HashSet<long>(heldRoleIds);
            var roles = await RepositoryCompany.GetAllComFolderRoles(Company.Id);
            // Each company folder role gets one row. For held ids {2, 5} and roles 1, 2 and 3,
            // only role 2 is ticked, and id 5, which has no matching role, shows nothing.
            // ComFolderId falls back to 0 while Folder has not loaded, and replacing the
            // collection raises FolderRoles.
            FolderRoles = new ObservableCollection<PseudoComFolderRole>(roles.Select(r => new PseudoComFolderRole
            {
                ComFolderRoleId = r.Id,
                ComFolderId = Folder?.Id ?? 0,
                ComUserSid = comUserSid,
                ComGroupId = comGroupId,
                Name = r.Name,
                IsAdded = held.Contains(r.Id)
            }));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The folder rights of one user at a time.</summary>
    public class ManageUserFolderAccessViewModel : ManageFolderAccessViewModelBase
    {
        /// <summary>
        /// Kept from the constructor, so the row queries and inserts do not depend on Folder having
        /// loaded.
        /// </summary>
        private readonly long _folderId;
        /// <summary>
        /// The rows the selected user holds on this folder; SetCurrentUser replaces the list, and
        /// the insert and delete below keep it in step.
        /// </summary>
        private List<ComUserFolderRole> _userFolderRoles = new List<ComUserFolderRole>();

        public ManageUserFolderAccessViewModel(long companyId, long folderId) : base(companyId, folderId)
        {
            _folderId = folderId;
            // Users come from the company's locally cached users.
            Users = new ObservableCollection<ComUser>(RepositoryLocal.GetComUser_All(companyId));
        }

        public ObservableCollection<ComUser> Users { get; set; }

        public async Task<bool> SetCurrentUser(ComUser user)
        {
            // The rows are fetched first because SetFolderRoles derives the ticks from them.
            _userFolderRoles = (await RepositoryCompany.GetUserFolderRoles_By_UserSid_FolderId(Company.Id, user.Sid, _folderId)).ToList();
            await SetFolderRoles(_userFolderRoles.Select(p => p.ComFolderRoleId), user.Sid, null);
            return true;
        }

        public async Task<bool> InsertUserFolderRole(PseudoComFolderRole role)
        {
            var entity = RepositoryCompany.NewComUserFolderRole(Company.Id);
            // The user comes from the row itself, where SetFolderRoles put the selected Sid.
            entity.ComUserSid = role.ComUserSid;
            entity.ComFolderId = _folderId;
            entity.ComFolderRoleId = role.ComFolderRoleId;
            await RepositoryContext.SaveChanges(Company.Id);
            // Added to the list only after the save returns, so a failing save leaves the list
            // unchanged.
            _userFolderRoles.Add(entity);
            return true;
        }

        public async Task<bool> DeleteUserFolderRole(PseudoComFolderRole role)
        {
            // Removes every row with this role, so duplicates are cleared together; the ToList
            // copy allows removing from _userFolderRoles inside the loop.
            foreach (var entity in _userFolderRoles.Where(p => p.ComFolderRoleId == role.ComFolderRoleId).ToList())
            {
                entity.EntityAspect.Delete();
                _userFolderRoles.Remove(entity);
            }
            await RepositoryContext.SaveChanges(Company.Id);
            return true;
        }
    }

    /// <summary>The folder rights of one group at a time.</summary>
    public class ManageGroupFolderAccessViewModel : ManageFolderAccessViewModelBase
    {
        private readonly long _folderId;
        /// <summary>
        /// Null until SetActiveGroup runs; InsertGroupFolderRole reads .Value and therefore throws
        /// InvalidOperationException if it is called first.
        /// </summary>
        private long? _groupId;
        private ObservableCollection<ComGroup> _groups;
        private List<ComGroupFolderRole> _groupFolderRoles = new List<ComGroupFolderRole>();

        public ManageGroupFolderAccessViewModel(long companyId, long folderId) : base(companyId, folderId)
        {
            _folderId = folderId;
            // Groups come from the company's locally cached groups.
            _groups = new ObservableCollection<ComGroup>(RepositoryLocal.GetComGroup_All(companyId, false));
        }

        public ObservableCollection<ComGroup> Groups
        {
            get { return _groups; }
            set { _groups = value; RaisePropertyChanged("Groups"); }
        }

        public async Task<bool> SetActiveGroup(long comGroupId)
        {
            _groupId = comGroupId;
            _groupFolderRoles = (await RepositoryCompany.GetGroupFolderRoles_By_GroupId_FolderId(Company.Id, comGroupId, _folderId)).ToList();
            await SetFolderRoles(_groupFolderRoles.Select(p => p.ComFolderRoleId), null, comGroupId);
            return true;
        }

        public async Task<bool> InsertGroupFolderRole(PseudoComFolderRole role)
        {
            var entity = RepositoryCompany.NewComGroupFolderRole(Company.Id);
            entity.ComGroupId = _groupId.Value;
            entity.ComFolderId = _folderId;
            entity.ComFolderRoleId = role.ComFolderRoleId;
            await RepositoryContext.SaveChanges(Company.Id);
            // As with users, the row joins the list only after the save returns.
            _groupFolderRoles.Add(entity);
            return true;
        }

        public async Task<bool> DeleteGroupFolderRole(PseudoComFolderRole role)
        {
            // As with users, every row with the role is removed, and the copy allows removal
            // during the loop.
            foreach (var entity in _groupFolderRoles.Where(p => p.ComFolderRoleId == role.ComFolderRoleId).ToList())
            {
                entity.EntityAspect.Delete();
                _groupFolderRoles.Remove(entity);
            }
            await RepositoryContext.SaveChanges(Company.Id);
            return true;
        }
    }
}
