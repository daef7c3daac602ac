/*
 * Backs a dialog that lists the diary notes attached to one document or folder and adds new ones.
 * Init must run first: it records the company, the current user and the target id, puts the dialog
 * in "New" mode and replaces ComNotes with notes fetched from the server. AddComNoteMemo then
 * builds a note from MemoText for whichever target id is set, saves the company's pending changes
 * and clears MemoText, while CancelChanges rejects pending changes instead. Most properties raise
 * PropertyChanged so a bound view refreshes, and the wait indicator properties show progress
 * during a save.
 */
using Breeze.Sharp;
using DevExpress.Mvvm;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Nordetra.Views.TaskDialogs
{
    public class MaintainNoteViewModel : INotifyPropertyChanged
    {
        EntityManager _em;
        long _companyId;
        int _objectKind;
        private MstUser _loggedInUser;
        private ComNote _comNote;
        private ObservableCollection<ComNote> _comNotes = new ObservableCollection<ComNote>();
        /// <summary>
        /// Only one of the folder id and the document id is meant to be set; AddComNoteMemo picks
        /// the target by checking the document id first.
        /// </summary>
        private long? _comFolderId;
        private long? _comDocumentId;


        /// <summary>
        /// Private auto-property used as the backing store for NoticeType.
        /// </summary>
        private NoticeTypeEnum _noticeType { get; set; }

        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        private string _primaryModeOfOperation;
        private string _memoText;
        private string _memoTextToView;
        private string _title;
        private string _location;

        public event EventHandler OnRequestClose;

        public event PropertyChangedEventHandler PropertyChanged;

       
        public ICommand<DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread> ShowFilterRows { get; set; }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public long? ComDocumentId
        {
            get { return _comDocumentId; }
            set
            {
                _comDocumentId = value;
                RaisePropertyChanged(nameof(ComDocumentId));
            }
        }

        public long? ComFolderId
        {
            get { return _comFolderId; }
            set
            {
                _comFolderId = value;
                RaisePropertyChanged(nameof(ComFolderId));
            }
        }

        public string MemoText
        {
            get { return _memoText; }
            set
            {
                _memoText = value;
                RaisePropertyChanged(nameof(MemoText));
            }
        }

        public string MemoTextToView
        {
            get { return _memoTextToView; }
            set
            {
                _memoTextToView = value;
                RaisePropertyChanged(nameof(MemoTextToView));
            }
        }

        /// <summary>
        /// Unlike most properties here, ObjectKind and CompanyId raise no change notification, so a
        /// bound view will not see later changes to them.
        /// </summary>
        public int ObjectKind
        {
            get { return _objectKind; }
            set { _objectKind = value; }
        }

        public long CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged(nameof(LoggedInUser));
            }
        }

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {
                _primaryModeOfOperation = value;
                RaisePropertyChanged(nameof(PrimaryModeOfOperation));
            }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set
            {
                _isWaitIndicatorVisible = value;
                RaisePropertyChanged(nameof(IsWaitIndicatorVisible));
            }
        }

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set
            {
                _waitIndicatorText = value;
                RaisePropertyChanged(nameof(WaitIndicatorText));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                RaisePropertyChanged(nameof(Location));
            }
        }

        public ComNote ComNote
        {
            get { return _comNote; }
            set
            {
                // Notification fires only when a different reference is assigned; reassigning the
                // same note raises nothing.
                if (value != _comNote)
                {
                    _comNote = value;
                    RaisePropertyChanged(nameof(ComNote));
                }
            }
        }

        public ObservableCollection<ComNote> ComNotes
        {
            get { return _comNotes; }
            set
            {
                _comNotes = value;
                RaisePropertyChanged(nameof(ComNotes));
            }
        }

        public NoticeTypeEnum NoticeType
        {
            get { return _noticeType; }
            set
            {
                _noticeType = value;
                RaisePropertyChanged(nameof(NoticeType));
            }
        }


        public MaintainNoteViewModel() { }


        /// <summary>
        /// The company context is taken from the provider before anything else, and the user is
        /// looked up by the authenticated user name. An objectKind of 1 stores objectId as
        /// ComDocumentId; any other value stores it as ComFolderId.
        /// </summary>
        public async Task<bool> Init(long companyId, int objectKind, long objectId, NoticeTypeEnum noticeTypeEnum, string fullPath)
        {
            _em = App.EntityManagerProvider.GetCompany(companyId);

            CompanyId = companyId;

            MstUser loggedInUser = Repository.RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            ObjectKind = objectKind;

            if (ObjectKind == 1)
            {
                ComDocumentId = objectId;
            }
            else {
                ComFolderId = objectId;
            }
           
            NoticeType = noticeTypeEnum;
            Location = fullPath;


            PrimaryModeOfOperation = "New";
            Title = "Create Diary Entry";

            // Clearing the current collection first empties any bound list while the server call
            // below is still awaited.
            ComNotes.Clear();

            // Kind 2 loads notes by folder id; every other kind loads them by document id.
            // Convert.ToInt32 throws OverflowException for an objectId outside the Int32 range,
            // for example 3000000000.
            if (ObjectKind == 2)
            {
                var comNotesTmp = await RepositoryServer.GetComNotes_ByComFolderId(CompanyId, Convert.ToInt32(objectId));
                // A new collection is assigned rather than filled item by item, so the setter
                // raises a single ComNotes change.
                ComNotes = new ObservableCollection<ComNote>(comNotesTmp);
            }
            else {
                var comNotes = await RepositoryServer.GetComNotes_ByComDocumentId(CompanyId, Convert.ToInt32(objectId));
                ComNotes = new ObservableCollection<ComNote>(comNotes);
            }

            

            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(MemoText));
            RaisePropertyChanged("IsResponseRequired");

            // Always returns true once both server calls complete; any failure surfaces as an
            // exception from the awaited call.
            return true;
        }

        /// <summary>
        /// Requires Init first: if neither ComDocumentId nor ComFolderId is set, reading
        /// _comFolderId.Value throws InvalidOperationException.
        /// </summary>
        public async Task<bool> AddComNoteMemo()
        {
            WaitIndicatorText = "Adding Note...";
            IsWaitIndicatorVisible = true;

            // The new note becomes the ComNote property, so the view can bind to it. It is created
            // for the company id stored by Init.
            ComNote = RepositoryCreator.NewComNote(_companyId);
            if (_comDocumentId.HasValue == false)
            {
                ComNote.ComFolderId = _comFolderId.Value;
            }
            else {
                ComNote.ComDocumentId = _comDocumentId.Value;
            }
            ComNote.MemoText = MemoText;
            ComNote.CreatedByComUserSid = LoggedInUser.Sid;
            ComNote.MemoText = MemoText;

            // Saves every pending change in the company's context, not just this note. If the save
            // throws, the lines below do not run and the wait indicator stays visible.
            var saveResult = await RepositoryContext.SaveChanges(_companyId);
            
            IsWaitIndicatorVisible = false;
            // Clearing MemoText resets the input for the next entry. The saved note is not added
            // to ComNotes here; AddComNoteToItemSource does that.
            MemoText = null;
            return true;
        }

        public void CancelChanges()
        {
            // Discards every unsaved change in the company's context, including a note created by
            // AddComNoteMemo that was never saved.
            RepositoryContext.RejectChanges(CompanyId);
        }

        public void AddComNoteToItemSource(ComNote comNote)
        {
           ComNotes.Add(comNote);
           // ObservableCollection.Add already raises CollectionChanged; this extra notification
           // also refreshes bindings that watch the ComNotes property itself.
           RaisePropertyChanged(nameof(ComNotes));
        }
    }
}
