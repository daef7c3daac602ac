/*
 * Shows one company's reminders, notifications, notes or tasks in a DevExpress grid that pages
 * rows from an OData service through an instant-feedback source. The constructor builds the view
 * model, and Init then loads the logged-in user and opens the Reminders mode. From then on the
 * mode buttons, the user selector, the dismissed-items checkbox and Refresh all call
 * getNoticeData, which replaces the data source, and every request it makes carries a bearer token
 * added by OnBuildingRequest. Image cells are computed per row and left empty while an export
 * runs. When the focused row changes, the memo text updates at once and a one-second timer then
 * sends the row's document to the main window's information pane. A double-click opens the editor
 * that fits the row's notice type, and a click in the object cell opens the linked document or
 * folder in the explorer.
 */
using AppModel.Company;
using Default;
using DevExpress.Data;
using DevExpress.Data.Async.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.XtraPrinting;
using Microsoft.Win32;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.TaskDialogs;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
// Grid rows come from the OData service, so PseudoComNotice is the OData proxy class.
using PseudoComNotice = AppModel.Company.PseudoComNotice;

namespace Nordetra.Views.Main
{
    /// <summary>
    /// Interaction logic for DiaryView.xaml
    /// </summary>
    public partial class DiaryView
    {
        /// <summary>
        /// View model used as the DataContext; getNoticeData reads CompanyId, SelectedOperationType
        /// and SelectedUserSid from it at every reload, so set them before calling it.
        /// </summary>
        public readonly DiaryViewModel _vm;
        /// <summary>
        /// Replaced by each getNoticeData call, and the grid's ItemsSource is this instance's Data;
        /// BiDiaryEntry_OnItemClick refreshes whatever instance is stored here, so it must stay the
        /// one attached to the grid.
        /// </summary>
        private DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource comNotesSource;
        /// <summary>
        /// True only while BarButtonExportSearchResult_ItemClick runs; the NoticeTypeId, IsOverDue,
        /// IsHighPriorityVal and ObjectIcon columns return without setting a value while it is set,
        /// so the export gets no image cells.
        /// </summary>
        bool flgExport = false;
        /// <summary>
        /// Mirrors the dismissed-items checkbox; getNoticeData sends it as the IncludeAll query
        /// option, but only in the Reminders and Tasks queries.
        /// </summary>
        bool flgIncludeDismissremider = false;


        /// <summary>
        /// Used as a one-second debounce: the current-item handler restarts it and the tick handler
        /// stops it first, so the information pane loads once per pause and not once for every row
        /// passed over.
        /// </summary>
        private readonly DispatcherTimer _documentItemChangedTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1),
            IsEnabled = false
        };

        /// <summary>
        /// If any step throws, the message is shown and the constructor still returns normally, so
        /// fields set after the failing step stay unset.
        /// </summary>
        public DiaryView(long companyId)
        {
            try
            {
                InitializeComponent();
                _vm = new DiaryViewModel(companyId);
                // This first source is never attached to the grid; getNoticeData replaces it
                // before the grid reads any rows.
                comNotesSource = new DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource();
                DataContext = _vm;
                // Init is async void, so the constructor returns at Init's first await and does
                // not wait for the data; Init catches and shows its own errors.
                Init(companyId);
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }
        /// <summary>
        /// Drops the grid's reference to the current source's rows; comNotesSource itself stays in
        /// place until the next getNoticeData call.
        /// </summary>
        public void ReleaseResources()
        {
            GridControlNotes.ItemsSource = null;
        }
        /// <summary>
        /// The order matters: LoggedInUser is set before anything else, and
        /// radioButtons_EditValueChanged ignores mode changes until it is non-null, so a change
        /// arriving early cannot start a query before the view model is ready.
        /// </summary>
        public async void Init(long companyId)
        {
            try
            {
                var loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;
                // Awaited before the first query because getNoticeData and the unbound-column
                // lookups read the view model's company and user state.
                await _vm.Init(companyId);
                // The tick handler is attached only here, so the debounce timer does nothing for
                // rows focused before Init reaches this line.
                _documentItemChangedTimer.Tick += DocumentItemChangedTimerTick;
                _vm.SelectedOperationType = "Reminders";
                // SetDateTimeHeader reads the radio buttons' EditValue, not SelectedOperationType,
                // so the column layout follows whatever the buttons show at this point.
                SetDateTimeHeader();
                getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }
        /// <summary>
        /// Each of the four branches rebuilds the source the same way and differs only in the OData
        /// entity set and its query options; any other operationType leaves the grid and its source
        /// as they were. The parameter shadows the field of the same name, so the value captured by
        /// the query is the one passed in.
        /// </summary>
        public void getNoticeData(String operationType, bool flgIncludeDismissremider)
        {

            if (operationType == "Reminders")
            {
                // A new source is built on every call so that the previous GetSource handler and
                // FixedFilter do not carry over into the new mode.
                comNotesSource = new DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource();
                // The grid is detached from the old rows before its filter is cleared, so the
                // cleared filter is not applied to the old source.
                GridControlNotes.ItemsSource = null;
                // Clears any filter the user set in the grid, so a filter from one mode does not
                // carry over into another.
                GridControlNotes.FilterString = "";
                // The company id is appended to the base address as text with nothing in between;
                // for company 42 the service root is the base address followed directly by 42.
                var context = new Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId.ToString()));
                // Each request this context builds passes through OnBuildingRequest, which adds
                // the Authorization header.
                context.BuildingRequest += OnBuildingRequest;
                // With no selected user, no FixedFilter is set and rows for every user are
                // returned; with one, the source gets an equality criterion on ComUserSid wrapped
                // in parentheses.
                if (_vm.SelectedUserSid != "" && _vm.SelectedUserSid != null)
                {
                    comNotesSource.FixedFilter = "(" + new BinaryOperator("ComUserSid", _vm.SelectedUserSid).ToString() + ")";
                }
                // The source raises GetSource when it needs the query; the lambda captures this
                // context and the flag passed to this call, so a changed checkbox only takes
                // effect after another getNoticeData call.
                comNotesSource.GetSource += (object d, DevExpress.Xpf.Core.ServerMode.GetODataSourceEventArgs e) =>
                {
                    // Id is the row key the instant-feedback source uses to identify each row.
                    e.KeyExpressions = new[] { "Id" };
                    // ComDocumentId and ComFolderId are sent as empty options, with IncludeAll set
                    // from the checkbox flag.
                    e.Query = context.ComReminders.AddQueryOption("ComDocumentId", "").AddQueryOption("ComFolderId", "").AddQueryOption("IncludeAll", flgIncludeDismissremider);
                    // Handled tells the source to use the query supplied here.
                    e.Handled = true;
                };
                GridControlNotes.ItemsSource = comNotesSource.Data;
            }
            else if (operationType == "Notifications")
            {
                comNotesSource = new DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource();
                GridControlNotes.ItemsSource = null;
                GridControlNotes.FilterString = "";
                var context = new Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId.ToString()));
                context.BuildingRequest += OnBuildingRequest;
                if (_vm.SelectedUserSid != "" && _vm.SelectedUserSid != null)
                {
                    comNotesSource.FixedFilter = "(" + new BinaryOperator("ComUserSid", _vm.SelectedUserSid).ToString() + ")";
                }
                comNotesSource.GetSource += (object d, DevExpress.Xpf.Core.ServerMode.GetODataSourceEventArgs e) =>
                {
                    e.KeyExpressions = new[] { "Id" };
                    // Notifications are queried without IncludeAll, so the dismissed-items
                    // checkbox has no effect in this mode.
                    e.Query = context.ComNotifications.AddQueryOption("ComDocumentId", "").AddQueryOption("ComFolderId", "");
                    e.Handled = true;
                };
                GridControlNotes.ItemsSource = comNotesSource.Data;
            }
            else if (operationType == "Notes")
            {
                comNotesSource = new DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource();
                GridControlNotes.ItemsSource = null;
                GridControlNotes.FilterString = "";
                var context = new Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId.ToString()));
                context.BuildingRequest += OnBuildingRequest;
                if (_vm.SelectedUserSid != "" && _vm.SelectedUserSid != null)
                {
                    comNotesSource.FixedFilter = "(" + new BinaryOperator("ComUserSid", _vm.SelectedUserSid).ToString() + ")";
                }
                comNotesSource.GetSource += (object d, DevExpress.Xpf.Core.ServerMode.GetODataSourceEventArgs e) =>
                {
                    e.KeyExpressions = new[] { "Id" };
                    // Notes are queried the same way as notifications, with the user filter
                    // applied through FixedFilter.
                    e.Query = context.ComNotes.AddQueryOption("ComDocumentId", "").AddQueryOption("ComFolderId", "");
                    e.Handled = true;
                };
                GridControlNotes.ItemsSource = comNotesSource.Data;
            }
            else if (operationType == "Tasks")
            {
                // Tasks set no FixedFilter; the selected user is sent instead as the ComUserSid
                // query option, and it is sent even when it is null or empty.
                comNotesSource = new DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource();
                GridControlNotes.ItemsSource = null;
                GridControlNotes.FilterString = "";
                var context = new Container(new Uri(Branding.ApiBaseUri + _vm.CompanyId.ToString()));
                context.BuildingRequest += OnBuildingRequest;
                comNotesSource.GetSource += (object d, DevExpress.Xpf.Core.ServerMode.GetODataSourceEventArgs e) =>
                {
                    e.KeyExpressions = new[] { "Id" };
                    // Tasks also take IncludeAll, so the checkbox value passed in applies here as
                    // it does for reminders.
                    e.Query = context.ComTasks.AddQueryOption("ComDocumentId", "").AddQueryOption("ComFolderId", "").AddQueryOption("IncludeAll", flgIncludeDismissremider).AddQueryOption("ComUserSid", _vm.SelectedUserSid);
                    e.Handled = true;
                };
                GridControlNotes.ItemsSource = comNotesSource.Data;
            }
        }

        /// <summary>
        /// The token is read from AuthenticationToken on each request, so whatever token is current
        /// when a page is fetched is the one sent.
        /// </summary>
        private void OnBuildingRequest(object sender, Microsoft.OData.Client.BuildingRequestEventArgs e)
        {
            e.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
        }

        /// <summary>
        /// Refresh rebuilds the whole source through getNoticeData instead of refreshing the
        /// existing one, which also clears the grid filter.
        /// </summary>
        private void biRefresh_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
        }
        /// <summary>
        /// The grid calls this for each unbound cell, and each branch is keyed on the column's
        /// FieldName and reads the raw fields of the row through GetListSourceFieldValue. A branch
        /// that returns without setting e.Value leaves the cell empty. Any exception is shown in a
        /// message box from inside this call.
        /// </summary>
        private void GridControlNotes_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            try
            {
                if (e.IsGetData)
                {

                    // Converts the raw TriggerDateTime text into the user's local time; a value
                    // stored with a +00:00 offset is shown shifted to the local offset.
                    if (e.Column.FieldName == "TriggerDateTime2")
                    {
                        // A missing or empty trigger time gives an empty cell rather than a parsed
                        // default.
                        if (e.GetListSourceFieldValue("TriggerDateTime") == null || e.GetListSourceFieldValue("TriggerDateTime").ToString() == "")
                        {
                            e.Value = null;
                            return;
                        }

                        string stringDate = Convert.ToString(e.GetListSourceFieldValue("TriggerDateTime"));
                        DateTimeOffset vefaDateConvert;
                        // The result of TryParse is not checked, so text that fails to parse
                        // leaves the default DateTimeOffset, and that is the value passed to
                        // ToLocalTime.
                        DateTimeOffset.TryParse(stringDate, out vefaDateConvert);
                        e.Value = vefaDateConvert.ToLocalTime();
                        return;
                    }

                    if (e.Column.FieldName == "NoticeTypeId")
                    {
                        // While exporting, the cell is left unset, so no image goes into the
                        // exported file.
                        if (flgExport)
                            return;

                        if (e.GetListSourceFieldValue("NoticeType") == null || e.GetListSourceFieldValue("NoticeType").ToString() == "")
                        {
                            e.Value = null;
                            return;
                        }

                        // The number is matched against NoticeTypeEnum: Note gets a bundled
                        // picture, Reminder and any other value such as Notification get
                        // DevExpress images, and Task gets no icon.
                        int NoticeType = Convert.ToInt32(e.GetListSourceFieldValue("NoticeType"));

                        if (NoticeType == (int)NoticeTypeEnum.Note)
                        {
                            e.Value = new BitmapImage(new Uri("/Nordetra;component/Images/custom/custom notes.png", UriKind.Relative));

                        }
                        else if (NoticeType == (int)NoticeTypeEnum.Reminder)
                        {
                            // DXImageExtension.ProvideValue is called with a null service provider
                            // to get the DevExpress image as an ImageSource in code rather than in
                            // XAML.
                            e.Value = new DevExpress.Xpf.Core.DXImageExtension { Image = new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom(@"Reminder_16x16.png") as DevExpress.Xpf.Core.DXImageInfo }.ProvideValue(null) as ImageSource;
                        }
                        else if (NoticeType == (int)NoticeTypeEnum.Task)
                        {
                            e.Value = null;
                        }
                        else
                        {
                            e.Value = new DevExpress.Xpf.Core.DXImageExtension { Image = new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom(@"Announcement_16x16.png") as DevExpress.Xpf.Core.DXImageInfo }.ProvideValue(null) as ImageSource;
                        }
                        return;
                    }

                    // Marks overdue tasks: only Task rows with status Open and a trigger date get
                    // past this check, and only dates earlier than today get the clock icon. A
                    // task due yesterday compares as -1 and shows the icon; one due today compares
                    // as 0 and shows none.
                    if (e.Column.FieldName == "IsOverDue")
                    {
                        if (flgExport)
                            return;

                        // Convert.ToInt32 turns a null NoticeType into 0, and the status is
                        // compared as text with the enum name, so it has to arrive as that name
                        // and not as a number.
                        int NoticeType = Convert.ToInt32(e.GetListSourceFieldValue("NoticeType"));
                        string Status = Convert.ToString(e.GetListSourceFieldValue("Status"));

                        if (e.GetListSourceFieldValue("TriggerDateTime") != null &&
                            NoticeType == (int)NoticeTypeEnum.Task && Status == TaskStatusEnum.Open.ToString())
                        {
                            var triggerDateText = e.GetListSourceFieldValue("TriggerDateTime").ToString();
                            if (triggerDateText != null)
                            {
                                // Only the date parts are compared, using local DateTime.Now and
                                // Convert.ToDateTime in the current culture, with no offset
                                // conversion of the kind TriggerDateTime2 applies.
                                int compareResult = DateTime.Compare(Convert.ToDateTime(triggerDateText).Date, DateTime.Now.Date);
                                if (compareResult < 0)
                                {
                                    e.Value = new DevExpress.Xpf.Core.DXImageExtension { Image = new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom(@"Time2_16x16.png") as DevExpress.Xpf.Core.DXImageInfo }.ProvideValue(null) as ImageSource;
                                    return;
                                }
                                else
                                {
                                    e.Value = null;
                                    return;
                                }
                            }
                            else
                            {
                                e.Value = null;
                                return;
                            }
                        }
                        else
                        {
                            e.Value = null;
                            return;
                        }
                    }

                    // Only the value 1 sets the exclamation icon; any other value leaves the cell
                    // unset and falls through to the ObjectIcon check, which does not match this
                    // column.
                    if (e.Column.FieldName == "IsHighPriorityVal")
                    {
                        if (flgExport)
                            return;

                        if (e.GetListSourceFieldValue("IsHighPriority") == null || e.GetListSourceFieldValue("IsHighPriority").ToString() == "")
                        {
                            e.Value = null;
                            return;
                        }

                        int IsHighPriority = Convert.ToInt32(e.GetListSourceFieldValue("IsHighPriority"));

                        if (IsHighPriority == 1)
                        {
                            e.Value = new BitmapImage(new Uri("/Nordetra;component/Images/Exclamation_Mark.png", UriKind.Relative));
                            return;
                        }
                    }

                    // Picks the object icon in this order: the folder with ObjectId 1 gets none,
                    // then a row with a ComIconId takes that icon from the local repository, and
                    // otherwise the icon comes from the row's document class or the file name.
                    if (e.Column.FieldName == "ObjectIcon")
                    {
                        if (flgExport)
                            return;

                        if (e.GetListSourceFieldValue("ObjectKind") == null || e.GetListSourceFieldValue("ObjectKind").ToString() == "")
                        {
                            e.Value = null;
                            return;
                        }
                        var objectkind = (e.GetListSourceFieldValue("ObjectKind").ToString());
                        // Note/Reminder of notes or reminders at MyDesk module
                        if (objectkind == ((int)FileSystemObjectsEnum.Folder).ToString() && e.GetListSourceFieldValue("ObjectId").ToString() == "1")
                        {
                            e.Value = null;
                            return;
                        }
                        else if (e.GetListSourceFieldValue("ComIconId") != null)
                        {
                            var comIconId = Convert.ToInt32(e.GetListSourceFieldValue("ComIconId"));
                            // The icon is looked up locally for each cell; if no icon is found,
                            // the cell stays unset.
                            var comIcon = RepositoryLocal.GetComIconById(_vm.CompanyId, comIconId);
                            if (comIcon != null)
                            {
                                // define if the icon is dual state or not,
                                // currently only folders are dual state but in future we can implement it in other objects too.
                                if (!comIcon.IsDualState)
                                {
                                    // For a dual-state icon the closed bitmap is used; a
                                    // single-state icon has only Bitmap.
                                    e.Value = comIcon.Bitmap;
                                }
                                else
                                {
                                    e.Value = comIcon.BitmapClose;
                                }
                            }
                        }
                        else
                        {
                            var comDocumentClassId = Convert.ToInt32(e.GetListSourceFieldValue("ComDocumentClassId"));
                            var cmDocumentClass = RepositoryLocal.GetComDocumentClass_ById(_vm.CompanyId, comDocumentClassId);
                            // A document class whose ActionOnModification equals 3 gets the task
                            // icon; any other class gets the icon matching the object's file name.
                            if (cmDocumentClass.ActionOnModification == 3)
                            {
                                e.Value = new DevExpress.Xpf.Core.DXImageExtension { Image = new DevExpress.Xpf.Core.Native.DXImageConverter().ConvertFrom(@"BOTask_16x16.png") as DevExpress.Xpf.Core.DXImageInfo }.ProvideValue(null) as System.Windows.Media.ImageSource;
                            }
                            else
                            {
                                var filename = Convert.ToString(e.GetListSourceFieldValue("ObjectName"));
                                e.Value = FileIconManager.FindIconForFilename(filename, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }
        /// <summary>
        /// The focused row comes wrapped in a thread-safe proxy, and OriginalRow gives the OData
        /// notice. Notes, reminders and notifications open a modal editor and reload the grid only
        /// when the dialog returns true; document tasks open a separate non-modal task window.
        /// </summary>
        private async void TableView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (GridControlNotes.CurrentItem != null)
                {
                    // The cast requires the current item to be a thread-safe proxy, which is the
                    // form the instant-feedback source gives its loaded rows.
                    var pseudoComNotice = ((ReadonlyThreadSafeProxyForObjectFromAnotherThread)GridControlNotes.CurrentItem).OriginalRow;
                    if (pseudoComNotice != null)
                    {
                        PseudoComNotice notesDetail = (PseudoComNotice)pseudoComNotice;

                        if (notesDetail != null)
                        {
                            if (notesDetail.NoticeType == (int)NoticeTypeEnum.Note)
                            {
                                // The linked object goes to the editor either as a document id or
                                // as a folder id; for ObjectKind Document and ObjectId 15 this
                                // gives document 15 and no folder, and for any other kind both ids
                                // are null.
                                long? comDocumentId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Document ? notesDetail.ObjectId : (long?)null;
                                long? comFolderId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Folder ? notesDetail.ObjectId : (long?)null;
                                NoteContentView frm = new NoteContentView(_vm.CompanyId, notesDetail.ComNoteId, comDocumentId, comFolderId, null, false);
                                // With no owner the dialog is not tied to any window.
                                frm.Owner = null;
                                if (frm.ShowDialog() == true)
                                {
                                    getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
                                    return;
                                }
                            }
                            else if (notesDetail.NoticeType == (int)NoticeTypeEnum.Reminder)
                            {
                                long? comDocumentId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Document ? notesDetail.ObjectId : (long?)null;
                                long? comFolderId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Folder ? notesDetail.ObjectId : (long?)null;
                                MaintainReminderView frm = new MaintainReminderView(_vm.CompanyId, notesDetail.ComReminderId, comDocumentId, comFolderId, null, false);
                                frm.Owner = null;
                                if (frm.ShowDialog() == true)
                                {
                                    getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
                                    return;
                                }
                            }
                            else if (notesDetail.NoticeType == (int)NoticeTypeEnum.Notification)
                            {
                                long? comDocumentId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Document ? notesDetail.ObjectId : (long?)null;
                                long? comFolderId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Folder ? notesDetail.ObjectId : (long?)null;
                                MaintainNotificationView frm = new MaintainNotificationView(_vm.CompanyId, notesDetail.ComNotificationId, comDocumentId, comFolderId, null, true);
                                frm.Owner = null;
                                if (frm.ShowDialog() == true)
                                {
                                    getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
                                    return;
                                }
                            }
                            else if (notesDetail.NoticeType == (int)NoticeTypeEnum.Task)
                            {
                                long? comDocumentId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Document ? notesDetail.ObjectId : (long?)null;
                                long? comFolderId = notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Folder ? notesDetail.ObjectId : (long?)null;
                                // Only tasks linked to a document open anything; a folder task
                                // returns without any action.
                                if (comDocumentId != null)
                                {
                                    var comSysUser = await RepositoryServer.GetComUser_ByUserName(_vm.CompanyId, "System");
                                    var comNotification = await RepositoryServer.GetComNotification_ByComDocumentId(_vm.CompanyId, comDocumentId.Value);
                                    // The access check runs only when the document's notification
                                    // belongs to the System user; then a null document from the
                                    // server is read as insufficient privileges and the window is
                                    // not opened.
                                    if (comNotification.ComUserSid == comSysUser.Sid)
                                    {
                                        var comDocument = await RepositoryServer.GetComDocument_ById(_vm.CompanyId, Convert.ToInt32(comNotification.ComDocumentId));
                                        if (comDocument == null)
                                        {
                                            MessageBox.Show("Operation denied because of insufficient privileges.", "Access deined " );
                                            return;
                                        }
                                    }                                    
                                    VeltevikTaskWindow tsk = new VeltevikTaskWindow(_vm.CompanyId, comDocumentId.Value);
                                    // Shown without waiting, so the grid is not reloaded after the
                                    // task window closes.
                                    tsk.Show();

                                }
                                return;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }

        /// <summary>
        /// The export format is chosen from the extension of the chosen file name; once the file is
        /// written it is passed to Process.Start.
        /// </summary>
        private void BarButtonExportSearchResult_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // Set before the dialog and the export so that the image columns return no value
                // while the export renders the grid.
                flgExport = true;
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
                saveFile.DefaultExt = "csv";
                saveFile.AddExtension = true;
                if (saveFile.ShowDialog() == true)
                {

                    // The checks use Contains on the extension, so a name ending in .xlsx also
                    // contains .xls; the second branch excludes it, leaving .xlsx to the third.
                    if (Path.GetExtension(saveFile.FileName).Contains(".csv"))
                    {
                        CsvExportOptions options = new CsvExportOptions();
                        // Columns that end up with no values, such as the image columns during
                        // export, are left out of the CSV.
                        options.SkipEmptyColumns = true;
                        tableDiary.ExportToCsv(saveFile.FileName, options);
                    }
                    else if (Path.GetExtension(saveFile.FileName).Contains(".xls") && !Path.GetExtension(saveFile.FileName).Contains(".xlsx"))
                    {
                        XlsExportOptionsEx options = new XlsExportOptionsEx();
                        tableDiary.ExportToXls(saveFile.FileName, options);
                    }
                    else if (Path.GetExtension(saveFile.FileName).Contains(".xlsx"))
                    {
                        XlsxExportOptionsEx options = new XlsxExportOptionsEx();
                        tableDiary.ExportToXlsx(saveFile.FileName, options);
                    }
                    else if (Path.GetExtension(saveFile.FileName).Contains(".pdf"))
                    {
                        PdfExportOptions options = new PdfExportOptions();
                        tableDiary.ExportToPdf(saveFile.FileName, options);
                    }
                    else
                    {
                        MessageBox.Show("The given extension is not allowed to export data.");
                        return;
                    }
                    System.Diagnostics.Process.Start(saveFile.FileName);
                }
                // Once this is cleared, the image columns produce their icons again.
                flgExport = false;
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }


        /// <summary>
        /// Runs one second after the last focus change and passes the focused row's document to the
        /// main window's information pane. No row, a row still loading or a folder row clears the
        /// pane.
        /// </summary>
        private async void DocumentItemChangedTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first makes each start give a single tick rather than one every second.
                _documentItemChangedTimer.Stop();
                var mwin = Application.Current.MainWindow as MainWindow;

                var row = GridControlNotes.GetFocusedRow();
                if (row == null || row is DevExpress.Data.NotLoadedObject)
                {
                    await mwin.SetDocumentInformationView(_vm.CompanyId, null);
                    return;
                }

                var pseudoComNotice = ((ReadonlyThreadSafeProxyForObjectFromAnotherThread)row).OriginalRow;
                PseudoComNotice notesDetail = (PseudoComNotice)pseudoComNotice;
                // Folders have no document to show, so the pane is cleared and ObjectId is passed
                // only for other kinds.
                if (notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Folder)
                {
                    await mwin.SetDocumentInformationView(_vm.CompanyId, null);
                    return;
                }

                await mwin.SetDocumentInformationView(_vm.CompanyId, notesDetail.ObjectId);
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }

        /// <summary>
        /// Updates the memo text at once and defers the heavier information-pane load to the timer.
        /// Moving across three rows half a second apart restarts the timer each time, so the tick
        /// fires one second after the last move and shows only the final row.
        /// </summary>
        private async void GridControlNotes_OnCurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                var row = GridControlNotes.GetFocusedRow();

                // With no row, or a row not loaded yet, the pane is cleared at once without the
                // timer, and the memo text keeps its previous value.
                if (row == null || row is DevExpress.Data.NotLoadedObject)
                {
                    var mwin = Application.Current.MainWindow as MainWindow;
                    await mwin.SetDocumentInformationView(null, null);
                    return;
                }

                var pseudoComNotice = ((ReadonlyThreadSafeProxyForObjectFromAnotherThread)row).OriginalRow;

                PseudoComNotice notesDetail = (PseudoComNotice)pseudoComNotice;
                // Tasks show their ObjectName in the memo area, which matches SetDateTimeHeader
                // hiding the memo column in Tasks mode.
                if (notesDetail.NoticeType == (int)NoticeTypeEnum.Task)
                {
                    _vm.MemoTextToView = notesDetail.ObjectName;
                }
                else
                {
                    _vm.MemoTextToView = notesDetail.MemoText;
                }
                // Stop then Start restarts the full one-second interval.
                _documentItemChangedTimer.Stop();
                _documentItemChangedTimer.Start();
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }

        private void BiDiaryEntry_OnItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // The new entry's notice type follows the current mode, with Reminder used when
                // the mode matches none of the four names.
                var noticeType = NoticeTypeEnum.Reminder;
                if (_vm.SelectedOperationType == "Notes")
                {
                    noticeType = NoticeTypeEnum.Note;
                }

                if (_vm.SelectedOperationType == "Reminders")
                {
                    noticeType = NoticeTypeEnum.Reminder;
                }

                if (_vm.SelectedOperationType == "Notifications")
                {
                    noticeType = NoticeTypeEnum.Notification;
                }
                if (_vm.SelectedOperationType == "Tasks")
                {
                    noticeType = NoticeTypeEnum.Task;
                }
               
                // Opens the modal entry editor; after it closes, a non-null ComNoteId counts as a
                // saved entry, and the existing source is refreshed in place rather than rebuilt.
                MaintainNoteView frm = new MaintainNoteView(_vm.CompanyId, 
                    2, 1, noticeType, null);
                frm.ShowDialog();
                if (frm.ComNoteId != null)
                {
                    comNotesSource.Refresh();
                }

            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }

        /// <summary>
        /// Sets the date column header and column visibility for the mode shown by the radio
        /// buttons; the task columns are visible only in Tasks, where the memo column is hidden. A
        /// value matching none of the four names leaves the columns as they were.
        /// </summary>
        private void SetDateTimeHeader()
        {
            var selectedView = Convert.ToString(radioButtons.EditValue);
            if (selectedView == "Reminders")
            {
                this.DateTimeColumn.Header = "RemindOn";
                this.MemoTextColumn.Visible = true;
                this.DocumentClass.Visible = false;
                this.TaskOwner.Visible = false;
                this.TaskSuperVisor.Visible = false;
                this.TaskKind.Visible = false;
                this.IsHighPriority.Visible = false;
                this.TaskStatus.Visible = false;

            }
            if (selectedView == "Tasks")
            {
                this.DateTimeColumn.Header = "DueDate";
                this.MemoTextColumn.Visible = false;
                this.DocumentClass.Visible = true;
                this.TaskOwner.Visible = true;
                this.TaskSuperVisor.Visible = true;
                this.TaskKind.Visible = true;
                this.IsHighPriority.Visible = true;
                this.TaskStatus.Visible = true;
            }
            if (selectedView == "Notes")
            {
                this.DateTimeColumn.Header = "CreationDate";
                this.MemoTextColumn.Visible = true;
                this.DocumentClass.Visible = false;
                this.TaskOwner.Visible = false;
                this.TaskSuperVisor.Visible = false;
                this.TaskKind.Visible = false;
                this.IsHighPriority.Visible = false;
                this.TaskStatus.Visible = false;
            }
            if (selectedView == "Notifications")
            {
                this.DateTimeColumn.Header = "CreationDate";
                this.MemoTextColumn.Visible = true;
                this.DocumentClass.Visible = false;
                this.TaskOwner.Visible = false;
                this.TaskSuperVisor.Visible = false;
                this.TaskKind.Visible = false;
                this.IsHighPriority.Visible = false;
                this.TaskStatus.Visible = false;
            }
        }

        /// <summary>
        /// Changes are ignored until Init has set LoggedInUser. The mode is taken from the radio
        /// buttons' EditValue text, so it must be one of the four names getNoticeData checks.
        /// </summary>
        private void radioButtons_EditValueChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_vm.LoggedInUser != null)
            {
                _vm.SelectedOperationType = (e.OriginalSource as DevExpress.Xpf.Bars.BarEditItem).EditValue.ToString();
                SetDateTimeHeader();
                // The dismissed-items checkbox is hidden, reset to the current flag and shown
                // again only for Reminders and Tasks, the two modes whose queries send IncludeAll.
                this.chkDismissItm.IsVisible = false;
                this.chkDismissItm.EditValue = flgIncludeDismissremider;
                chkEditSetting.Content = "Include Dismissed Items";
                if (_vm.SelectedOperationType == "Reminders" || _vm.SelectedOperationType == "Tasks")
                {
                    this.chkDismissItm.IsVisible = true;
                }
                else
                {
                    // In the other modes the checkbox is cleared; the flag itself changes only in
                    // chkDismissItm_EditValueChanged.
                    this.chkDismissItm.EditValue = false;
                }
                getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
            }
        }
        /// <summary>
        /// A new user choice reloads the current mode, using Reminders if no mode has been set yet;
        /// getNoticeData reads the selected user from the view model.
        /// </summary>
        private void BarEditItemCurrentUser_EditValueChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_vm.SelectedOperationType == null)
            {
                _vm.SelectedOperationType = "Reminders";
            }
            getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
        }

        private void chkDismissItm_EditValueChanged(object sender, RoutedEventArgs e)
        {
            // A null EditValue counts as false; otherwise the value is converted to a boolean and
            // stored as the flag for the following queries.
            flgIncludeDismissremider = (e.OriginalSource as DevExpress.Xpf.Bars.BarEditItem).EditValue != null ? Convert.ToBoolean((e.OriginalSource as DevExpress.Xpf.Bars.BarEditItem).EditValue) : false;
            // Both branches reload the current mode with the new flag in the same way.
            if (Convert.ToString((e.OriginalSource as DevExpress.Xpf.Bars.BarEditItem).EditValue) == "True")
            {
                getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
            }
            else
            {
                getNoticeData(_vm.SelectedOperationType, flgIncludeDismissremider);
            }
        }

        /// <summary>
        /// Opens the row's linked object in the main window's explorer: a Document row opens at the
        /// document and any other kind is treated as a folder. A null result from the server is
        /// reported as access denied and nothing opens.
        /// </summary>
        private async void PART_Editor_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The row comes from the clicked cell's data context, falling back to the grid's
            // current item when the sender or its data context does not give one.
            var pseudoComNotice = ((ReadonlyThreadSafeProxyForObjectFromAnotherThread)(((sender as FrameworkElement)?.DataContext as DevExpress.Xpf.Grid.EditGridCellData)?.RowData?.Row ?? GridControlNotes.CurrentItem)).OriginalRow;
            if (pseudoComNotice == null)
                return;

            PseudoComNotice notesDetail = (PseudoComNotice)pseudoComNotice;

            if (notesDetail == null)
                return;

            // The main window is taken from this view's own window, whereas the timer and focus
            // handlers use Application.Current.MainWindow.
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (notesDetail.ObjectKind == (int)FileSystemObjectsEnum.Document)
            {
                long comDocumentId = notesDetail.ObjectId;
                var comDocument = await RepositoryServer.GetComDocument_ById(_vm.CompanyId, comDocumentId);
                if (comDocument == null)
                {
                    MessageBox.Show("Operation denied because of insufficient privileges.", "Access denied");
                    return;
                }
                // The document's ObjectState is passed on as an ObjectStatesEnum, together with
                // the document id and no folder id.
                mainWindow.OpenExplorer(_vm.CompanyId, default(long?), comDocumentId, null, (ObjectStatesEnum)comDocument.ObjectState, false);
            }
            else
            {
                long comFolderId = notesDetail.ObjectId;
                var comFolder = await RepositoryComFolder.FetchFolder(_vm.CompanyId, comFolderId, "","");
                if (comFolder == null)
                {
                    MessageBox.Show("Operation denied because of insufficient privileges.", "Access denied");
                    return;
                }
                // For folders, the folder id is passed with no document id, along with the fetched
                // folder's ObjectState.
                mainWindow.OpenExplorer(_vm.CompanyId, comFolderId, default(long?), null, (ObjectStatesEnum)comFolder.ObjectState, false);
            }
        }
    }
}
