/*
 * Backs the group dialog. Init either creates an unsaved group or loads an existing one by name,
 * and copies the accessible companies. AddGroup and SaveChanges then commit through the shared
 * repository context, and CancelChanges rolls back and raises OnRequestClose. The mode string
 * starts at "EmptyView", becomes "New" or "View" in Init, and returns to "View" after every commit
 * or cancel. Init must run before AddGroup, because AddGroup walks the companies that Init copied.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// View model of the group dialog. A new group (no name given) is created in the master; the
    /// service then adds it, unassigned, to every company, where the Companies tab assigns it.
    /// PrimaryModeOfOperation is "New" while a group is being created and "View" otherwise.
    /// </summary>
    public class MaintainGroupViewModel : INotifyPropertyChanged
    {
        private MstGroup _mstGroup;
        private ObservableCollection<MstCompany> _mstCompaniesAccessible = new ObservableCollection<MstCompany>();
        /// <summary>
        /// "EmptyView" holds until Init sets the mode.
        /// </summary>
        private string _primaryModeOfOperation = "EmptyView";
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        private long _currentCompanyId;

        /// <summary>
        /// Raised only by CancelChanges, after the pending changes are rejected.
        /// </summary>
        public event EventHandler OnRequestClose;

        public MstGroup MstGroup
        {
            get { return _mstGroup; }
            set { _mstGroup = value; RaisePropertyChanged("MstGroup"); }
        }

        public ObservableCollection<MstCompany> MstCompaniesAccessible
        {
            get { return _mstCompaniesAccessible; }
            set { _mstCompaniesAccessible = value; RaisePropertyChanged("MstCompaniesAccessible"); }
        }

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set { _primaryModeOfOperation = value; RaisePropertyChanged("PrimaryModeOfOperation"); }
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

        /// <summary>
        /// Only a null name means create: an empty string goes down the load branch and is looked
        /// up on the server. The companies are copied into a fresh collection, and replacing it
        /// raises its change notice. Returns true whenever it completes; a failing fetch throws to
        /// the caller.
        /// </summary>
        public async Task<bool> Init(long currentCompanyId, string groupName)
        {
            _currentCompanyId = currentCompanyId;
            if (groupName == null)
            {
                MstGroup = RepositoryCreator.NewGroup();
                PrimaryModeOfOperation = "New";
            }
            else
            {
                MstGroup = await RepositoryServer.GetMstGroup_ByGroupName(groupName);
                PrimaryModeOfOperation = "View";
            }
            MstCompaniesAccessible = new ObservableCollection<MstCompany>(App.AccessibleCompanies);
            return true;
        }

        /// <summary>Saves the new group and loads the company copies the service made of it.</summary>
        public async Task<bool> AddGroup()
        {
            // The save is awaited before the company queries start, so they run against the saved
            // state.
            await RepositoryContext.SaveChanges();
            // Companies are queried one after another, each awaited before the next; the groups
            // returned are not kept by this view model.
            foreach (var company in MstCompaniesAccessible)
            {
                await RepositoryServer.GetComGroup_All(company.Id);
            }
            PrimaryModeOfOperation = "View";
            return true;
        }

        public async Task<bool> SaveChanges()
        {
            await RepositoryContext.SaveChanges();
            PrimaryModeOfOperation = "View";
            return true;
        }

        /// <summary>
        /// Requests close in every mode, unlike the user dialog. The completed task lets callers
        /// await it like the other commands.
        /// </summary>
        public Task<bool> CancelChanges()
        {
            RepositoryContext.RejectChanges();
            PrimaryModeOfOperation = "View";
            OnRequestClose?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
