/*
 * Holds the state of the bulk operation dialog: the operation lists, the lookup collections the
 * editors bind to, and the ids and values the dialog's handlers write back. Init records the
 * company and loads folder categories and folder icons for every result set. It then picks the
 * operation list from SelectedResultSet: 0 gives the document list plus filtered document classes,
 * 1 gives the task list plus users, kinds and priorities, and any other value keeps the folder
 * list. Collection and list properties whose setters do not notify are announced by Init after
 * filling.
 */
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Nordetra.Extensions;

namespace Nordetra.Views.Main
{
    public class BulkOperationsFileFolderViewModel : INotifyPropertyChanged
    {
        private MstUser _loggedInUser;

        /// <summary>
        /// Ids chosen in the dialog; 0 means nothing chosen, which the Apply handler relies on for
        /// category and class.
        /// </summary>
        private long _comFolderCategoryId;
        private long _comDocumentClassId;
        private long _comIconId;
        private string _userSid;
        /// <summary>
        /// Filled by the view's combo handlers: task kind 0 for Private and 1 otherwise, priority 1
        /// for High and 0 otherwise.
        /// </summary>
        private int _taskKindval;
        private int _taskPriorityval;
        /// <summary>
        /// 0 selects the document operations, 1 the task operations, anything else the folder ones;
        /// Init reads it, so it must be set first.
        /// </summary>
        private int _selectedResultSet;
        private string _performOperation;
        private long _companyId;

        private List<MstCompany> _companies = new List<MstCompany>();
        private ObservableCollection<ComUser> _users = new ObservableCollection<ComUser>();
        private ObservableCollection<ComDocumentClass> _comDocumentClasses = new ObservableCollection<ComDocumentClass>();
        private ObservableCollection<ComFolderCategory> _comFolderCategories = new ObservableCollection<ComFolderCategory>();
        private ObservableCollection<ComIcon> _comIcons = new ObservableCollection<ComIcon>();
        /// <summary>
        /// These strings are compared literally by the view's handlers, so a change to one here
        /// needs the same change there.
        /// </summary>
        private ObservableCollection<string> _allowedOperationsFolder = new ObservableCollection<string>()
                {
                    "Change Folder Color",
                    "Archive Folders",
                    "Delete Folders",
                    "Delink Folders",
                };
        private readonly ObservableCollection<string> _allowedOperationsDocument = new ObservableCollection<string>()
                {
                    "Change Document Class",
                    "Archive Documents",
                    "Delete Documents",
                };
        private readonly ObservableCollection<string> _allowedOperationsTask = new ObservableCollection<string>()
                {
                    "Change Task Owner",
                    "Change Task Supervisor",
                    "Add Participant",
                    "Change Task Kind",
                    "Change Task Priority",
                    "Archive Tasks",
                };
        /// <summary>
        /// The view compares the selection with the enum names Private and High, ignoring case, so
        /// those entries decide the 0/1 values.
        /// </summary>
        readonly ObservableCollection<string> _taskKind = new ObservableCollection<string>() { "Public", "Private" };
        readonly ObservableCollection<string> _taskPriority = new ObservableCollection<string>() { "Normal", "High" };
        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }
        /// <summary>
        /// Raises no change notification; Init sets it first and passes it to the repository calls.
        /// </summary>
        public long CompanyId
        {
            get { return this._companyId; }
            set { this._companyId = value; }
        }

        public int SelectedResultSet
        {
            get { return _selectedResultSet; }
            set
            {
                _selectedResultSet = value;
                RaisePropertyChanged("SelectedResultSet");
            }
        }
        public string PerformOperation
        {
            get { return _performOperation; }
            set
            {
                _performOperation = value;
                RaisePropertyChanged("PerformOperation");
            }
        }

        public long ComFolderCategoryId
        {
            get { return _comFolderCategoryId; }
            set
            {
                _comFolderCategoryId = value;
                RaisePropertyChanged("ComFolderCategoryId");
            }
        }
        public long ComDocumentClassId
        {
            get { return _comDocumentClassId; }
            set
            {
                _comDocumentClassId = value;
                RaisePropertyChanged("ComDocumentClassId");
            }
        }
        public long ComIconId
        {
            get { return _comIconId; }
            set
            {
                _comIconId = value;
                RaisePropertyChanged("ComIconId");
            }
        }
        public string UserSid
        {
            get { return _userSid; }
            set
            {
                _userSid = value;
                RaisePropertyChanged("UserSid");
            }
        }
        public int TaskKindVal
        {
            get { return _taskKindval; }
            set
            {
                _taskKindval = value;
                RaisePropertyChanged("TaskKindVal");
            }
        }
        public int TaskPriorityVal
        {
            get { return _taskPriorityval; }
            set
            {
                _taskPriorityval = value;
                RaisePropertyChanged("TaskPriorityVal");
            }
        }
        public ObservableCollection<ComIcon> ComIcons
        {
            get { return _comIcons; }
            set
            {
                _comIcons = value;
                RaisePropertyChanged("ComIcons");
            }
        }
        /// <summary>
        /// No notification on assignment; Init refills the existing collection in place and raises
        /// ComDocumentClasses itself.
        /// </summary>
        public ObservableCollection<ComDocumentClass> ComDocumentClasses
        {
            get { return _comDocumentClasses; }
            set
            {
                _comDocumentClasses = value;
            }
        }
        /// <summary>
        /// Same as ComDocumentClasses: Init refills it and raises ComFolderCategories after
        /// loading.
        /// </summary>
        public ObservableCollection<ComFolderCategory> ComFolderCategories
        {
            get { return _comFolderCategories; }
            set
            {
                _comFolderCategories = value;
            }
        }
        public ObservableCollection<ComUser> Users
        {
            get { return _users; }
            set
            {
                _users = value;
                RaisePropertyChanged("Users");
            }
        }
        /// <summary>
        /// The null check skips raising when nothing is subscribed.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Typed as IEnumerable so Init can point it at any of the three string lists; the setter
        /// does not notify, so Init raises AllowedOperations once the choice is final.
        /// </summary>
        public IEnumerable AllowedOperations
        {
            get { return this._allowedOperations; }
            set { this._allowedOperations = value; }
        }

        public IEnumerable TaskKind
        {
            get { return this._taskKinds; }
            set { this._taskKinds = value; }
        }

        public IEnumerable TaskPriorities
        {
            get { return this._taskPriorities; }
            set { this._taskPriorities = value; }
        }

        private IEnumerable _allowedOperations;
        private IEnumerable _taskKinds;
        private IEnumerable _taskPriorities;

        /// <summary>
        /// Async void, so callers regain control at the first await and the lists fill in
        /// afterwards; the editors see them through the notifications raised here.
        /// </summary>
        public async void Init(long companyId)
        {
            this.CompanyId = companyId;

            //Get Com Folder Categories of the Given Company Register
            var comFolderCategories = await RepositoryServer.GetAllComFolderCategories(CompanyId);
            // All categories are taken unfiltered; Clear then AddRange refills the same instance
            // the XAML is bound to.
            var activeFolderCategories = comFolderCategories.ToList();
            ComFolderCategories.Clear();
            ComFolderCategories.AddRange(activeFolderCategories);

            // Get Com Icons of the Given Company Register
            var comIcons = RepositoryLocal.GetComIcons_Folders(this._companyId);
            ComIcons.Clear();
            ComIcons.AddRange(comIcons);
            // Folder operations are the default, replaced below for result sets 0 and 1.
            this.AllowedOperations = this._allowedOperationsFolder;
            if (SelectedResultSet == 0) // Document
            {
                this.AllowedOperations = this._allowedOperationsDocument;
                //Get Com Document Classes
                var comDocumentClasses = await RepositoryServer.GetAllComDocumentClasses(CompanyId);
                // Only classes that allow manual selection, are active and whose
                // ActionOnModification is not 3 are offered.
                var activeDocumentClasses = comDocumentClasses.Where(p => p.IsAvailableForManualSelection && p.IsActive && p.ActionOnModification != 3);
                ComDocumentClasses.Clear();
                ComDocumentClasses.AddRange(activeDocumentClasses);
                RaisePropertyChanged("ComDocumentClasses");
            }
            else if (SelectedResultSet == 1) // Task
            {
                this.AllowedOperations = _allowedOperationsTask;
                // Active local users, minus any whose UserName is exactly System, compared
                // case-sensitively.
                var allUsers = RepositoryLocal.GetActiveComUser_All(companyId).Where(q => q.UserName != "System");
                Users.Clear();
                Users.AddRange(allUsers);
                RaisePropertyChanged("Users");
                TaskKind = _taskKind;
                TaskPriorities = _taskPriority;
                RaisePropertyChanged("TaskKind");
                RaisePropertyChanged("TaskPriorities");
            }
            // Raised after either branch because folder categories are loaded for every result
            // set.
            RaisePropertyChanged("ComFolderCategories");
            RaisePropertyChanged("AllowedOperations");
        }
    }
}
