/*
 * Backs a dialog that creates or edits a task, stored as a ComDocument whose task fields
 * (description, status, kind, priority, start and due dates) live in its ComDocumentAttributes
 * rows, each found by attribute name. Init must run first: it fetches the company's EntityManager,
 * loads the selectable document classes, and either creates a new task document ("New") or loads
 * an existing one ("Edit"), filling TaskParticipants and the owner and supervisor flags. The
 * task-field properties read and write attributes of the current ComDocument, and the description
 * and date setters call SetDocumentName to rebuild the document name from the class's file naming
 * pattern. FillDocumentAttributeDictionary builds the editable attribute set for a chosen class,
 * CancelChanges rejects pending changes and then closes or reloads, and EditRecord starts an edit.
 * Changes reach bindings through PropertyChanged, and setters often also raise the names of
 * dependent properties.
 */
using Breeze.Sharp;
using Newtonsoft.Json;
using Nordetra.Extensions;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Nordetra.Views.TaskDialogs
{
    public class MaintainTaskDocumentViewModel : INotifyPropertyChanged
    {
        //"Services"
        private EntityManager _em;

        //"Properties"
        long _companyId;
        /// <summary>
        /// Read-only; only Init assigns the backing field, so it stays 0 until Init has run.
        /// </summary>
        public long CompanyId { get { return this._companyId; } }

        //Public RaisePropertyChanged Event Handler
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property names are passed as strings, so each must match a property name exactly for
        /// bindings to refresh; callers also raise names of derived properties such as Users, Title
        /// and Description.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //Public RequestClose
        public event EventHandler OnRequestClose;

        //Public Properties
        MstUser _loggedInUser;
        /// <summary>
        /// Init loads this from the local repository by the authenticated user name; its Sid and
        /// UserKind decide the owner and supervisor flags in edit mode.
        /// </summary>
        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set { this._loggedInUser = value; RaisePropertyChanged("LoggedInUser"); }
        }

        string _primaryModeOfOperation;
        /// <summary>
        /// Holds "New", "Edit" or "View"; CancelChanges and FillDocumentAttributeDictionary compare
        /// it against these exact literals to choose their behaviour.
        /// </summary>
        public string PrimaryModeOfOperation
        {
            get { return this._primaryModeOfOperation; }
            set { this._primaryModeOfOperation = value; RaisePropertyChanged("PrimaryModeOfOperation"); }
        }

        bool _isWaitIndicatorVisible;
        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { this._isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }

        string _waitIndicatorText;
        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set { this._waitIndicatorText = value; RaisePropertyChanged("WaitIndicatorText"); }
        }

        string _title;
        public string Title
        {
            get { return this._title; }
            set { this._title = value; RaisePropertyChanged("Title"); }
        }

        long _comFolderId;
        /// <summary>
        /// The setter raises no notification; the value is kept so CancelChanges can pass it back
        /// into Init.
        /// </summary>
        public long ComFolderId
        {
            get { return _comFolderId; }
            set { _comFolderId = value; }
        }

        string _name;

        /// <summary>
        /// Keys are read as an attribute id, a '-', then further text:
        /// FillDocumentAttributeDictionary matches keys by the prefix "id-" and converts the text
        /// before the first '-' with Convert.ToInt64, so every key must contain '-' after a numeric
        /// id. Init loads it from the server.
        /// </summary>
        public Dictionary<String, String> PossibleValuesDictionary;

        public long _comDocumentClassid;
        /// <summary>
        /// The setter raises no notification; Init raises "ComDocumentClassid" itself once loading
        /// has finished.
        /// </summary>
        public long ComDocumentClassid
        {
            get { return _comDocumentClassid; }
            set { _comDocumentClassid = value; }
        }

        ComDocumentClass _comDocumentClass;
        private ObservableCollection<ComDocumentClass> _comDocumentClasses = new ObservableCollection<ComDocumentClass>();
        public ObservableCollection<ComDocumentClass> ComDocumentClasses
        {
            get { return _comDocumentClasses; }
            set { _comDocumentClasses = value; RaisePropertyChanged("ComDocumentClasses"); }
        }

        private ObservableCollection<ComUser> _users=new ObservableCollection<ComUser>();

        string _ownerOfTask;
        /// <summary>
        /// Holds the string "True" rather than a bool; Init only ever assigns "True", so when the
        /// edit-mode permission check fails the value is simply not touched.
        /// </summary>
        public String OwnerOfTask
            {
            get { return _ownerOfTask; }
            set { _ownerOfTask = value; RaisePropertyChanged("OwnerOfTask"); }
        }

        string _supervisorOfTask;
        public String SupervisorOfTask
        {
            get { return _supervisorOfTask; }
            set { this._supervisorOfTask = value; RaisePropertyChanged("SupervisorOfTask"); }
            }

        DocumentAttributeDictionary _documentAttributeDictionary=new DocumentAttributeDictionary();
        public DocumentAttributeDictionary DocumentAttributeDictionary
        {
            get { return this._documentAttributeDictionary; }
            set { this._documentAttributeDictionary = value; RaisePropertyChanged("DocumentAttributeDictionary"); }
        }

        /// <summary>
        /// Rebuilt on every read: all company users from the local repository, minus those whose
        /// Sid already appears in TaskParticipants, minus the user named "system" in any letter
        /// case, records whose RecordState is not 1 and InActive users. Example: users A, B and
        /// SYSTEM with participant B give [A]. Adding to TaskParticipants does not refresh this by
        /// itself, so callers raise "Users".
        /// </summary>
        public List<ComUser> Users
        {
            get
            {
                var lst = RepositoryLocal.GetComUser_All(this.CompanyId).Where(p => !TaskParticipants.Select(q => q.ComUserSid).Contains(p.Sid)).ToList();
                lst = lst.Where(q => q.UserName.ToLower() != "system" && q.RecordState == 1 && q.UserKind!=UserKindsEnum.InActive).ToList();  //Exclude the System User from the List of users available for task assignment
                return lst;
            }
        }

        ObservableCollection<ComTaskParticipant> _taskParticipants = new ObservableCollection<ComTaskParticipant>();
        public ObservableCollection<ComTaskParticipant> TaskParticipants
        {
            get { return this._taskParticipants; }
            // Raises "Users" as well, because the Users list filters on the participants.
            set { this._taskParticipants = value; RaisePropertyChanged("TaskParticipants"); RaisePropertyChanged("Users"); }
        }

        public ComDocumentClass ComDocumentClass
        {
            get { return this._comDocumentClass; }
            set
            {
                // The reference check skips notifications when the same class is assigned again;
                // Title is raised too because it is bound alongside the class.
                if (value != _comDocumentClass)
                {
                    _comDocumentClass = value;
                    RaisePropertyChanged("ComDocumentClass");
                    RaisePropertyChanged("Title");
                }
            }
        }

        string _description;

        public string Description
        {
            get
            {
                // Before Init has created or loaded a document, the value comes from the backing
                // field; after that it is the StringValue of the "DOCUMENT DESCRIPTION" attribute,
                // and First throws InvalidOperationException if the document has no such
                // attribute.
                if (this.ComDocument == null)
                {
                    return _description;
                }
                else
                {
                    var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT DESCRIPTION");
                    return attribute.StringValue;
                }
            }
            set
            {
                // Writes straight into the document attribute, so a ComDocument must already exist
                // when this setter runs.
                var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT DESCRIPTION");
                attribute.StringValue = value;
                // Called after the write because, when the class has no naming pattern, the
                // document name is built from the description.
                SetDocumentName();
                RaisePropertyChanged("Description");
                RaisePropertyChanged("ComDocument");
            }
        }

        string _fileExtion= String.Empty;
        public string FileExtion
        {
            get { return this._fileExtion; }
            set { _fileExtion = value; RaisePropertyChanged("FileExtion"); }
        }

        ComDocument _comDocument;
        public ComDocument ComDocument
        {
            get { return this._comDocument; }
            set
            {
                // Every task-field property reads its value from this document's attributes, so
                // all of them are raised when the document is replaced.
                if (value != this._comDocument)
                {
                    this._comDocument = value;
                    RaisePropertyChanged("ComDocument");
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("TaskStatus");
                    RaisePropertyChanged("IsHighPriority");
                    RaisePropertyChanged("TaskKind");
                    RaisePropertyChanged("FromDate");
                    RaisePropertyChanged("ToDate");
                }
            }
        }

        public int TaskStatus
        {
            get
            {
                // With no document the dialog shows Assigned; otherwise the attribute text is
                // parsed by enum name with the case-sensitive Enum.Parse, which throws on text
                // that names no member. Example: a stored "Assigned" yields
                // (int)TaskStatusEnum.Assigned.
                if (this.ComDocument == null)
                {
                    return (int)TaskStatusEnum.Assigned;
                }
                else
                {
                    var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK STATUS");
                    return (int)(TaskStatusEnum)Enum.Parse(typeof(TaskStatusEnum), attribute.StringValue);
                }
            }
            set
            {
                // The int from the binding is cast back to TaskStatusEnum and stored as the member
                // name, the same form the getter parses.
                var taskStatus = (TaskStatusEnum)value;
                var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK STATUS");
                attribute.StringValue = taskStatus.ToString();
                RaisePropertyChanged("TaskStatus");
            }
        }

        DateTime? _originalFromDate=null;
        /// <summary>
        /// Set only in Init's edit branch from the dates as loaded, so both remain null for a new
        /// task.
        /// </summary>
        public DateTime? OriginalFromDate
        {
            get { return _originalFromDate; }
            set { _originalFromDate = value; RaisePropertyChanged("OriginalFromDate"); }
        }

        DateTime? _originalToDate=null;
        public DateTime? OriginalToDate
        {
            get { return _originalToDate; }
            set { _originalToDate = value; RaisePropertyChanged("OriginalToDate"); }
        }


        public bool TaskKind
        {
            get
            {
                // False means Private and true means any other stored text; the comparison ignores
                // case under the current culture, so "private" also reads as false. With no
                // document the getter returns false.
                if (this.ComDocument == null)
                {
                    return false;
                }
                else
                {
                    var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK KIND");
                    var value = (string)attribute.StringValue;
                    if (String.Equals(value.ToString(), TaskKindsEnum.Private.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            set
            {
                var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK KIND");
                // Stores the literals "Private" and "Public", which the getter compares against
                // the Private member name.
                if (!value)
                {
                    attribute.StringValue = "Private";
                }
                else
                {
                    attribute.StringValue = "Public";
                }
                RaisePropertyChanged("TaskKind");
                RaisePropertyChanged("ComDocument");
            }
        }


        public bool IsHighPriority
        {
            get
            {
                // Only text equal to the Normal member name, ignoring case, reads as false; High
                // or any other text reads as true.
                if (this.ComDocument == null)
                {
                    return false;
                }
                else
                {
                    var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK PRIORITY");
                    var value = (string)attribute.StringValue;
                    if (String.Equals(value.ToString(), TaskPrioritiesEnum.Normal.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            set
            {
                var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK PRIORITY");
                // Stores the enum member names Normal or High, which keeps the getter's comparison
                // working.
                if (!value)
                {
                    attribute.StringValue = TaskPrioritiesEnum.Normal.ToString();
                }
                else
                {
                    attribute.StringValue = TaskPrioritiesEnum.High.ToString();
                }
                RaisePropertyChanged("IsHighPriority");
                RaisePropertyChanged("ComDocument");
            }
        }

        public DateTime FromDate
        {
            get
            {
                // With no document this returns the current time including its time of day;
                // otherwise it takes the date part of the stored offset's DateTime without
                // converting time zones, unlike ToDate.
                if (this.ComDocument == null)
                {
                    return DateTime.Now;
                }
                else
                {
                    var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK START DATE");
                    var value = attribute.DateTimeValue.Value.DateTime.Date;
                    return value;
                }
            }
            set
            {
                var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK START DATE");
                // Only the date (midnight) is stored; assigning the DateTime to the nullable
                // DateTimeOffset uses the implicit conversion, which takes its offset from the
                // value's Kind.
                attribute.DateTimeValue = value.Date;
                // Description and ComDocument are raised after renaming because the naming pattern
                // can include this date.
                SetDocumentName();
                RaisePropertyChanged("FromDate");
                RaisePropertyChanged("Description");
                RaisePropertyChanged("ComDocument");
            }
        }

        public DateTime ToDate
        {
            get
            {
                if (ComDocument == null)
                {
                    // With no document the default due time is the last tick of today, i.e. today
                    // plus one day minus one tick.
                    return DateTime.Now.Date.AddDays(1).AddTicks(-1);
                }
                else
                {
                    var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK DUE DATE");
                    // Converts the stored value to local time before taking the date, so the
                    // end-of-day value written by the setter comes back as the day that was
                    // picked.
                    var value = attribute.DateTimeValue.Value.ToLocalTime().DateTime.Date;
                    return value;
                }
            }
            set
            {
                var attribute = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "TASK DUE DATE");
                // Stores the last tick of the picked local day converted to UTC. Example: picking
                // 5 March stores 5 March 23:59:59.9999999 local time, expressed in UTC; the getter
                // converts back to local and returns 5 March.
                attribute.DateTimeValue = (DateTimeOffset)DateTime.SpecifyKind(value.Date, DateTimeKind.Local).AddDays(1).AddTicks(-1).ToUniversalTime();
                SetDocumentName();
                RaisePropertyChanged("ToDate");
                RaisePropertyChanged("Description");
                RaisePropertyChanged("ComDocument");
            }
        }


        int _remindMeBeforeDays;
        public int RemindMeBeforeDays
        {
            get { return this._remindMeBeforeDays; }
            // Init sets this to 2 on every call, including the reload from CancelChanges.
            set { this._remindMeBeforeDays = value; RaisePropertyChanged("RemindMeBeforeDays"); }
        }


        #region "Constructor"

        public MaintainTaskDocumentViewModel()
        {
        }
        #endregion

        /// <summary>
        /// Initialize Mode and load up view object which is to be maintained
        /// </summary>
        public async Task<bool> Init(long companyId, long comFolderId, long? comDocumentId,string taskDescription)
        {
            // Sets the company-specific EntityManager and the company and folder ids before
            // anything else, since the later steps and the other members read CompanyId and
            // ComFolderId.
            _em = App.EntityManagerProvider.GetCompany(companyId);
            this._companyId = companyId;
            this.ComFolderId = comFolderId;
            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            var tmp=await RepositoryLocal.GetComUser_All2(_companyId);

            //Get all the Document Classes which are available for Manual Selection & CAN be modified
            var comDocumentClasses = RepositoryLocal.GetAllComDocumentClassesForTask(_companyId).Where(p => p.IsAvailableForManualSelection).ToList();
            // Only classes available for manual selection and whose ActionOnModification is
            // HaveChanges remain; the collection is cleared and refilled rather than replaced, so
            // bindings to the existing instance keep working.
            comDocumentClasses = comDocumentClasses.Where(p => p.ActionOnModification == (int)ActionOnModificationEnum.HaveChanges).ToList();
            ComDocumentClasses.Clear();
            ComDocumentClasses.AddRange(comDocumentClasses);
            RemindMeBeforeDays = 2;

            // Cleared first so that a second Init, as run by CancelChanges, does not add the
            // participants twice.
            TaskParticipants.Clear();
            // A null id means a new task is created; any other value loads that document from the
            // server.
            if (comDocumentId == null)    //Adding new Task
            {
                PrimaryModeOfOperation = "New";
                this.Title = this.PrimaryModeOfOperation + " Task";
                // For a new task the possible values come from the target folder; in edit mode
                // they come from the loaded document's own folder.
                PossibleValuesDictionary = await RepositoryServer.GetListOfPossibleValues(this.CompanyId,comFolderId);
                // The new document is created as a TaskDocument with the logged in user's Sid, and
                // assigning it through the property raises all task-field notifications.
                ComDocument = RepositoryCreator.NewComDocument(companyId, comFolderId, DocumentKindsEnum.TaskDocument, loggedInUser.Sid);

                //This is a very STUPID way to handle this 
                //*****************Automatically Adding Task Class********************
                var comDocumentClass = RepositoryLocal.GetComDocumentClass_ByName(companyId, "Task");
                // New task documents get the class named "Task", whatever classes were loaded into
                // ComDocumentClasses above.
                ComDocument.ComDocumentClassId = comDocumentClass.Id;
                //********************************************************************

                TaskParticipants.AddRange(ComDocument.ComTaskParticipants);

                // Only a non-empty description is written; going through the Description setter
                // also renames the document via SetDocumentName.
                if (!String.IsNullOrEmpty(taskDescription))
                {
                    this.Description = taskDescription;
                }

                var allUsers = RepositoryLocal.GetActiveComUser_All(companyId);
                allUsers = allUsers.Where(p => !TaskParticipants.Select(q => q.ComUserSid).Contains(p.Sid)).ToList();
                allUsers = allUsers.Where(q => q.UserName.ToLower() != "system").ToList();  //Exclude the System User from the List of users available for task assignment
                this.Users.Clear();
                this.Users.AddRange(allUsers);

                this.OwnerOfTask = "True";     //Force by Default (yes) the logged in user to be a Owner.      

                this.SupervisorOfTask = "True";     //Force by Default (yes) the logged in user to also be a Supervisor of this Task.

                // AddRange on the collection bypasses the TaskParticipants setter, so "Users" and
                // "Description" are raised here explicitly.
                RaisePropertyChanged("Users");
                RaisePropertyChanged("Description");
            }
            else     //Maintaining the existing Task
            {
                PrimaryModeOfOperation = "Edit";
                var comDocument = await RepositoryServer.GetComDocument_ById(companyId, (long)comDocumentId);
                PossibleValuesDictionary= await RepositoryServer.GetListOfPossibleValues(this.CompanyId,comDocument.ComFolderId);

                // The document is assigned before the participants are copied because
                // TaskParticipants is filled from its ComTaskParticipants.
                ComDocument = comDocument;
                TaskParticipants.AddRange(ComDocument.ComTaskParticipants);
                RaisePropertyChanged("Users");

                this.Title = "Maintain Task";
                // Participants are fetched again from the server to decide the logged in user's
                // role on this task.
                var comTaskparticipants = await RepositoryServer.GetComTaskParticipant_ByDocumentId(companyId, (long)comDocumentId);
                var logginUserParticipate = comTaskparticipants.FirstOrDefault(q => q.ComUserSid == this.LoggedInUser.Sid);
                // Grants owner when the user is a participant with IsOwner, or has kind User or
                // CompanyAdministrator, or kind BuiltIn. Example: a non-owner participant of kind
                // User makes the inner AND false, so the negation is true and the user becomes
                // owner.
                if (!((logginUserParticipate == null || !logginUserParticipate.IsOwner) && (LoggedInUser.UserKind != UserKindsEnum.User && LoggedInUser.UserKind != UserKindsEnum.CompanyAdministrator)) || LoggedInUser.UserKind == UserKindsEnum.BuiltIn)
                {
                    this.OwnerOfTask = "True";
                }
                // Supervisor status comes only from the participant row's IsSupervisor flag, with
                // no user-kind override.
                if (logginUserParticipate != null && logginUserParticipate.IsSupervisor)
                {
                    this.SupervisorOfTask = "True";
                }

                // The original start date keeps the stored date part without conversion, while the
                // due date below is converted to local time first, matching the FromDate and
                // ToDate getters; First throws if either attribute is missing.
                var dt = comDocument.ComDocumentAttributes.First(q => q.ComAttribute.Name == "TASK START DATE");
                if (dt is object)
                {
                    this.OriginalFromDate = dt.DateTimeValue.Value.Date;
                }

                dt = comDocument.ComDocumentAttributes.First(q => q.ComAttribute.Name == "TASK DUE DATE");
                if (dt is object)
                {
                    this.OriginalToDate = dt.DateTimeValue.Value.ToLocalTime().Date;
                }

                var allUsers = RepositoryLocal.GetActiveComUser_All(companyId);
                allUsers = allUsers.Where(p => !TaskParticipants.Select(q => q.ComUserSid).Contains(p.Sid)).ToList();
                allUsers = allUsers.Where(q => q.UserName.ToLower() != "system").ToList();  //Exclude the System User from the List of users available for task assignment
                Users.Clear();
                Users.AddRange(allUsers);

                RaisePropertyChanged("Users");
            }
            // Raised for both branches once the document, class and title are in place.
            RaisePropertyChanged("ComDocument");
            RaisePropertyChanged("ComDocumentClassid");
            RaisePropertyChanged("Title");
            return true;
        }

        /// <summary>
        /// Builds ComDocument.Name from the class's FileNamingPattern, replacing each [token] with
        /// the matching attribute value. Example: "[DOCUMENT DESCRIPTION]_[TASK DUE DATE]" first
        /// appends the text before '[' (none), takes the token, leaves "_[TASK DUE DATE]", appends
        /// the description, then appends "_" and the due date formatted with the company's default
        /// date format; leftover pattern text and the extension name follow, and the result passes
        /// through GetCleanFileName.
        /// </summary>
        public void SetDocumentName()
        {
            var documentClass = ComDocument.ComDocumentClass;
            if (documentClass is object && documentClass.FileNamingPattern is object && documentClass.FileNamingPattern != "")
            {   //Compose the file name as per the file naming pattern
                // The date format comes from the company's system settings and is used as the
                // format string for date tokens.
                var dateTimeFormat = RepositoryLocal.GetComSystemSetting_ById(CompanyId, (long)SystemSettingsEnum.DefaultDateFormat);
                var doubleFormat = RepositoryLocal.GetComSystemSetting_ById(CompanyId, (long)SystemSettingsEnum.DefaultDoubleFormat);

                var pattern = documentClass.FileNamingPattern;      // [Vendor][Document Kind]-[Document Date].pdf
                var beginOfSearchToken = pattern.IndexOf("[");
                string newDocumentName = null;
                while (beginOfSearchToken > -1)
                {
                    // Concatenating onto a null string treats it as empty, so the first piece
                    // starts the name.
                    newDocumentName = newDocumentName + pattern.Substring(0, beginOfSearchToken);
                    var endOfSearchToken = pattern.IndexOf("]");
                    var token = pattern.Substring(beginOfSearchToken + 1, endOfSearchToken - beginOfSearchToken - 1);
                    pattern = pattern.Substring(endOfSearchToken + 1);

                    // Values being edited in DocumentAttributeDictionary take precedence; the
                    // document's own attributes are consulted only when the token is not found
                    // there.
                    var attribute = this.DocumentAttributeDictionary.Select(e => e.Value as ComDocumentAttribute)
                                 .FirstOrDefault(p => p?.ComAttribute.Name == token);

                    if (attribute == null)
                    {
                        attribute = ComDocument.ComDocumentAttributes.FirstOrDefault(p => p.ComAttribute.Name == token);
                    }

                    // Tokens with no matching attribute, a null value or a data type other than
                    // the four handled here add nothing, leaving only the surrounding literal
                    // text.
                    if (attribute is object)
                    {
                        if (attribute.ComAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTimeType)
                        {
                            if (attribute.DateTimeValue is object)
                            {
                                newDocumentName = newDocumentName + attribute.DateTimeValue.Value.ToString(dateTimeFormat.VariableValue);
                            }
                        }
                        else if (attribute.ComAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.StringType)
                        {
                            if (attribute.StringValue is object)
                            {
                                newDocumentName = newDocumentName + attribute.StringValue;
                            }
                        }
                        else if (attribute.ComAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.IntegerType)
                        {
                            if (attribute.IntegerValue is object)
                            {
                                newDocumentName = newDocumentName + attribute.IntegerValue.ToString();
                            }
                        }
                        else if (attribute.ComAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.BooleanType)
                        {
                            if (attribute.BooleanValue is object)
                            {
                                newDocumentName = newDocumentName + attribute.BooleanValue.Value.ToString();
                            }
                        }
                    }
                    beginOfSearchToken = pattern.IndexOf("[");
                }
                newDocumentName = newDocumentName + pattern;
                var ext = ComDocument.ComDocumentExtension;
                ComDocument.Name = FileOperationHelper.GetCleanFileName(newDocumentName + ext.Name);
            }
            else
            {   //Use the description for the document name
                // Without a naming pattern the name is the description plus the extension name.
                ComDocument.Name = FileOperationHelper.GetCleanFileName(Description + ComDocument.ComDocumentExtension.Name);                
            }
            RaisePropertyChanged("ComDocument");
        }

        /// <summary>
        /// Rejects every pending change for the company, then either asks the view to close (new
        /// task) or switches to "View" and reruns Init for the same document to reload it. Being
        /// async void, callers cannot await the reload.
        /// </summary>
        public async void CancelChanges()
        {
            RepositoryContext.RejectChanges(CompanyId);

            if (PrimaryModeOfOperation == "New")
            {
                this.OnRequestClose?.Invoke(this, new EventArgs());
            }

            if (PrimaryModeOfOperation == "Edit")
            {
                PrimaryModeOfOperation = "View";
                await Init(CompanyId, ComFolderId, this.ComDocument.Id,null);
            }
            
            RaisePropertyChanged("PrimaryModeOfOperation");
        }

        public void FillDocumentAttributeDictionary(ComDocumentClass comDocumentClass)
        {
            //We copy the dictionary to itself, but before we did that, we detach all Document Attributes that were only added
            //This is required because we ONLY want to save the doc attribute rows which are changed
            var lst = DocumentAttributeDictionary.ToList();
            // Only entries in the Added state are detached; rows that were already saved stay
            // attached with whatever state they have.
            foreach (var kv in lst)
            {
                var att = (ComDocumentAttribute)kv.Value;
                if (att.EntityAspect.EntityState == EntityState.Added)
                {
                    att.EntityAspect.EntityState = EntityState.Detached;
                }
            }

            DocumentAttributeDictionary.Clear();
            // With no document or no mode the dictionary is left empty and no notification is
            // raised.
            if (this.ComDocument == null) { return; }

            if (PrimaryModeOfOperation == null) { return; }

            // View mode lists every attribute of the document keyed by its Id, without possible
            // values or new rows, and raises no notification.
            if (this.PrimaryModeOfOperation == "View")
            {   //Handle existing attributes
                foreach (var docAtr in ComDocument.ComDocumentAttributes)
                {
                    DocumentAttributeDictionary.Add(docAtr.Id.ToString(), docAtr);
                }
            }
            else
            {    //Adding or Editing
                //*******LOGIC FOR CREATING Atrributes If NOT Already existing, that is when we add the document
                var automanagedAttributeIds = comDocumentClass.ComDocumentClassAttributes.Where(p => !p.IsValueAutoManaged).Select(q => q.ComAttributeId).ToList();

                // automanagedAttributeIds holds the ComAttributeIds of class attributes with
                // IsValueAutoManaged false; only document attributes with those ids are taken
                // here, each with its distinct possible values.
                var availableDocumentAttributes = ComDocument.ComDocumentAttributes.Where(p => automanagedAttributeIds.Contains(p.ComAttributeId)).ToList();
                foreach (var ad in availableDocumentAttributes)
                {
                    //Add Possible Values to each Item
                    ad.ListOfValues = PossibleValuesDictionary.Where(p => p.Key.StartsWith(ad.ComAttributeId + "-")).Select(p => p.Value).Distinct().ToList();
                                        
                    // Entries are keyed by the attribute's Id text, and Dictionary.Add throws if
                    // the same key is added twice.
                    DocumentAttributeDictionary.Add(ad.Id.ToString(), ad);
                }

                // Class attributes the document lacks get new attribute rows; when exactly one
                // possible value exists it is preselected, e.g. ["A"] sets StringValue to "A",
                // while two or more values leave it unset.
                var existing = ComDocument.ComDocumentAttributes.Select(p => p.ComAttributeId).ToList();
                var newComDocumentClassAttributes = comDocumentClass.ComDocumentClassAttributes.Where(p => !existing.Contains(p.ComAttributeId)).ToList();
                foreach (var atr in newComDocumentClassAttributes)
                {
                    //Add Possible Values to each Item
                    var listOfPossibleValues = PossibleValuesDictionary.Where(p => p.Key.StartsWith(atr.ComAttributeId + "-")).Select(p => p.Value).Distinct().ToList();
                    
                    var attribute = RepositoryCreator.NewComDocumentAttribute(CompanyId, this.ComDocument.Id, atr.ComAttributeId);
                    attribute.ListOfValues = listOfPossibleValues;
                    if (listOfPossibleValues.Count == 1)
                    {
                        attribute.StringValue = listOfPossibleValues[0];
                    }

                    DocumentAttributeDictionary.Add(attribute.Id.ToString(), attribute);
                }


                // These queries are lazy, so itemsInDictionary reflects the dictionary at the
                // moment it is enumerated; existsIn yields one attribute-id text per
                // possible-values key, with repeats when an id has several keys.
                var itemsInDictionary = DocumentAttributeDictionary.Select(p => p.Value as ComDocumentAttribute).Select(q => q.ComAttributeId);
                var existsIn = PossibleValuesDictionary.Select(p => p.Key.Substring(0, p.Key.IndexOf('-')));
                var newAttributes = ComDocument.ComDocumentAttributes.Where(p => existsIn.Select(q => Convert.ToInt64(q)).Contains(p.ComAttributeId)).ToList();
                // Existing document attributes named in the possible-values keys but not yet in
                // the dictionary are added with their lists, preselecting a single value.
                var itemsNotInDictionary = newAttributes.Where(p => !itemsInDictionary.Contains(p.ComAttributeId)).ToList();

                foreach (var ad in itemsNotInDictionary)
                {
                    //Add Possible Values to each Item
                    var listOfPossibleValues = PossibleValuesDictionary.Where(p => p.Key.StartsWith(ad.ComAttributeId + "-")).Select(p => p.Value).Distinct().ToList();
                    ad.ListOfValues = listOfPossibleValues;
                    if (listOfPossibleValues.Count == 1)
                    {
                        ad.StringValue = listOfPossibleValues[0];
                    }
                    DocumentAttributeDictionary.Add(ad.Id.ToString(), ad);
                }

                var itemsInDictionary2 = DocumentAttributeDictionary.Select(p => p.Value as ComDocumentAttribute).Select(q => q.ComAttributeId.ToString());
                // Because itemsInDictionary2 is re-evaluated on each Contains call, an id added
                // during this loop is filtered out for later keys: with two keys starting "17-", a
                // row for attribute 17 is created only once.
                var newComDocumentAttributes = existsIn.Where(p => !itemsInDictionary2.Contains(p));
                foreach (var atr in newComDocumentAttributes)
                {
                    //Add Possible Values to each Item
                    var listOfPossibleValues = PossibleValuesDictionary.Where(p => p.Key.StartsWith(atr + "-")).Select(p => p.Value).Distinct().ToList();

                    // Creates rows for ids that appear only in the possible values, whether or not
                    // the class lists them.
                    var attribute = RepositoryCreator.NewComDocumentAttribute(CompanyId,this.ComDocument.Id,Convert.ToInt64(atr));
                    attribute.ListOfValues = listOfPossibleValues;
                    if (listOfPossibleValues.Count == 1)
                    {
                        attribute.StringValue = listOfPossibleValues[0];
                    }

                    DocumentAttributeDictionary.Add(attribute.Id.ToString(), attribute);
                }
                // Only the add or edit branch raises this notification.
                RaisePropertyChanged("DocumentAttributeDictionary");
            }
        }


        /// <summary>
        /// Starts an edit on the entity through IEditableObject before switching the mode to
        /// "Edit", the mode that CancelChanges and FillDocumentAttributeDictionary check.
        /// </summary>
        public void EditRecord()
        {
            ((IEditableObject)this.ComDocument.EntityAspect.Entity).BeginEdit();
            PrimaryModeOfOperation = "Edit";
        }
    }
}
