/*
 * Drives the user dialog through its modes. Init loads the current company, the accessible
 * companies and the cached master roles, then either starts a new unsaved user ("New") or fetches
 * an existing one ("View"). EditRecord, SaveChanges, AddUser and CancelChanges move between "New",
 * "Edit", "View" and "EmptyView" while committing or rolling back the shared repository context.
 * GrantRole and RevokeRole instead work in the current company's own entity manager and save only
 * that company. They therefore need Init to have set CurrentCompany and MstUser first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Breeze.Sharp;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// View model of the user dialog: the master user (new when no name is given), the companies
    /// the user may enter and the roles the user holds in the current company.
    /// PrimaryModeOfOperation is "New", "Edit" or "View".
    /// </summary>
    public class MaintainUserViewModel : INotifyPropertyChanged
    {
        private MstUser _mstUser;
        private string _primaryModeOfOperation = "EmptyView";
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        private bool _resetPassword;
        private int _minimumPasswordLength;

        public event EventHandler OnRequestClose;

        /// <summary>
        /// These three properties have private setters that raise no notice; Init raises
        /// MstCompanies and MstRoles by hand once they are set.
        /// </summary>
        public MstCompany CurrentCompany { get; private set; }
        public ObservableCollection<MstCompany> MstCompanies { get; private set; } = new ObservableCollection<MstCompany>();
        public ObservableCollection<MstRole> MstRoles { get; private set; } = new ObservableCollection<MstRole>();

        public MstUser MstUser
        {
            get { return _mstUser; }
            set { _mstUser = value; RaisePropertyChanged("MstUser"); }
        }

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set { _primaryModeOfOperation = value; RaisePropertyChanged("PrimaryModeOfOperation"); }
        }

        public bool ResetPassword
        {
            get { return _resetPassword; }
            set { _resetPassword = value; RaisePropertyChanged("ResetPassword"); }
        }

        public int MinimumPasswordLength
        {
            get { return _minimumPasswordLength; }
            set { _minimumPasswordLength = value; RaisePropertyChanged("MinimumPasswordLength"); }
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

        public async Task<bool> Init(long currentCompanyId, string userName, int minimumPasswordLength)
        {
            MinimumPasswordLength = minimumPasswordLength;
            CurrentCompany = RepositoryLocal.GetMstCompany_ById(currentCompanyId);
            MstCompanies = new ObservableCollection<MstCompany>(App.AccessibleCompanies);
            var master = App.EntityManagerProvider.GetMaster();
            // ExecuteQueryLocally searches only entities already in the master entity manager's
            // cache, so roles not yet fetched are absent; the result is sorted by Name.
            MstRoles = new ObservableCollection<MstRole>(master.ExecuteQueryLocally(new EntityQuery<MstRole>()).OrderBy(p => p.Name));
            if (userName == null)
            {
                MstUser = RepositoryCreator.NewUser();
                PrimaryModeOfOperation = "New";
            }
            else
            {
                MstUser = await RepositoryServer.GetMstUser_ByUserName(userName);
                PrimaryModeOfOperation = "View";
            }
            // Needed because the collections were replaced through setters that raise nothing.
            raiseMessage("MstCompanies");
            raiseMessage("MstRoles");
            return true;
        }

        /// <summary>Saves the new user; the service creates it in every company.</summary>
        public async Task<bool> AddUser()
        {
            await RepositoryContext.SaveChanges();
            // Reloads the user by name from the server, so afterwards MstUser is the server's copy
            // rather than the object created in Init.
            MstUser = await RepositoryServer.GetMstUser_ByUserName(MstUser.UserName);
            PrimaryModeOfOperation = "View";
            return true;
        }

        public void EditRecord()
        {
            PrimaryModeOfOperation = "Edit";
        }

        public async Task<bool> SaveChanges()
        {
            await RepositoryContext.SaveChanges();
            PrimaryModeOfOperation = "View";
            return true;
        }

        public Task<bool> CancelChanges()
        {
            // Captured before the mode is overwritten below.
            var wasNew = PrimaryModeOfOperation == "New";
            RepositoryContext.RejectChanges();
            ResetPassword = false;
            // Cancelling a new user empties the dialog and closes it; cancelling an edit returns
            // to "View" and leaves it open.
            PrimaryModeOfOperation = wasNew ? "EmptyView" : "View";
            if (wasNew)
            {
                OnRequestClose?.Invoke(this, EventArgs.Empty);
            }
            return Task.FromResult(true);
        }

        /// <summary>Gives the user the role in the current company.</summary>
        public async Task<bool> GrantRole(string roleSid)
        {
            // The role row goes into the company's entity manager, not the master one, and the
            // save below commits only that company.
            var em = App.EntityManagerProvider.GetCompany(CurrentCompany.Id);
            // Created through the metadata store's entity type for ComUserRole; the as-cast gives
            // null if the created entity is not a ComUserRole.
            var comUserRole = em.MetadataStore.GetEntityType(typeof(ComUserRole)).CreateEntity() as ComUserRole;
            comUserRole.ComUserSid = MstUser.Sid;
            comUserRole.ComRoleSid = roleSid;
            comUserRole.AutoTimeStamp = new byte[4];
            em.AddEntity(comUserRole);
            // No existing row is checked for, so granting a role the user already holds adds
            // another row.
            await RepositoryContext.SaveChanges(CurrentCompany.Id);
            return true;
        }

        /// <summary>Takes the role in the current company from the user.</summary>
        public async Task<bool> RevokeRole(string roleSid)
        {
            // The user's roles are fetched from the server on each call.
            var userRoles = await RepositoryServer.GetComUserRole_ByUserId(CurrentCompany.Id, MstUser.Sid);
            // Every row with this role is deleted, duplicates included. ToList takes a snapshot so
            // that marking entities deleted cannot disturb the iteration. With no match nothing is
            // deleted, and the save still runs.
            foreach (var comUserRole in userRoles.Where(p => p.ComRoleSid == roleSid).ToList())
            {
                comUserRole.EntityAspect.Delete();
            }
            await RepositoryContext.SaveChanges(CurrentCompany.Id);
            return true;
        }

        /// <summary>
        /// A public entry point so code outside the class can raise a change notice, as Init does
        /// for the two collections.
        /// </summary>
        public void raiseMessage(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
