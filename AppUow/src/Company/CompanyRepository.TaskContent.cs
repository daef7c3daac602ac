/*
 * Builds the HTML for one task document by filling placeholder tags in resource templates. The
 * main task template is filled step by step with a status marker, edit and history links, and the
 * document's named attribute values: description, class, kind, priority, dates, status, owner and
 * supervisor. Action links are then chosen from the logged-in user's kind, whether they own,
 * supervise or take part in the task, and whether the task is open. Participant rows and task
 * notes are each rendered from their own smaller templates, joined, and put into the main
 * template. One attribute variable is reused for every lookup, so each step reads whichever
 * attribute row was fetched last.
 */
using AppModel;
using AppModel.Company;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Returns the filled task template. timespanoffset is a UTC offset in milliseconds and is
        /// applied to every date attribute; for example 19800000 becomes TimeSpan 05:30, and 10:00
        /// UTC is shown as 15:30. useNoTracking only affects how the task notes are loaded.
        /// </summary>
        public string GetTaskContent(ComDocument comDocument, bool useNoTracking, double timespanoffset)
        {
            // The user id is matched against participant ComUserSid values below. The user name is
            // compared with ComTask.TaskOwner in the private-task branch. Both come from the
            // current HTTP request, so a request context must exist.
            var userSid = HttpContext.Current.User.Identity.GetUserId();
            var userName = HttpContext.Current.User.Identity.GetUserName();

            // First throws if no attribute definition has this exact name. Each later section
            // reads StringValue or DateTimeValue straight from the FirstOrDefault result, so the
            // document is expected to have a row for every attribute looked up here.
            var comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT DESCRIPTION");
            var comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

            // Participants are loaded once, with their users, and reused for the owner and
            // supervisor flags, the note and participation links, the participant list and the Add
            // More links.
            var comTaskParticipant = Context.ComTaskParticipants.AsNoTracking().Include("ComUser").Where(p => p.ComDocumentId == comDocument.Id).ToList();
            var isOwner = comTaskParticipant.Any(p => p.IsOwner == true && p.ComUserSid == userSid);
            var isSupervisor = comTaskParticipant.Any(p => p.IsSupervisor == true && p.ComUserSid == userSid);

            var content = Properties.Resources.Task;

            // A Live document gets no marker, an Archived one gets a red "(Archived)" label, and
            // every other ObjectState value gets a red "(Deleted)" label.
            content = content.Replace("@Tag-TaskDocumentStatus@", comDocument.ObjectState == (int)ObjectStatesEnum.Live ? "" :
                comDocument.ObjectState == (int)ObjectStatesEnum.Archived ? "<a href='#' style=' text-decoration: none; text-align: center;padding:5px;text-decoration:none; float:right;font-size:21px; color:red'>(Archived)</a>" : "<a style=' text-decoration: none; text-align: center;padding:5px;text-decoration:none,float:right;font-size:21px; color: red;'>(Deleted)</a>");

            // Administrator user kinds, the task owner and the task supervisor get the Edit link.
            // Everyone else has the tag removed so it does not appear in the output.
            if (GetLoggedInUser_UserKind() == UserKindsEnum.SystemAdministrator || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator
                || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator || isOwner || isSupervisor)
            {
                content = content.Replace("@Tag-TaskEdit@", "<a href='#Edit' style='float:right;font-size:15px; color:white'>Edit</a> &nbsp;");
            }
            else
            {
                content = content.Replace("@Tag-TaskEdit@", "");
            }
            
            content = content.Replace("@Tag-TaskHistory@", "<a href='#ViewHistory' style='float:right;font-size:15px; color:white'>View History</a>");
            // Attribute text and the document name are HTML-encoded before insertion, unlike the
            // fixed link markup around them.
            content = content.Replace("@Tag-TaskDescription@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));
            content = content.Replace("@Tag-TaskName@", HttpUtility.HtmlEncode(comDocument.Name));

            // The same two-step lookup repeats for each attribute: resolve the attribute
            // definition by name, then read this document's value for it.
            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT CLASS");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);
            content = content.Replace("@Tag-TaskDocumentClass@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK KIND");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);
            content = content.Replace("@Tag-TaskKind@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));
            content = content.Replace("@Tag-TaskHistory@", "<a href='#ViewHistory' style='float:right;font-size:15px; color:white'>View History</a>");

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK PRIORITY");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);
            // The comparison is exact and case-sensitive, so only "High" gets red bold text. Any
            // other value, null included, gets normal weight. The placeholder uses "TAG" in
            // capitals, and because Replace is case-sensitive the template must spell it the same
            // way.
            if(comDocumentAttribute.StringValue == "High")
            {
                content = content.Replace("@TAG-TaskColor@", "color:red;font-weight:bold");
            }
            else
            {
                content = content.Replace("@TAG-TaskColor@", "font-weight:normal");
            }

            content = content.Replace("@Tag-TaskPriority@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK START DATE");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);
            // DateTimeValue is nullable. If it is empty, dtVal stays null and ToString on an empty
            // nullable gives an empty string. If it has a value, ToOffset shifts it into the
            // caller's offset, and ToOffset throws if that offset is not whole minutes or lies
            // outside plus or minus 14 hours.
            var dtVal = comDocumentAttribute.DateTimeValue;
            if (comDocumentAttribute.DateTimeValue.HasValue)
            {
                var timespanoffset2 = TimeSpan.FromMilliseconds(timespanoffset);
                dtVal = comDocumentAttribute.DateTimeValue.Value.ToOffset(timespanoffset2);
            }            
            content = content.Replace("@Tag-TaskStartDate@", dtVal.ToString());

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK DUE DATE");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

            dtVal = comDocumentAttribute.DateTimeValue;
            if (comDocumentAttribute.DateTimeValue.HasValue)
            {
                var timespanoffset2 = TimeSpan.FromMilliseconds(timespanoffset);
                dtVal = comDocumentAttribute.DateTimeValue.Value.ToOffset(timespanoffset2);
            }
            content = content.Replace("@Tag-TaskDueDate@", dtVal.ToString());

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK STATUS");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

            content = content.Replace("@Tag-TaskStatus@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK COMPLETION DATE");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

            dtVal = comDocumentAttribute.DateTimeValue;
            if (comDocumentAttribute.DateTimeValue.HasValue)
            {
                var timespanoffset2 = TimeSpan.FromMilliseconds(timespanoffset);
                dtVal = comDocumentAttribute.DateTimeValue.Value.ToOffset(timespanoffset2);
            }

            // When there is no completion date, null is passed as the replacement, and
            // string.Replace then removes the tag.
            content = content.Replace("@Tag-TaskCompletionDate@", dtVal.HasValue ?  dtVal.Value.ToString() : null);

            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK OWNER");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

            // A missing or empty owner is shown as "-" rather than left blank.
            if (string.IsNullOrEmpty(comDocumentAttribute.StringValue))
            {
                content = content.Replace("@Tag-TaskOwner@", "-");
            }
            else
            {
                content = content.Replace("@Tag-TaskOwner@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));
            }

            // From here comDocumentAttribute holds the TASK SUPERVISOR value, which all supervisor
            // branches below read. The ComTasks row uses the same Id as the document, and First
            // throws if there is none.
            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK SUPERVISOR");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);
            var comTask = Context.ComTasks.First(p => p.Id == comDocument.Id);

            // Private tasks offer self-service links: become supervisor, revoke your own
            // supervision, and become a participant. Other task kinds remove those tags and only
            // decide on Add Note and the supervisor text.
            if (comTask.TaskKind == (int)TaskKindsEnum.Private)
            {
                var myTask = comTaskParticipant.FirstOrDefault(p => p.ComUserSid == userSid);

                // The owner is identified here by user name against TaskOwner, not by the
                // participant IsOwner flag used for isOwner.
                if (comTask.TaskOwner != userName)
                {
                    // A non-owner viewing a task with no supervisor is offered Make Me Supervisor
                    // while TaskStatus is Open. The revoke tag is removed because nobody
                    // supervises yet.
                    if (string.IsNullOrEmpty(comDocumentAttribute.StringValue))
                    {
                        if (comTask.TaskStatus == (int)TaskStatusEnum.Open)
                        {
                            content = content.Replace("@Tag-TaskSupervisor@", "<a href='#MakeMeSupervisor' style='float:right;font-size:15px; color:Blue'>Make Me Supervisor</a>");
                        }
                        else
                        {
                            content = content.Replace("@Tag-TaskSupervisor@", "");
                        }

                        content = content.Replace("@Tag-RevokeSelfSuperivision@", "");
                    }
                    else
                    {
                        content = content.Replace("@Tag-TaskSupervisor@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));

                        // Revoke Supervision appears only for a participant who is a supervisor
                        // and made themselves one, and only while the task is open. In all other
                        // cases the tag is removed.
                        if (myTask != null && myTask.IsSupervisor && myTask.IsSelfMadeSupervisor)
                        {
                            if (comTask.TaskStatus == (int)TaskStatusEnum.Open)
                            {
                                content = content.Replace("@Tag-RevokeSelfSuperivision@", "<a href='#RevokeSupervisor' style='float:right;font-size:15px; color:Blue'>Revoke Supervision</a>");
                            }
                            else
                            {
                                content = content.Replace("@Tag-RevokeSelfSuperivision@", "");
                            }
                        }
                        else
                        {
                            content = content.Replace("@Tag-RevokeSelfSuperivision@", "");
                        }
                    }
                }
                else
                {
                    // The owner never gets the self-supervision links and only sees the
                    // supervisor's name, or "-".
                    if (string.IsNullOrEmpty(comDocumentAttribute.StringValue))
                    {
                        content = content.Replace("@Tag-TaskSupervisor@", "-");
                    }
                    else
                    {
                        content = content.Replace("@Tag-TaskSupervisor@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));
                    }

                    content = content.Replace("@Tag-RevokeSelfSuperivision@", "");
                }

                // A viewer with no participant row may join an open task but cannot add notes. A
                // participant gets Add Note while the task is open and never gets the join link.
                if(myTask == null)
                {
                    if (comTask.TaskStatus == (int)TaskStatusEnum.Open)
                    {
                        content = content.Replace("@Tag-AddMeParticipant@", "<a href='#MakeMeParticipant' style='float:right;font-size:15px; color:Blue'>Make Me Participant</a>");
                    }
                    else
                    {
                        content = content.Replace("@Tag-AddMeParticipant@", "");
                    }
                    content = content.Replace("@Tag-AddNote@", "");
                }
                else
                {
                    if (comTask.TaskStatus == (int)TaskStatusEnum.Open)
                    {
                        content = content.Replace("@Tag-AddNote@", "<a href='#AddNote'>Add Note</a>");
                    }
                    else
                    {
                        content = content.Replace("@Tag-AddNote@", "");
                    }

                    content = content.Replace("@Tag-AddMeParticipant@", "");
                }
            }
            else
            {
                var myTask = comTaskParticipant.FirstOrDefault(p => p.ComUserSid == userSid);
                if (myTask == null)
                {
                    content = content.Replace("@Tag-AddNote@", "");
                }
                else
                {
                    if (comTask.TaskStatus == (int)TaskStatusEnum.Open)
                    {
                        content = content.Replace("@Tag-AddNote@", "<a href='#AddNote'>Add Note</a>");
                    }
                    else
                    {
                        content = content.Replace("@Tag-AddNote@", "");
                    }
                }

                // For non-private tasks the supervisor text follows the same name-or-dash rule,
                // and both private-only tags are cleared.
                if (string.IsNullOrEmpty(comDocumentAttribute.StringValue))
                {
                    content = content.Replace("@Tag-TaskSupervisor@", "-");
                }
                else
                {
                    content = content.Replace("@Tag-TaskSupervisor@", HttpUtility.HtmlEncode(comDocumentAttribute.StringValue));
                }
                content = content.Replace("@Tag-RevokeSelfSuperivision@", "");
                content = content.Replace("@Tag-AddMeParticipant@", "");
            }

            // The status attribute is fetched again, so comDocumentAttribute now holds TASK
            // STATUS. The participant loop below depends on this when it checks whether the task
            // is open.
            comAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "TASK STATUS");
            comDocumentAttribute = Context.ComDocumentAttributes.AsNoTracking().FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id);

            // Here the open check compares the attribute text with the enum name "Open". The
            // branches above used the integer ComTask.TaskStatus instead.
            if (comDocumentAttribute.StringValue == TaskStatusEnum.Open.ToString())
            {
                if (GetLoggedInUser_UserKind() == UserKindsEnum.SystemAdministrator || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator
                || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator || isOwner || isSupervisor)
                {
                    // For an open task, permitted users get both Complete Task and Dismiss Task.
                    // For any other status they get ReOpen instead, and other users get no status
                    // link.
                    var links = "<a href='#CompleteTask' style='float:right;font-size:15px; color:Blue'>Complete Task</a> &nbsp;<a href='#DismissTask' style='float:right;font-size:15px; color:Blue'>Dismiss Task</a>";

                    content = content.Replace("@Tag-TaskStatusLink@", links);
                }
                else
                {
                    content = content.Replace("@Tag-TaskStatusLink@", "");
                }
            }
            else
            {
                if (GetLoggedInUser_UserKind() == UserKindsEnum.SystemAdministrator || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator
                        || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator || isOwner || isSupervisor)
                {
                    content = content.Replace("@Tag-TaskStatusLink@", "<a href='#ReopenTask' style='float:right;font-size:15px; color:Blue'>ReOpen</a>");
                }
                else
                {
                    content = content.Replace("@Tag-TaskStatusLink@", "");
                }
            }

            var taskParts = "";
            // Each participant produces one row from the participant template, and every row is
            // appended whichever branch is taken. Only the per-row action link differs.
            foreach (var tPart in comTaskParticipant)
            {
                var tempTaskPart = Properties.Resources.TaskParticipant;

                tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipantName@", HttpUtility.HtmlEncode(tPart.ComUser.UserName));
                tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandStatus@", ((TaskStatusEnum)tPart.Status).ToString());

                // No per-row link is shown when the task is not open, or on the owner's and
                // supervisors' own rows.
                if (comDocumentAttribute.StringValue != TaskStatusEnum.Open.ToString())
                {
                    tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandCloseTask@", "");
                    taskParts += tempTaskPart;
                }
                else if (tPart.IsOwner || tPart.IsSupervisor)
                {
                    tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandCloseTask@", "");
                    taskParts += tempTaskPart;
                }
                else
                {
                    // A participant whose status is Open or Aborted gets a Re-Open link for
                    // administrators, the task owner or supervisor, or that participant. Any other
                    // status gives a Mark As Complete link, but only on the viewer's own row. The
                    // link fragment carries the participant's SID.
                    if (tPart.Status == (int)TaskStatusEnum.Open || tPart.Status == (int)TaskStatusEnum.Aborted)
                    {
                        if (GetLoggedInUser_UserKind() == UserKindsEnum.SystemAdministrator || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator
                            || GetLoggedInUser_UserKind() == UserKindsEnum.CompanyAdministrator || isOwner || isSupervisor || tPart.ComUserSid == userSid)
                        {
                            tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandCloseTask@", "<a href='#ReopenUserTask-" + tPart.ComUserSid + "' style='float:right;font-size:15px; color:Blue'>Re-Open </a>");
                        }
                        else
                        {
                            tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandCloseTask@", "");
                        }
                    }
                    else
                    {
                        if (tPart.ComUserSid == userSid)
                        {
                            tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandCloseTask@", "<a href='#CompleteUserTask-" + tPart.ComUserSid + "' style='float:right;font-size:15px; color:Blue'>Mark As Complete</a>");
                        }
                        else
                        {
                            tempTaskPart = tempTaskPart.Replace("@Tag-TaskParticipandCloseTask@", "");
                        }
                    }

                    taskParts += tempTaskPart;
                }
            }

            content = content.Replace("@Tag-TaskParticipants@", taskParts);

            List<ComTaskNote> comTaskNotes;

            // Notes are loaded with their memos, memo authors, attached files and file documents.
            // Only the tracking mode differs between these two queries, and both order notes by
            // descending Id.
            if (useNoTracking)
            {
                comTaskNotes = Context.ComTaskNotes.AsNoTracking().Include("ComTaskNoteMemos").Include("ComTaskNoteMemos.CreatedByComUser").Include("ComTaskNoteDocuments").Include("ComTaskNoteDocuments.ComDocument").Where(p => p.ComDocumentId == comDocument.Id)
                  .OrderByDescending(p => p.Id).ToList();
            }
            else
            {
                comTaskNotes = Context.ComTaskNotes.Include("ComTaskNoteMemos").Include("ComTaskNoteMemos.CreatedByComUser").Include("ComTaskNoteDocuments").Include("ComTaskNoteDocuments.ComDocument").Where(p => p.ComDocumentId == comDocument.Id)
                 .OrderByDescending(p => p.Id).ToList();
            }



            var taskNotes = "";
            var ctnCount = 0;
            foreach (var tNote in comTaskNotes)
            {
                ctnCount++;

                var taskNoteFiles = "";
                var comTaskNoteDocuments = tNote.ComTaskNoteDocuments.OrderByDescending(p => p.Id).ToList();

                // Attachments are listed in descending Id order, each with a "#DocumentId-<id>"
                // link and the encoded document name.
                foreach (var tNoteDoc in comTaskNoteDocuments)
                {
                    var tempFile = Properties.Resources.TaskNoteFile;

                    tempFile = tempFile.Replace("@Tag-DocumentId@", "#DocumentId-" + tNoteDoc.ComDocument.Id);
                    tempFile = tempFile.Replace("@Tag-TaskNoteFileName@", HttpUtility.HtmlEncode(tNoteDoc.ComDocument.Name));

                    taskNoteFiles += tempFile;

                }
                var taskMemos = "";
                var comTaskNoteMemos = tNote.ComTaskNoteMemos.OrderByDescending(p => p.Id).ToList();
                foreach (var tNoteMemo in comTaskNoteMemos)
                {
                    var tempMemos = Properties.Resources.TaskNoteMemo;

                    // The memo line combines the encoded memo text, the encoded author name and
                    // the creation time. CR/LF pairs become <br /> after encoding, which keeps the
                    // line breaks as markup. The author name is appended again after the filled
                    // memo template.
                    var res = HttpUtility.HtmlEncode(tNoteMemo.MemoText) + "<br />&nbsp;&nbsp;&nbsp;-&nbsp;<i>" + HttpUtility.HtmlEncode(tNoteMemo.CreatedByComUser.UserName) + "&nbsp;"
                        + tNoteMemo.CreatedDateTime.ToString() + "</i><br />";
 
                    tempMemos = tempMemos.Replace("@Tag-TaskNoteMemo@", res.Replace("\r\n", "<br />"));
                    tempMemos = tempMemos + "   - " + HttpUtility.HtmlEncode(tNoteMemo.CreatedByComUser.UserName) + "<br /><br />";
                    taskMemos += tempMemos;
                }

                var taskNote = Properties.Resources.TaskNote;
                taskNote = taskNote.Replace("@Tag-TaskNoteFiles@", taskNoteFiles);
                taskNote = taskNote.Replace("@Tag-TaskNoteMemos@", taskMemos);

                // Add More tags are replaced across the whole accumulated string. Earlier notes'
                // tags are already replaced by then, so only the newest note's tag is still
                // present and it takes that note's Id. Participants get an "#AddMore-<id>" link
                // and others get the tag removed.
                taskNotes = taskNotes + taskNote;

                // The two branches differ only in the separator. With three notes, <hr /> follows
                // the first and second notes but not the third.
                if(ctnCount < comTaskNotes.Count)
                {
                    taskNotes += "<hr />";

                    var part = comTaskParticipant.FirstOrDefault(p => p.ComUserSid == userSid);
                    if (part == null)
                    {
                        taskNotes = taskNotes.Replace("@Tag-AddMoreMemo@", "");
                    }
                    else
                    {
                        taskNotes = taskNotes.Replace("@Tag-AddMoreMemo@", "<a href='@Tag-AddMore-Id@'>Add More</a>");
                        taskNotes = taskNotes.Replace("@Tag-AddMore-Id@", "#AddMore-" + tNote.Id);
                    }
                }
                if(ctnCount == comTaskNotes.Count)
                {
                    var part = comTaskParticipant.FirstOrDefault(p => p.ComUserSid == userSid);
                    if (part == null)
                    {
                        taskNotes = taskNotes.Replace("@Tag-AddMoreMemo@", "");
                    }
                    else
                    {
                        taskNotes = taskNotes.Replace("@Tag-AddMoreMemo@", "<a href='@Tag-AddMore-Id@'>Add More</a>");
                        taskNotes = taskNotes.Replace("@Tag-AddMore-Id@", "#AddMore-" + tNote.Id);
                    }
                        
                        taskNotes = taskNotes.Replace("@Tag-AddMore-Id@", "#AddMore-" + tNote.Id);
                }
            }

            // When there are no notes, taskNotes is empty and the tag is simply removed.
            content = content.Replace("@Tag-TaskNotes@", taskNotes);
            
            return content;
        }
    }
}
