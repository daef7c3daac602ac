/*
 * Holds the main window's bindable state: the logged-in user, version text, companies the user can
 * access, reminder notifications, and paired flags for including archived and deleted items. Each
 * setter raises PropertyChanged for WPF bindings. The company list is copied from the
 * application-wide App.AccessibleCompanies, and new companies are added to that shared list first.
 * Reminders and the archiving request go to the server through the repository and the master
 * entity manager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Nordetra.Models.Master;
using Nordetra.Repository;
using DevExpress.Mvvm;
using System.Threading.Tasks;
using Nordetra.Extensions;

namespace Nordetra.Views.Main
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private MstUser _loggedInUser;
        private string _version;


        private List<MstCompany> _accessibleCompanies = null;
        public bool EnableFolderMoveItem
        {
            get { return _enableFolderMoveItem; }
            set { _enableFolderMoveItem = value; RaisePropertyChanged("EnableFolderMoveItem"); }
        }

        private bool _enableIncludeOtherItems = false;

        private bool _enableFolderMoveItem = false;
        private bool _includeArchivedItems = false;
        private bool _includeDeletedItems = false;
        /// <summary>
        /// Clearing this flag also clears IncludeDeletedItems; both notifications are raised
        /// because either value may have changed.
        /// </summary>
        public bool IncludeArchivedItems
        {
            get
            {
                return _includeArchivedItems;
            }
            set
            {
                this._includeArchivedItems = value;
                if (!_includeArchivedItems)
                {
                    this._includeDeletedItems = false;
                }
                RaisePropertyChanged("IncludeArchivedItems");
                RaisePropertyChanged("IncludeDeletedItems");
            }
        }

       

        /// <summary>
        /// Deleted items imply archived ones. Setting this to true while IncludeArchivedItems is
        /// false also sets that flag to true, while setting it to false leaves IncludeArchivedItems
        /// unchanged.
        /// </summary>
        public bool IncludeDeletedItems
        {
            get { return _includeDeletedItems; }
            set
            {
                this._includeDeletedItems = value;
                if (_includeDeletedItems)
                {
                    this._includeArchivedItems = true;

                }
                RaisePropertyChanged("IncludeArchivedItems");
                RaisePropertyChanged("IncludeDeletedItems");
            }
        }

        public bool EnableIncludeOtherItems { get { return _enableIncludeOtherItems; } set { _enableIncludeOtherItems = value; RaisePropertyChanged("EnableIncludeOtherItems"); } }

        #region  PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying to a local is skipped, so the null check and the call read the event
            // separately.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public string Version
        {
            get { return _version; }
            set { _version = value; RaisePropertyChanged("Version");; }
        }

        public MstUser LoggedInUser
        {
            get
            {
                return _loggedInUser;
            }
            set
            {
                this._loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }

        public List<MstCompany> AccessibleCompanies
        {
            get { return _accessibleCompanies; }
            set { _accessibleCompanies = value; RaisePropertyChanged("AccessibleCompanies");; }
        }

        /// <summary>
        /// Adds the company to the shared App list, then replaces the bound property with a new
        /// copy so bindings receive a new list reference.
        /// </summary>
        public void AddCompany(long companyId)
        {
            var company = RepositoryLocal.GetMstCompany_ById(companyId);
            App.AccessibleCompanies.Add(company);
            AccessibleCompanies = App.AccessibleCompanies.ToList();
            RaisePropertyChanged("AccessibleCompanies");
        }
        ObservableCollection<ReminderNotification> _comReminders = new ObservableCollection<ReminderNotification>();
        public MainWindowViewModel()
        {
            // Takes a copy, so later changes to App.AccessibleCompanies appear here only when the
            // property is reassigned, as AddCompany does.
            this.AccessibleCompanies = App.AccessibleCompanies.ToList();
        }
        

        public ObservableCollection<ReminderNotification> ComReminders { get { return _comReminders; } set { _comReminders = value; RaisePropertyChanged("ComReminders"); } }


        public virtual bool ShowImage { get; set; }
        /// <summary>
        /// Always returns null.
        /// </summary>
        public virtual INotificationService NotificationService { get { return null; } }


        /// <summary>
        /// Clears the reminders before awaiting the server, so the list stays empty while the
        /// request runs; the method returns true once the items have been added.
        /// </summary>
        public async Task<bool> GetActiveReminderList()
        {
            ComReminders.Clear();
            var lst = await Repository.RepositoryServer.GetMyNotifications();
            this.ComReminders.AddRange(lst);
            this.RaisePropertyChanged("ComReminders");
            return true;
        }
        public void StartArchiving()
        {
            var em = App.EntityManagerProvider.GetMaster();
            // The task from PostAsync is kept in a local and never awaited, so the method returns
            // before the request completes and its result is not observed.
            var xxx = em.DataService.HttpClient.PostAsync("StartArchiving2", null);
        }
    }
}
