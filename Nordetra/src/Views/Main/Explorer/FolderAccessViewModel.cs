/*
 * Feeds the folder access pane. SetActiveFolder loads the folder and then refills the user role
 * list and the group role list in turn; each list is cleared just before its own fetch. The two
 * commands are plain settable properties for the view to assign. Folder and IsWaitIndicatorVisible
 * raise PropertyChanged on each set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Nordetra.Extensions;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Main.Explorer
{
    /// <summary>View model of the folder access pane: the rights users and groups hold on one folder.</summary>
    public class FolderAccessViewModel : INotifyPropertyChanged
    {
        private ComFolder _folder;
        private bool _isWaitIndicatorVisible;

        /// <summary>
        /// Not nullable, unlike the folder id; nothing in this class reads it.
        /// </summary>
        public long CompanyId { get; set; }
        public long? ComFolderId { get; set; }
        public MstUser LoggedInUser { get; set; }
        public ICommand ShowRolebasedPermissionView { get; set; }
        public ICommand ShowRolebasedGroupPermissionView { get; set; }
        public ObservableCollection<ComUserFolderRole> UserFolderRoles { get; } = new ObservableCollection<ComUserFolderRole>();
        public ObservableCollection<ComGroupFolderRole> GroupFolderRoles { get; } = new ObservableCollection<ComGroupFolderRole>();

        public ComFolder Folder
        {
            get { return _folder; }
            set { _folder = value; RaisePropertyChanged("Folder"); }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }

        public async Task<bool> SetActiveFolder(long companyId, long comFolderId)
        {
            // Folder is replaced before either role list is touched.
            Folder = await RepositoryComFolder.FetchFolder(companyId, comFolderId);
            // Each list is cleared right before its own fetch. If the group fetch throws, the user
            // list already shows the new folder while the group list still holds the previous
            // folder's entries.
            UserFolderRoles.Clear();
            UserFolderRoles.AddRange(await RepositoryCompany.GetUserFolderRoles_By_FolderId(companyId, comFolderId));
            GroupFolderRoles.Clear();
            GroupFolderRoles.AddRange(await RepositoryCompany.GetGroupFolderRoles_By_FolderId(companyId, comFolderId));
            // Always true on return; failures propagate to the caller as exceptions.
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
