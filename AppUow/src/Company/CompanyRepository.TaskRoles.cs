/*
 * Changes who owns, supervises or takes part in an open task, and whether it is private or public,
 * where the task is stored as a document. Each method reads the signed-in user from the HTTP
 * context and loads the stored document. It then requires the ContentDeletion operation on the
 * document's folder and finds the open ComTask whose Id equals the document Id. If any of these
 * steps fails, it returns having staged nothing. The people methods keep a ComTaskParticipant row,
 * a ComReminder under the document's notification from the built-in System user, and the task's
 * owner or supervisor field with its mirrored document attribute in step. Changes are staged on
 * the tracked Context, written by SaveChanges and logged through AddTaskHistoryEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Web.Security;
using System.ComponentModel.DataAnnotations;
using Breeze.ContextProvider.EF6;
using AppUow.Helpers;
using AppModel;
using AppModel.Company;


namespace AppUow.Company
    {
    #region DBContext

    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
        {
        /// <summary>
        /// Makes the user with the given sid the owner of the open task behind updateComDocument.
        /// It adds or reactivates that user's participant row and reminder and removes the previous
        /// owner's rows.
        /// </summary>
        public void ChangeTaskOwner(ComDocument updateComDocument, string comuserSid)
            {
            var taskOwnerAttribute = new ComAttribute();

            var comNewTaskOwner = new ComUser();
            ComTask comTask;
            string currentuserId;
            string currentUserName;
            // The user id feeds the folder permission check and the history entries; the user name
            // is only passed to history.
            currentuserId = HttpContext.Current.User.Identity.GetUserId();
            currentUserName = HttpContext.Current.User.Identity.GetUserName();

            // Read untracked only to prove the document exists and to get its folder; the tracked
            // copy is loaded separately further down.
            var storedComDocument = Context.ComDocuments.AsNoTracking().Where(p => p.Id == updateComDocument.Id).FirstOrDefault();
            if (storedComDocument == null)
                {
                return;
                }

            var allowedOperations = new List<long>();
            allowedOperations.AddRange(ComFolderQueryHelper.GetAllowedOperations(this.Context, storedComDocument.ComFolderId, currentuserId));

            // Lacking ContentDeletion in the folder ends the call silently, with no exception or
            // result for the caller.
            if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentDeletion))
                {
                return;
                }
            // A task shares its Id with its document, and only tasks whose status is Open are
            // found, so closed tasks are never changed here.
            comTask = Context.ComTasks.Where(p => p.Id == updateComDocument.Id && p.TaskStatus == (int)TaskStatusEnum.Open).FirstOrDefault();


            if (comTask == null)
                {
                return;
                }

            // Each First from here on throws InvalidOperationException when nothing matches. The
            // user sid, the TASK OWNER attribute and the document's value for it must all exist.
            ComDocument updatedComDocument = Context.ComDocuments.Where(p => p.Id == updateComDocument.Id).First();
            comNewTaskOwner = Context.ComUsers.AsNoTracking().Where(p => p.Sid == comuserSid).First();
            taskOwnerAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK OWNER").First();
            // Loaded tracked, so the StringValue assigned near the end is written by the final
            // SaveChanges.
            ComDocumentAttribute ComTaskOwner = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskOwnerAttribute.Id).First();

            // Example: if the owner is userA and the supervisor userB, passing the sid of userA or
            // userB changes nothing. A third user goes ahead.
            if (comNewTaskOwner.UserName != comTask.TaskOwner && comNewTaskOwner.UserName != comTask.TaskSupervisor)
                {
                // Reminders for a task hang off the notification that the System user holds on the
                // document. The new owner's reminder is looked up under it by sid.
                ComUser sysUser = Context.ComUsers.AsNoTracking().Where(p => p.IsBuiltIn == true && p.UserName == "System").First();
                var comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == updateComDocument.Id && p.ComUserSid == sysUser.Sid);
                var comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == comNewTaskOwner.Sid);


                if (comReminder != null) // if reminder exists the user takes part: we activate it and make him owner
                   {
                   // Reusing the found reminder avoids a second one for the same user under this
                   // notification.
                   comReminder.IsDismissed = false;
                   // First throws if the user has a reminder but no participant row; the existing
                   // row keeps whatever IsSupervisor value it had.
                   Context.ComTaskParticipants.First(p => p.ComDocumentId == updateComDocument.Id && p.ComUserSid == comNewTaskOwner.Sid).IsOwner = true;
                   // The memo uses the document name up to its last dot. For "Budget review.task"
                   // that gives "Budget review"; a name without a dot is used whole.
                   var newMemoText = "You are owner of the Task \"" + GetNameWithoutExtension(updatedComDocument.Name) + "\". Ensure its closure.";
                   comReminder.MemoText = newMemoText;
                   // This save writes the flag and memo before the old owner's rows are removed.
                   // Everything after it is written by the final SaveChanges, so the change is
                   // spread over two saves.
                   Context.SaveChanges();

                   //Register Entry in Task History
                   AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, currentuserId, currentUserName, updatedComDocument.Id, comNewTaskOwner.UserName, null);
                   }
                else // If it doesn't exist we create it newly
                    {
                    // Both date attributes and their values on this document must exist, or First
                    // throws.
                    var taskStartDateAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK START DATE").First();
                    var taskDueDateAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK DUE DATE").First();

                    var taskStartDate = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskStartDateAttribute.Id).First();
                    var taskDueDate = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskDueDateAttribute.Id).First();

                    // RemindOn is the task start date, so the reminder comes due when the task
                    // starts, and the event spans start to due date.
                    comReminder = new ComReminder
                        {
                        ComUserSid = comNewTaskOwner.Sid,
                        MemoText = "You are owner of the Task \"" + GetNameWithoutExtension(updatedComDocument.Name) + "\". Ensure its closure.",
                        EventStartDate = taskStartDate.DateTimeValue,
                        EventEndDate = taskDueDate.DateTimeValue,
                        ComDocumentId = updatedComDocument.Id,
                        ComNotificationId = comNotification.Id,
                        RemindOn = taskStartDate.DateTimeValue,
                        IsDismissed = false
                        };
                    Context.ComReminders.Add(comReminder);
                    // The new owner enters as an open participant with only IsOwner set.
                    var comTaskParticipant = new ComTaskParticipant
                        {
                        ComDocumentId = updatedComDocument.Id,
                        ComUserSid = comNewTaskOwner.Sid,
                        IsSupervisor = false,
                        IsSelfMadeSupervisor = false,
                        IsOwner = true,
                        Status = (int)TaskStatusEnum.Open
                        };
                    Context.ComTaskParticipants.Add(comTaskParticipant);

                    //Register Entry in Task History
                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ParticipantAdded, currentuserId, currentUserName, updatedComDocument.Id, comNewTaskOwner.UserName, null);
                    // A newly added owner gets two history entries: joining the task, then the
                    // status change.
                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, currentuserId, currentUserName, updatedComDocument.Id, comNewTaskOwner.UserName, null);

                    }

                //Deactivate the old Task Owner not first and last name 
                if (comTask.TaskOwner != null)
                    {
                    // Reminders and participants are keyed by sid, but the task stores the owner
                    // by user name, so the name is resolved to a sid first.
                    string taskOwnerSid = Context.ComUsers.AsNoTracking().Where(q => q.UserName == comTask.TaskOwner).FirstOrDefault().Sid;
                    // The old owner's reminder (when he still has one) and participant row are removed outright rather
                    // than marked inactive. Both are staged and only take effect at the final
                    // SaveChanges.
                    ComReminder comReminderOwnerToBeRemoved = Context.ComReminders.Where(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == taskOwnerSid).FirstOrDefault();
                    if (comReminderOwnerToBeRemoved != null)
                        Context.ComReminders.Remove(comReminderOwnerToBeRemoved);

                    ComTaskParticipant comTaskParticipant = Context.ComTaskParticipants.Where(p => p.ComDocumentId == updateComDocument.Id && p.ComUserSid == taskOwnerSid).FirstOrDefault();
                    Context.ComTaskParticipants.Remove(comTaskParticipant);

                    //Register Entry in Task History
                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.UpdateParticipantTaskStatus, currentuserId, currentUserName, updatedComDocument.Id, comTask.TaskOwner, null);
                    }

                // The document attribute and the task's TaskOwner are set to the same user name so
                // the two copies agree.
                ComTaskOwner.StringValue = comNewTaskOwner.UserName;

                comTask.TaskOwner = comNewTaskOwner.UserName;
                }

            // When the check above refused the change, nothing was staged by this method and this
            // save has nothing of its own to write.
            Context.SaveChanges();
            }
        /// <summary>
        /// Makes the user with the given sid supervisor of the open task, by the same steps as
        /// ChangeTaskOwner but with the supervisor flag, attribute and field.
        /// </summary>
        public void ChangeTaskSupervisor(ComDocument updateComDocument, string comuserSid)
              {
            var taskSupervisorAttribute = new ComAttribute();

            var comNewTaskSuperVisor = new ComUser();
            ComTask comTask;
            string currentuserId;
            string currentUserName;
            currentuserId = HttpContext.Current.User.Identity.GetUserId();
            currentUserName = HttpContext.Current.User.Identity.GetUserName();

            var storedComDocument = Context.ComDocuments.AsNoTracking().Where(p => p.Id == updateComDocument.Id).FirstOrDefault();
            if (storedComDocument == null)
                {
                return;
                }

            var allowedOperations = new List<long>();
            allowedOperations.AddRange(ComFolderQueryHelper.GetAllowedOperations(this.Context, storedComDocument.ComFolderId, currentuserId));

            if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentDeletion))
                {
                return;
                }
            comTask = Context.ComTasks.Where(p => p.Id == updateComDocument.Id && p.TaskStatus == (int)TaskStatusEnum.Open).FirstOrDefault();


            if (comTask == null)
                {
                return;
                }

            ComDocument updatedComDocument = Context.ComDocuments.Where(p => p.Id == updateComDocument.Id).First();
            comNewTaskSuperVisor = Context.ComUsers.AsNoTracking().Where(p => p.Sid == comuserSid).First();
            // The TASK SUPERVISOR attribute and its value on this document must exist, or First
            // throws.
            taskSupervisorAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK SUPERVISOR").First();
            ComDocumentAttribute ComTaskSuperVisor = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskSupervisorAttribute.Id).First();

            // Example: a user who is already supervisor or owner is refused. So one user never
            // holds both roles through this method, and an owner must be replaced before becoming
            // supervisor.
            if (comNewTaskSuperVisor.UserName != comTask.TaskSupervisor && comNewTaskSuperVisor.UserName != comTask.TaskOwner)
                {
                ComUser sysUser = Context.ComUsers.AsNoTracking().Where(p => p.IsBuiltIn == true && p.UserName == "System").First();
                var comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == updateComDocument.Id && p.ComUserSid == sysUser.Sid);
                // Looked up by the new supervisor's sid under the System user's notification; a
                // hit means the user already takes part in the task.
                var comReminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == comNewTaskSuperVisor.Sid);

                if (comReminder != null)
                    {
                    comReminder.IsDismissed = false;
                    // Sets IsSupervisor on the existing participant row and leaves its IsOwner as
                    // it was. First throws if the user has a reminder but no participant row.
                    Context.ComTaskParticipants.First(p => p.ComDocumentId == updateComDocument.Id && p.ComUserSid == comNewTaskSuperVisor.Sid).IsSupervisor = true;
                    // The name is cut at its last dot, as in ChangeTaskOwner.
                    var newMemoText = "You are supervisor of the Task \"" + GetNameWithoutExtension(updatedComDocument.Name) + "\". Ensure its closure.";
                    comReminder.MemoText = newMemoText;
                    // Writes the flag and memo now; the removal of the old supervisor and the
                    // field updates wait for the final SaveChanges.
                    Context.SaveChanges();

                    //Register Entry in Task History
                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorDefined, currentuserId, currentUserName, updatedComDocument.Id, comNewTaskSuperVisor.UserName, null);

                    }
                else
                    {
                    var taskStartDateAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK START DATE").First();
                    var taskDueDateAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK DUE DATE").First();

                    var taskStartDate = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskStartDateAttribute.Id).First();
                    var taskDueDate = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskDueDateAttribute.Id).First();

                    // The new reminder, like the owner's, comes due at the task start date and
                    // spans start to due date.
                    comReminder = new ComReminder
                        {
                        ComUserSid = comNewTaskSuperVisor.Sid,
                        MemoText = "You are supervisor of the Task \"" + GetNameWithoutExtension(updatedComDocument.Name) + "\". Ensure its closure.",
                        EventStartDate = taskStartDate.DateTimeValue,
                        EventEndDate = taskDueDate.DateTimeValue,
                        ComDocumentId = updatedComDocument.Id,
                        ComNotificationId = comNotification.Id,
                        RemindOn = taskStartDate.DateTimeValue,
                        IsDismissed = false
                        };
                    Context.ComReminders.Add(comReminder);
                    // A participant newly added as supervisor is open and has only IsSupervisor
                    // set.
                    var comTaskParticipant = new ComTaskParticipant
                        {
                        ComDocumentId = updatedComDocument.Id,
                        ComUserSid = comNewTaskSuperVisor.Sid,
                        IsSupervisor = true,
                        IsSelfMadeSupervisor = false,
                        IsOwner = false,
                        Status = (int)TaskStatusEnum.Open
                        };
                    Context.ComTaskParticipants.Add(comTaskParticipant);

                    //Register Entry in Task History
                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ParticipantAdded, currentuserId, currentUserName, updatedComDocument.Id, comNewTaskSuperVisor.UserName, null);
                    
                    //Register the supervision at the same time as the registration
                    AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.SupervisorDefined, currentuserId, currentUserName, updatedComDocument.Id, comNewTaskSuperVisor.UserName, null);

                    }

                //Deactivate the old Task Supervisor not first and last name 
                if (comTask.TaskSupervisor != null)
                    {
                    // The task keeps the old supervisor by user name, which is turned into the sid
                    // that reminders and participant rows use.
                    string taskSuperVisorSid = Context.ComUsers.AsNoTracking().Where(q => q.UserName == comTask.TaskSupervisor).FirstOrDefault().Sid;
                    ComReminder reminderSupervisorToBeRemoved = Context.ComReminders.Where(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == taskSuperVisorSid).FirstOrDefault();
                    if (reminderSupervisorToBeRemoved != null)
                        Context.ComReminders.Remove(reminderSupervisorToBeRemoved);

                    // The old supervisor's participant row is staged for removal, so the previous
                    // supervisor leaves the task entirely.
                    ComTaskParticipant comTaskSupervisor = Context.ComTaskParticipants.Where(p => p.ComDocumentId == updateComDocument.Id && p.ComUserSid == taskSuperVisorSid).FirstOrDefault();
                    Context.ComTaskParticipants.Remove(comTaskSupervisor);

                    //There is no supervision deactivation history
                    }

                // Attribute value and task field are kept equal, just as for the owner.
                ComTaskSuperVisor.StringValue = comNewTaskSuperVisor.UserName;

                comTask.TaskSupervisor = comNewTaskSuperVisor.UserName;
                }

            // Writes every change staged since the intermediate save, or all of them when the user
            // had no reminder yet.
            Context.SaveChanges();
        }
        /// <summary>
        /// Adds the user with the given sid as a plain participant of the open task, with a
        /// reminder, unless that user is already owner, supervisor or has a reminder under the
        /// task's notification.
        /// </summary>
        public void AddAsParticipant(ComDocument updateComDocument, string comuserSid)
              {

            ComUser comNewparticipant = new ComUser();
            var currentuserName = string.Empty;
            // currentuserName holds the user id here; it is used for the permission check and as
            // the id argument to the history entry.
            currentuserName = HttpContext.Current.User.Identity.GetUserId();
            var currentUserName = HttpContext.Current.User.Identity.GetUserName();

            var storedComDocument = Context.ComDocuments.AsNoTracking().Where(p => p.Id == updateComDocument.Id).FirstOrDefault();
            if (storedComDocument == null)
                {
                return;
                }

            var allowedOperations = new List<long>();
            // The same ContentDeletion check as for owner and supervisor changes guards adding a
            // participant.
            allowedOperations.AddRange(ComFolderQueryHelper.GetAllowedOperations(this.Context, storedComDocument.ComFolderId, currentuserName));

            if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentDeletion))
                {
                return;
                }
            var comTask = Context.ComTasks.Where(p => p.Id == updateComDocument.Id && p.TaskStatus == (int)TaskStatusEnum.Open).FirstOrDefault();


            if (comTask == null)
                {
                return;
                }

            ComDocument updatedComDocument = Context.ComDocuments.Where(p => p.Id == updateComDocument.Id).First();
            comNewparticipant = Context.ComUsers.AsNoTracking().Where(p => p.Sid == comuserSid).First();

            // The owner and supervisor are skipped because they already take part through their
            // own roles.
            if (comNewparticipant.UserName != comTask.TaskSupervisor && comNewparticipant.UserName != comTask.TaskOwner)
                {
                ComUser sysUser = Context.ComUsers.AsNoTracking().Where(p => p.IsBuiltIn == true && p.UserName == "System").First();
                var comNotification = Context.ComNotifications.FirstOrDefault(p => p.ComDocumentId == updatedComDocument.Id && p.ComUserSid == sysUser.Sid);
                var reminder = Context.ComReminders.FirstOrDefault(p => p.ComNotificationId == comNotification.Id && p.ComUserSid == comNewparticipant.Sid);
                // An existing reminder means the user already takes part, so the call ends before
                // anything is staged.
                if (reminder != null) return;

                var taskStartDateAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK START DATE").First();
                var taskDueDateAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK DUE DATE").First();

                var taskStartDate = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskStartDateAttribute.Id).First();
                var taskDueDate = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskDueDateAttribute.Id).First();

                // The memo asks the participant to close the task. Its reminder comes due at the
                // task start date and spans start to due date.
                reminder = new ComReminder
                    {
                    ComUserSid = comNewparticipant.Sid,
                    MemoText = "Task \"" + GetNameWithoutExtension(updatedComDocument.Name) + "\" awaits your closure.",
                    EventStartDate = taskStartDate.DateTimeValue,
                    EventEndDate = taskDueDate.DateTimeValue,
                    ComDocumentId = updatedComDocument.Id,
                    ComNotificationId = comNotification.Id,
                    RemindOn = taskStartDate.DateTimeValue,
                    IsDismissed = false
                    };
                Context.ComReminders.Add(reminder);

                // All role flags are false, so the row marks a participant with no owner or
                // supervisor role.
                ComTaskParticipant comParticipant = new ComTaskParticipant
                    {
                    ComDocumentId = updatedComDocument.Id,
                    ComUserSid = comNewparticipant.Sid,
                    IsSupervisor = false,
                    IsSelfMadeSupervisor = false,
                    IsOwner = false,
                    Status = (int)TaskStatusEnum.Open
                    };
                Context.ComTaskParticipants.Add(comParticipant);

                //Register Entry in Task History
                AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.ParticipantAdded, currentuserName, currentUserName, updatedComDocument.Id, comNewparticipant.UserName, null);

                }

            // Writes the new reminder and participant in one save; when the user was owner or
            // supervisor, nothing was staged.
            Context.SaveChanges();
            }
        /// <summary>
        /// Sets the task's kind to taskKind and moves the task's row between the private and public
        /// tables when needed.
        /// </summary>
        public void ChangeTaskKind(ComDocument updateComDocument, int taskKind)
              {
            var taskKindAttribute = new ComAttribute();
            ComTask comTask;
            string currentuserId;
            var currentUserName = string.Empty;
            currentuserId = HttpContext.Current.User.Identity.GetUserId();
            currentUserName = HttpContext.Current.User.Identity.GetUserName();

            var storedComDocument = Context.ComDocuments.AsNoTracking().Where(p => p.Id == updateComDocument.Id).FirstOrDefault();
            if (storedComDocument == null)
                {
                return;
                }

            var allowedOperations = new List<long>();
            allowedOperations.AddRange(ComFolderQueryHelper.GetAllowedOperations(this.Context, storedComDocument.ComFolderId, currentuserId));

            if (!allowedOperations.Contains((long)FolderOperationsEnum.ContentDeletion))
                {
                return;
                }
            comTask = Context.ComTasks.Where(p => p.Id == updateComDocument.Id && p.TaskStatus == (int)TaskStatusEnum.Open).FirstOrDefault();


            if (comTask == null)
                {
                return;
                }

            // The TASK KIND attribute and its value on this document must exist, or First throws.
            taskKindAttribute = Context.ComAttributes.AsNoTracking().Where(p => p.Name == "TASK KIND").First();
            ComDocumentAttribute ComTaskKind = Context.ComDocumentAttributes.Where(q => q.ComDocumentId == updateComDocument.Id && q.ComAttributeId == taskKindAttribute.Id).First();

            // Only Private is checked by value; any other number, including one with no enum
            // member, takes the public path.
            if (taskKind == (int)TaskKindsEnum.Private)
                {
                // Example: making a task Private that has a public row removes that row and adds a
                // private row with the same Id. Without a public row no row moves, but the kind is
                // still set.
                ComTaskPublic comTaskPublicToBeDeleted = Context.ComTasksPublic.Where(q => q.Id == comTask.Id).FirstOrDefault();
                if (comTaskPublicToBeDeleted != null)
                    {
                    Context.ComTasksPublic.Remove(comTaskPublicToBeDeleted);
                    var comTaskPrivate = new ComTaskPrivate
                        {
                        Id = comTask.Id
                        };
                    Context.ComTasksPrivate.Add(comTaskPrivate);
                    }
                }
            else
                {
                //Means the task becomes public; if it was private it is moved over

                ComTaskPrivate comTaskPrivateToBeDeleted = Context.ComTasksPrivate.Where(q => q.Id == comTask.Id).FirstOrDefault();
                // Only an existing private row is moved; a task with neither row gets no public
                // row added here.
                if (comTaskPrivateToBeDeleted != null )
                    {
                    Context.ComTasksPrivate.Remove(comTaskPrivateToBeDeleted);
                    var comTaskPublic = new ComTaskPublic
                        {
                        Id = comTask.Id,
                        };
                    Context.ComTasksPublic.Add(comTaskPublic);
                    }
                }

            // Convert.ToString on the enum gives the member name, such as Private; a number with
            // no member gives its digits.
            ComTaskKind.StringValue = Convert.ToString((TaskKindsEnum)taskKind);
          
            // The numeric kind on the task and the text in the attribute are set from the same
            // taskKind.
            comTask.TaskKind = taskKind;

            // Unlike the people methods, the history entry is written only after this save, and it
            // records the new kind's text.
            Context.SaveChanges();

            //Register Entry in Task History

            AddTaskHistoryEntry(Context.Database, ComActivityTypesEnum.TaskKindChanged, currentuserId, currentUserName, comTask.Id, ComTaskKind.StringValue, null);
            }
        }
    }
    #endregion
