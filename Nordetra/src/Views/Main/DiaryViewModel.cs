/*
 * Keeps the diary screen's state for one company: the chosen list, user and memo text, plus the
 * company's users. Each setter stores its value and then raises PropertyChanged with the
 * property's name, so bound views refresh. The constructor loads nothing, and ComUsers stays empty
 * until Init runs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Nordetra.Extensions;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Main
{
    /// <summary>
    /// View model of the diary: which list is shown (SelectedOperationType: Reminders,
    /// Notifications, Notes or Tasks), whose items (SelectedUserSid, empty for everyone), and the
    /// text of the selected item.
    /// </summary>
    public class DiaryViewModel : INotifyPropertyChanged
    {
        private string _selectedOperationType;
        private string _selectedUserSid;
        private string _memoTextToView;

        public DiaryViewModel(long companyId)
        {
            CompanyId = companyId;
        }

        public long CompanyId { get; }
        public MstUser LoggedInUser { get; set; }
        public ObservableCollection<ComUser> ComUsers { get; } = new ObservableCollection<ComUser>();

        public string SelectedOperationType
        {
            get { return _selectedOperationType; }
            // There is no equality check, so assigning the same value still raises a notification.
            set { _selectedOperationType = value; RaisePropertyChanged("SelectedOperationType"); }
        }

        public string SelectedUserSid
        {
            get { return _selectedUserSid; }
            set { _selectedUserSid = value; RaisePropertyChanged("SelectedUserSid"); }
        }

        public string MemoTextToView
        {
            get { return _memoTextToView; }
            set { _memoTextToView = value; RaisePropertyChanged("MemoTextToView"); }
        }

        /// <summary>Fills the user list from the company cache.</summary>
        public Task<bool> Init(long companyId)
        {
            // Clearing first means a second Init call replaces the list instead of adding
            // duplicates.
            ComUsers.Clear();
            // The companyId argument, not the CompanyId property, selects the users, so the two
            // can differ.
            ComUsers.AddRange(RepositoryLocal.GetComUser_All(companyId));
            // The work is synchronous, so the returned task is already complete and always true.
            return Task.FromResult(true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no handler attached, the null-conditional call raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
