/*
 * Renders one task document as HTML and turns links inside it into task actions. Init loads the
 * view model, then POSTs to the server for the document's latest read-only content. It streams the
 * reply into a file in the configured temp folder, reads that file back as UTF-8, deletes it and
 * hands the text to the HTML renderer. Clicks on hash-links either open history or another
 * document, or pass privilege, task-state and participation checks and then open an edit or note
 * dialog, change a participant's or the whole task's status, or call a server endpoint to join or
 * leave as supervisor. Each successful action calls Init again, so the whole page is rebuilt from
 * fresh server content. When the window is activated, open task dialogs are brought back in front
 * of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.TaskDialogs;
using System.IO;
using TheArtOfDev.HtmlRenderer.WPF;
using Newtonsoft.Json;

namespace Nordetra.Views.Main
{
    public partial class VeltevikTaskWindow
    {
         /// <summary>
         /// Holds the company id, the task document, the logged-in user and the last rendered HTML,
         /// shared by Init, the resize handler and the link handler.
         /// </summary>
         private readonly VeltevikTaskViewModel _vm;

        public VeltevikTaskWindow(long companyId, long comDocumentId)
        {
            InitializeComponent();
            _vm = new VeltevikTaskViewModel(companyId, comDocumentId);
            DataContext = _vm;
            // Init is async void and returns at its first await, so the window can show before the
            // content arrives.
            Init();
        }

        /// <summary>
        /// Runs at construction and again after every successful link action; each run downloads
        /// and re-renders the full task page, and any failure is only shown in a message box.
        /// </summary>
        public async void Init()
        {
            try
            {
                // Must finish first because the URI below uses ComDocument.Id and the link handler
                // relies on LoggedInUser.
                await _vm.Init();

                // The download URI carries the company id, the document id, the Readonly access
                // type, the local UTC offset in milliseconds (UTC+2 gives 7200000) and a purpose
                // flag.
                String requiredAccessType = RequiredAccessTypesEnum.Readonly.ToString();

                // build path and file name in read-only/temp folder
                Uri myUri = new Uri(Branding.ApiBaseUri + "api/downloaddocumentlatestcontent/" + _vm.CompanyId + "/" + _vm.ComDocument.Id + "/"
                                            + requiredAccessType + "?timespanoffset=" + DateTimeOffset.Now.Offset.TotalMilliseconds + "&purpose=ViewedDocument");


                // prepare the web page we will be asking for
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(myUri);
                // The request is a POST authorised with the current bearer access token.
                request.Method = "POST";
                request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);

                // write to the request body
                string tempPath = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);
                // With HttpWebRequest, the request stream must be written and closed before
                // GetResponseAsync is called, which is why the writer is disposed inside this
                // block.
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    // The body is plain text "machine,tempfolder"; machine PC01 with temp folder
                    // C:\Temp sends "PC01,C:\Temp".
                    string checkoutLocation = Environment.MachineName + "," + tempPath;
                    streamWriter.Write(checkoutLocation);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // execute the request
                WebResponse response = await request.GetResponseAsync();

                // prepare the client file on local machine
                string fn = "";
                // A backslash is added only when the configured folder lacks one, so C:\Temp and
                // C:\Temp\ both give C:\Temp\Report.html for a document named Report.html.
                if (!(tempPath.EndsWith("\\")))
                {
                    fn = tempPath + "\\" + FileOperationHelper.GetCleanFileName(_vm.ComDocument.Name);
                }
                else
                {
                    fn = tempPath + FileOperationHelper.GetCleanFileName(_vm.ComDocument.Name);
                }

                // Truncation keeps the tail starting at the last dot. A 300-character path whose
                // last dot is at index 295 has a 5-character extension, so the name is cut to 254
                // characters and the extension re-appended for 259 in total.
                if (fn.Length > 259) // max path is 260 (taking 1 for null character at the end)
                {
                    // The last dot is searched in the whole path, folder part included.
                    int idx = fn.LastIndexOf(".", StringComparison.Ordinal);
                    if (idx > -1)
                    {
                        // file has a name and has an extension
                        string ext = fn.Substring(idx);
                        int extLength = fn.Length - idx;

                        int len = 259 - extLength;
                        fn = fn.Substring(0, len);
                        fn = fn + ext;
                    }
                    else
                    {
                        // file has no extension
                        int len = 259;
                        // With no dot at all, the path is simply cut to its first 259 characters.
                        fn = fn.Substring(0, len);
                    }
                }

                // read and write the response to the client file
                using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // FileMode.Create overwrites any earlier copy with the same name, and
                    // FileShare.None keeps other processes out while the response is copied.
                    await response.GetResponseStream().CopyToAsync(fs);
                }

                // open that file and read it into the string
                byte[] bytes = File.ReadAllBytes(fn);
                // The file is removed right after reading, so the content survives only in memory
                // as the HTML string.
                File.Delete(fn);
                string htmlString = System.Text.Encoding.UTF8.GetString(bytes);

                _vm.HtmlText = htmlString;
                // Stored in the view model as well as the control, because the resize handler
                // re-renders from _vm.HtmlText.
                MyWebBrowser.Text = _vm.HtmlText;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void VeltevikTaskWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clearing first ensures the next assignment is a real change, so the renderer lays
            // the HTML out again at the new size.
            MyWebBrowser.Text = "";
            MyWebBrowser.Text = _vm.HtmlText;
        }

        /// <summary>
        /// Dispatches on the href of the clicked link. History and document links need no task
        /// checks; every other link first requires the CreateTask privilege on the folder, a task
        /// that is neither archived nor deleted, and the task status attribute.
        /// </summary>
        private async void MyWebBrowser_OnLinkClicked(object sender, RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs> args)
        {

            try
            {

                // Administrators of these three kinds pass the owner-or-supervisor checks for
                // Edit, CompleteTask, DismissTask and ReopenTask, but not the participant-only
                // checks for notes and per-user status.
                bool flgIsAdmin = false;
                if (_vm.LoggedInUser.UserKind == UserKindsEnum.CompanyAdministrator ||
                    _vm.LoggedInUser.UserKind == UserKindsEnum.SystemAdministrator ||
                    _vm.LoggedInUser.UserKind == UserKindsEnum.BuiltIn)
                {
                    flgIsAdmin = true;
                }

                // #ViewHistory
                if (args.Data.Link == "#ViewHistory")
                {
                    // Marked handled so the renderer does not try to follow the link itself.
                    args.Handled = true;
                    TaskAuditEntryView frm = new TaskAuditEntryView(_vm.CompanyId, _vm.ComDocument.Id);
                    // The page is refreshed only when the history dialog reports true.
                    if (frm.ShowDialog() == true)
                    {
                        Init();
                    }
                }

                // #DocumentId-123
                else if (args.Data.Link.StartsWith("#DocumentId-"))
                {
                    string link = args.Data.Link;
                    // 12 is the length of "#DocumentId-", so "#DocumentId-123" yields 123;
                    // non-numeric text makes Convert.ToInt64 throw, which the outer catch reports.
                    string comDocumentIdString = link.Substring(12);
                    long comDocumentId = Convert.ToInt64(comDocumentIdString);
                    args.Handled = true;

                    MainWindow main = (MainWindow)Application.Current.MainWindow;
                    // The linked document opens read-only through the main window; the
                    // null-conditional call skips it when no main window exists.
                    main?.OpenFile(_vm.CompanyId, comDocumentId, RequiredAccessTypesEnum.Readonly.ToString(), null, null);
                }
                else
                {
                    // Task.Run plus .Result blocks the UI thread until the server answers. The
                    // reply is a comma-separated list of operation codes, such as "1,4,7", and
                    // each code is compared as text with CreateTask's integer value.
                    Task<string> task = Task.Run(() => RepositoryServer.GetAllowedOperations_ByFolderId(_vm.CompanyId, Convert.ToInt32(_vm.ComDocument.ComFolderId)));
                    string allowedOperations = task.Result;
                    List<string> ops = allowedOperations.Split(',').ToList();

                   
                    // Check for w privileges if attempting to edit folder
                    if (!ops.Any(o => o == ((int)ComFolderOperationTypesEnum.CreateTask).ToString()))
                    {
                        MessageBox.Show("Operation denied because of insufficient privileges.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // check task state
                    ComAttribute comAttribute = RepositoryLocal.GetComAttribute_ByName(_vm.CompanyId, "TASK STATUS");
                    // The document is fetched again from the server, so the archived or deleted
                    // check and the status attribute reflect current data rather than what Init
                    // loaded.
                    var comDocument = await RepositoryServer.GetComDocument_ById(_vm.CompanyId, _vm.ComDocument.Id);
                    if (comDocument.ObjectState == (int)ObjectStatesEnum.Archived)
                    {
                        MessageBox.Show("No operation allowed on archived task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    if (comDocument.ObjectState == (int)ObjectStatesEnum.Deleted)
                    {
                        MessageBox.Show("No operation allowed on deleted task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // First throws if the document has no TASK STATUS attribute, and the outer
                    // catch reports it. The task-wide status is this attribute's StringValue,
                    // compared with enum names, and the participant row for the logged-in user is
                    // matched by Sid below.
                    ComDocumentAttribute comDocumentAttribute = comDocument.ComDocumentAttributes.First(p => p.ComAttributeId == comAttribute.Id);
                    
                    // get all user task participants
                    List<ComTaskParticipant> comTaskparticipants = await RepositoryServer.GetComTaskParticipant_ByDocumentId(_vm.CompanyId, _vm.ComDocument.Id);
                    //check if user participates in task
                    ComTaskParticipant logginUserParticipate = comTaskparticipants.FirstOrDefault(q => q.ComUserSid == _vm.LoggedInUser.Sid);


                  // #Edit
                    if (args.Data.Link == "#Edit")
                    {                        
                        //only owner or supervisor can edit
                        //if user is participant, he can not edit
                        if (comDocumentAttribute.StringValue != TaskStatusEnum.Completed.ToString() &&
                            comDocumentAttribute.StringValue != TaskStatusEnum.Aborted.ToString())
                        {
                            // Editing is open only while the status is neither Completed nor
                            // Aborted, and additionally to administrators.
                            if ((logginUserParticipate != null &&
                                (logginUserParticipate.IsOwner || logginUserParticipate.IsSupervisor)) || flgIsAdmin == true)
                            {
                                args.Handled = true;
                                MaintainTaskDocumentView frm = new MaintainTaskDocumentView(_vm.CompanyId,
                                    _vm.ComDocument.ComFolderId, _vm.ComDocument.Id, null);
                                if (frm.ShowDialog() == true)
                                {
                                    Init();
                                }
                            }
                            else
                            {
                                MessageBox.Show("You are not authorized to edit task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show(comDocumentAttribute.StringValue + " task can not be edited.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }

                    // #AddNote
                    else if (args.Data.Link == "#AddNote")
                    {
                        //Check if logged in user is participant then allow to add another note 
                        //(no matter owner or supervisor or participant, if he is participant, he can add note)
                        if (comDocumentAttribute.StringValue != TaskStatusEnum.Completed.ToString() &&
                            comDocumentAttribute.StringValue != TaskStatusEnum.Aborted.ToString())
                        {
                            // A participant row for the current user is enough, whatever the role.
                            if (logginUserParticipate != null)
                            {
                                args.Handled = true;
                                MaintainTaskNoteView frm = new MaintainTaskNoteView(_vm.CompanyId,
                                    _vm.ComDocument.Id, null);
                                if (frm.ShowDialog() == true)
                                {
                                    Init();
                                }
                            }
                            else
                            {
                                MessageBox.Show("You are not authorized to add note in task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("No operation is allowed on " + comDocumentAttribute.StringValue + " Task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }

                // #AddMore-123
                else if (args.Data.Link.StartsWith("#AddMore-"))
                {
                    //Check if logged in user is participant then allow to add another note 
                    //(no matter owner or supervisor or participant, if he is participant, he can add another note)
                    if (comDocumentAttribute.StringValue != TaskStatusEnum.Completed.ToString() &&
                        comDocumentAttribute.StringValue != TaskStatusEnum.Aborted.ToString())
                    {
                        if (logginUserParticipate != null)
                        {
                            string link = args.Data.Link;
                            // 9 is the length of "#AddMore-", so "#AddMore-123" gives note id 123,
                            // which the note dialog receives instead of null.
                            string comNoteIdString = link.Substring(9);
                            long comNoteId = Convert.ToInt64(comNoteIdString);
                            args.Handled = true;
                            MaintainTaskNoteView frm = 
                                    new MaintainTaskNoteView(_vm.CompanyId, _vm.ComDocument.Id, comNoteId);
                            if (frm.ShowDialog() == true)
                            {
                                Init();
                            }
                        }
                        else
                        {
                            MessageBox.Show("You are not authorized to add more in task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("No operation is allowed on " + comDocumentAttribute.StringValue + " Task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // #CompleteUserTask-9843ef44-c66f-4665-8b5c-dd8c15ebec1c
                else if (args.Data.Link.StartsWith("#CompleteUserTask-"))
                {
                    string link = args.Data.Link;
                    // 18 is the length of "#CompleteUserTask-"; the rest is compared as text with
                    // participant Sids. Only a non-owner participant whose own Sid matches may
                    // complete that row.
                    string comSelectedParticipant = link.Substring(18);
                    //have to click on the participant link to change status as Complete
                    //(no matter owner or supervisor or participant, if he is participant, he can make it complete, 
                    //who is owner can not make it complete on behalf participant)
                    if (logginUserParticipate != null && 
                        logginUserParticipate.IsOwner == false && 
                        logginUserParticipate.ComUserSid == comSelectedParticipant)
                    {
                            var result = MessageBox.Show("Are you sure you want to mark this task as complete?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                            if (result == MessageBoxResult.Yes)
                            {
                                // The participant list is fetched again; First throws when no
                                // participant has the Sid from the link. The per-user status is
                                // stored as the enum's integer and persisted by saving the
                                // company's repository context.
                                List<ComTaskParticipant> comTaskparticipant =
                                await RepositoryServer.GetComTaskParticipant_ByDocumentId(_vm.CompanyId, _vm.ComDocument.Id);

                                ComTaskParticipant comTaskparticipant1 =
                                    comTaskparticipant.First(p => p.ComUserSid == comSelectedParticipant);
                                comTaskparticipant1.Status = (int)TaskStatusEnum.Completed;

                                var saveResult = await RepositoryContext.SaveChanges(_vm.CompanyId);

                                // The page is refreshed after saving whatever saveResult holds.
                                Init();
                            }
                     }
                     else
                     {
                        MessageBox.Show("You can not mark the task as complete on behalf of others.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                     }
                }

                // #ReopenUserTask-1
                else if (args.Data.Link.StartsWith("#ReopenUserTask-"))
                {
                    string link = args.Data.Link;
                    // 16 is the length of "#ReopenUserTask-". Owners and supervisors may reopen
                    // any participant's row, while any other participant may reopen only their
                    // own.
                    string comSelectedParticipant = link.Substring(16);
                    //Owner or Supervisor can reopen task on behalf of the participant
                    if ((logginUserParticipate != null && 
                        (logginUserParticipate.IsOwner == true || logginUserParticipate.IsSupervisor == true)) || 
                        (logginUserParticipate != null && logginUserParticipate.ComUserSid == comSelectedParticipant))
                    {
                        var result = MessageBox.Show("Are you sure, you want to reopen this task?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                            if (result == MessageBoxResult.Yes)
                            {
                            // Same refetch, First and save sequence as completion, but the
                            // participant status is set back to Open.
                            List<ComTaskParticipant> comTaskparticipant =
                                    await RepositoryServer.GetComTaskParticipant_ByDocumentId(_vm.CompanyId, _vm.ComDocument.Id);

                            ComTaskParticipant comTaskparticipant1 =
                                comTaskparticipant.First(p => p.ComUserSid == comSelectedParticipant);
                            comTaskparticipant1.Status = (int)TaskStatusEnum.Open;
                            var saveResult = await RepositoryContext.SaveChanges(_vm.CompanyId);

                            Init();
                            }
                        }
                        else
                        {
                        MessageBox.Show("You can not reopen the task on behalf of others.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // #CompleteTask:123
                else if (args.Data.Link.StartsWith("#CompleteTask"))
                {
                    //Only owner or Supervisor can complete task
                    if ((logginUserParticipate != null && (logginUserParticipate.IsOwner == true 
                        || logginUserParticipate.IsSupervisor == true)) || flgIsAdmin == true)
                    {
                        // The task-wide status is written as the enum name into the status
                        // attribute whatever its current value; any suffix after "#CompleteTask"
                        // is ignored.
                        var result = MessageBox.Show("Clicking Yes will mark Whole Task as complete, are you sure?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                        if (result == MessageBoxResult.Yes)
                        {
                            comDocumentAttribute.StringValue = TaskStatusEnum.Completed.ToString();
                            var saveResult = await RepositoryContext.SaveChanges(_vm.CompanyId);
                            MessageBox.Show("The task has been completed sucessfully", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            Init();
                        }
                    }
                    else
                    {
                        MessageBox.Show("You are not authorized to complete this task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // #DismissTask:123
                else if (args.Data.Link.StartsWith("#DismissTask"))
                {
                    //Only owner or Supervisor can dismiss Task
                    if ((logginUserParticipate != null && (logginUserParticipate.IsOwner == true
                        || logginUserParticipate.IsSupervisor == true)) || flgIsAdmin == true)
                    {
                        var result = MessageBox.Show("Are you sure, you want to dismiss this task?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                        if (result == MessageBoxResult.Yes)
                        {
                            // Dismissal stores Aborted, after which Edit, AddNote and AddMore are
                            // refused by their status checks.
                            comDocumentAttribute.StringValue = TaskStatusEnum.Aborted.ToString();
                            var saveResult = await RepositoryContext.SaveChanges(_vm.CompanyId);
                            MessageBox.Show("Task " + _vm.ComDocument.Name + " has been dismissed successfully.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                            Init();
                        }
                    }
                    else
                    {
                        MessageBox.Show("You are not authorized to dismiss this task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                
                // #ReopenTask:123
                else if (args.Data.Link.StartsWith("#ReopenTask"))
                {
                    //Only owner or Supervisor can reopen Task
                    if ((logginUserParticipate != null && (logginUserParticipate.IsOwner == true
                        || logginUserParticipate.IsSupervisor == true)) || flgIsAdmin == true)
                    {
                        var result = MessageBox.Show("Are you sure, you want to reopen this task?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                        if (result == MessageBoxResult.Yes)
                        {
                             // Setting Open makes Edit and the note actions available again.
                             comDocumentAttribute.StringValue = TaskStatusEnum.Open.ToString();
                             var saveResult = await RepositoryContext.SaveChanges(_vm.CompanyId);
                             Init();
                        }
                    }
                    else
                    {
                        MessageBox.Show("You are not authorized to reopen this task.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // #RevokeSupervisor
                else if (args.Data.Link.StartsWith("#RevokeSupervisor"))
                {
                    try
                    {
                        // Uses the HTTP client of the company's entity manager; the relative
                        // endpoint name resolves against that client's base address. The body is
                        // JSON such as {"comDocumentId":123}.
                        var em = App.EntityManagerProvider.GetCompany(_vm.CompanyId);

                        var data = new { comDocumentId = comDocument.Id };
                        string str = JsonConvert.SerializeObject(data);
                        var content = new StringContent(str,
                            Encoding.UTF8, "application/json");

                        HttpResponseMessage responseMessage = await em.DataService.HttpClient.PostAsync(
                            "RevokeSupervisior", content);

                        // On failure, a Bad Request whose body is exactly that JSON message
                        // becomes a SPECIFIED_COMPANY_IS_NOT_LIVE exception; anything else throws
                        // the reason phrase. Reading .Result blocks until the body arrives.
                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            if (responseMessage.ReasonPhrase == "Bad Request")
                            {
                                if (responseMessage.Content != null)
                                {
                                    var response =
                                        responseMessage.Content.ReadAsStringAsync();
                                    if (response.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                                    {
                                        throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                                    }
                                }
                            }

                            throw new Exception(responseMessage.ReasonPhrase);
                        }

                        // Refresh happens only on success; failures are shown by the inner catch
                        // and leave the page as it was.
                        Init();
                    }
                    catch (Exception ex)
                    {
                        string msg = ExceptionHelper.GetCustomMessage(ex);
                        MessageBox.Show(msg, "Error");
                    }
                }

                // #MakeMeSupervisior
                // #MakeMeParticipant
                else if (args.Data.Link.StartsWith("#MakeMeSupervisor") || args.Data.Link.StartsWith("#MakeMeParticipant"))
                {
                    try
                    {
                        var em = App.EntityManagerProvider.GetCompany(_vm.CompanyId);

                        // One endpoint serves both links; the isSupervisor field carries the
                        // integer of the Supervisor or Participant type, chosen by which prefix
                        // the link has.
                        string str = JsonConvert.SerializeObject(new { comDocumentId = comDocument.Id, isSupervisor = args.Data.Link.StartsWith("#MakeMeSupervisor") ? (int)TaskParticipantTypesEnum.Supervisor : (int)TaskParticipantTypesEnum.Participant });
                        var content = new StringContent(str,
                            Encoding.UTF8, "application/json");

                        HttpResponseMessage responseMessage = await em.DataService.HttpClient.PostAsync(
                            "MakeMeParticipant", content);

                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            if (responseMessage.ReasonPhrase == "Bad Request")
                            {
                                if (responseMessage.Content != null)
                                {
                                    var response =
                                        responseMessage.Content.ReadAsStringAsync();
                                    if (response.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                                    {
                                        throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                                    }
                                }
                            }

                            // Same error mapping as the revoke call: the not-live message first,
                            // otherwise the reason phrase.
                            throw new Exception(responseMessage.ReasonPhrase);
                        }
                        Init();
                    }
                    catch (Exception ex)
                    {
                        string msg = ExceptionHelper.GetCustomMessage(ex);
                        MessageBox.Show(msg, "Error");
                    }

                }
            }
            }

            catch (Exception ex)
            {
                // Catches lookup, parsing and save failures from every branch not handled by an
                // inner catch.
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }


        /// <summary>
        /// Activates every open window of the three task dialog types in the application, not only
        /// those opened from this window, so they are not hidden behind it.
        /// </summary>
        private void VeltevikTaskWindow_OnActivated(object sender, EventArgs e)
        {
            foreach (Window item in Application.Current.Windows)
            {
                if (item is TaskAuditEntryView)
                {
                    TaskAuditEntryView frmChild = item as TaskAuditEntryView;
                    frmChild.Activate();
                }

                if (item is MaintainTaskDocumentView)
                {
                    MaintainTaskDocumentView frmChild = item as MaintainTaskDocumentView;
                    frmChild.Activate();
                }

                if (item is MaintainTaskNoteView)
                {
                    MaintainTaskNoteView frmChild = item as MaintainTaskNoteView;
                    frmChild.Activate();
                }
            }
        }
        
    }
}
