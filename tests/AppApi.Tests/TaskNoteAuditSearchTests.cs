/*
 * Exercises the company endpoints on folders and tasks it makes itself, and checks each effect
 * both through the API and by counting rows in the company database. The constructor fixes one
 * company, an admin token and the admin's sid. The small helpers build the two company routes and
 * send GET and POST with the admin token unless another is given. They also run single-value
 * queries through Scalar, on which Count, Id, Audits, TaskHistory, Name and ActivityName are
 * built. Most tests start from NewFolder and Api.NewTask, and later steps use the ids these
 * return. OData sets are read on the route that begins with the company id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Task, note/notification/reminder, user and permission, audit and search jobs of a company made through the master
    /// save, each from its endpoint on folders, tasks and users made here: SaveTask and the task commands, the notice
    /// savers and lists, the folder-role getters, the audit log and the full-text searches, with the OData sets the
    /// client reads.
    /// </summary>
    [Collection("WebService")]
    public class TaskNoteAuditSearchTests
    {
        /// <summary>
        /// The folder id used as the default parent in NewFolder and as the start location of the
        /// searches.
        /// </summary>
        private const long Site = 1;
        private readonly WebService _service;
        /// <summary>
        /// A token and sid of the built-in admin, used by every helper call that is given no other
        /// token.
        /// </summary>
        private readonly string _admin, _adminSid;
        private readonly long _company;

        public TaskNoteAuditSearchTests(WebService service)
        {
            _service = service;
            // The shared company first: making it takes an admin token, which ends the session of an earlier one.
            _company = Api.Company(service).id;
            // Taken after Api.Company, so the admin login the company needs cannot replace this
            // token's session.
            _admin = Api.Admin(service);
            _adminSid = (string)Api.MasterScalar(service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");
        }

        /// <summary>
        /// Route of the company's breeze actions; with company 3, C("AddAsParticipant") gives
        /// breeze/company/3/AddAsParticipant. NoContent posts here.
        /// </summary>
        private string C(string action) => "breeze/company/" + _company + "/" + action;

        /// <summary>
        /// The same shape on the apicompany route, which the folder, task, note, notification,
        /// reminder and audit savers and getters use.
        /// </summary>
        private string AC(string action) => "breeze/apicompany/" + _company + "/" + action;

        /// <summary>
        /// Both helpers send the admin token when token is null and pass the reply to Api.Json,
        /// which returns the parsed body.
        /// </summary>
        private JToken Get(string url, string token = null) => Api.Json(Api.Get(_service, url, token ?? _admin));

        private JToken Post(string url, object body, string token = null) => Api.Json(Api.Post(_service, url, token ?? _admin, body));

        private object Scalar(string sql, params (string, object)[] parameters)
        {
            // Api.Company is asked for the database name on every call, and each query opens its
            // own connection, which the using block closes once the one value is read.
            using (var db = Api.Open(_service, Api.Company(_service).database))
                return Api.Scalar(db, sql, parameters);
        }

        private int Count(string sql, params (string, object)[] parameters) => Convert.ToInt32(Scalar(sql, parameters));

        private long Id(string sql, params (string, object)[] parameters) => Convert.ToInt64(Scalar(sql, parameters));

        /// <summary>
        /// A missing id is sent as -1, which the test takes to match no row. So
        /// Audits("TaskCreation", documentId: 5) counts the TaskCreation entries of document 5
        /// alone.
        /// </summary>
        private int Audits(string activity, long? folderId = null, long? documentId = null) =>
            Count("SELECT COUNT(*) FROM ComAuditEntry a JOIN ComActivityType t ON t.Id = a.ComActivityTypeId WHERE t.Name = @n AND (a.AuditObjectFolderId = @f OR a.AuditObjectDocumentId = @d)",
                ("@n", activity), ("@f", folderId ?? -1), ("@d", documentId ?? -1));

        /// <summary>
        /// Reads the first page of the task's history and turns each ComActivityTypeId into its
        /// name, with one query per entry, so that names such as TaskCreation can be asserted on.
        /// </summary>
        private string[] History(long taskId) =>
            Get(AC("GetTaskHistoryList?comDocumentId=" + taskId + "&skip=0"))["results"].Select(h => ActivityName((long)h["ComTaskHistory"]["ComActivityTypeId"])).ToArray();

        private string Name(string sid) => (string)Scalar("SELECT UserName FROM ComUser WHERE Sid = @s", ("@s", sid));

        /// <summary>
        /// Counts history rows straight in the database, without the skip paging of
        /// GetTaskHistoryList.
        /// </summary>
        private int TaskHistory(long taskId, string activity) =>
            Count("SELECT COUNT(*) FROM ComTaskHistoryEntry h JOIN ComActivityType t ON t.Id = h.ComActivityTypeId WHERE h.ComTaskId = @i AND t.Name = @n", ("@i", taskId), ("@n", activity));

        private string ActivityName(long id) => (string)Scalar("SELECT Name FROM ComActivityType WHERE Id = @i", ("@i", id));

        /// <summary>A folder made as the client makes one (SaveFolder).</summary>
        private long NewFolder(string name, long parentId = Site)
        {
            // An empty folderId marks a new folder, the category id is looked up by name, and the
            // note, notification and reminder parts are sent empty.
            var body = new
            {
                folderInformation = new
                {
                    parentFolderId = parentId, folderId = "", folderIconId = "1", folderName = name,
                    folderCategoryId = Id("SELECT Id FROM ComFolderCategory WHERE Name = 'Unclassified'"), folderAttributeList = new JArray()
                },
                noteInformation = new { }, notificationInformation = new { }, reminderInformation = new { }
            };
            // The parent id goes both in the body and in the query; the new id comes back under
            // folder.Id.
            return (long)Post(AC("SaveFolder?comFolderId=" + parentId), body)["folder"]["Id"];
        }

        private void NoContent(string action, object body, string token = null)
        {
            var response = Api.Post(_service, C(action), token ?? _admin, body);
            // Actions answer 204 or 200; on any other status the failure message carries the
            // status, the reason and the body.
            Assert.True(response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.OK,
                response.StatusCode + " " + response.ReasonPhrase + ": " + response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TaskIsSavedWithParticipantsAndChangedByItsCommands()
        {
            // The built-in System user (a user of every company) takes part besides the admin.
            var workerSid = (string)Scalar("SELECT Sid FROM ComUser WHERE UserName = 'System'");
            // A token of its own lets System make calls as itself further down.
            var workerToken = Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword")));
            var folder = NewFolder(Api.Unique("Tasks"));
            // The admin is the owner and, through the tuple, the one participant, as
            // GetTaskParticipantList confirms below.
            var task = Api.NewTask(_service, _admin, folder, "Supplier call.task", _adminSid, null, (_adminSid, true, false));

            Assert.Equal(1, (int)Get(AC("GetTask?taskId=" + task))["value"]["TaskKind"]);
            Assert.Equal(new[] { _adminSid }, Get(AC("GetTaskParticipantList?comDocumentId=" + task))["value"].Select(p => (string)p["ComUserSid"]));
            // Creating the task leaves exactly one reminder on it.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM ComReminder WHERE ComDocumentId = @t", ("@t", task)));
            var history = History(task);
            Assert.Contains("TaskCreation", history);
            Assert.Contains("ParticipantAdded", history);
            Assert.Equal(1, Audits("TaskCreation", documentId: task));

            // A task named without an extension gets its owner's reminder with the whole name.
            var plain = Api.NewTask(_service, _admin, folder, "Supplier call back", _adminSid, null, (_adminSid, true, false));
            Assert.Equal("You are owner of the Task \"Supplier call back\". Ensure its closure.", Scalar("SELECT MemoText FROM ComReminder WHERE ComDocumentId = @t", ("@t", plain)));

            // The admin adds a participant, who makes himself supervisor and revokes it again.
            NoContent("AddAsParticipant", new { comDocumentId = task.ToString(), ComuserSid = workerSid });
            Assert.Equal(2, Get(AC("GetTaskParticipantList?comDocumentId=" + task))["value"].Count());
            // Sent with System's token, and the body names no user, so the flag is then read on
            // System's row.
            NoContent("MakeMeParticipant", new { comDocumentId = task, isSupervisor = 1 }, workerToken);
            Assert.True((bool)Scalar("SELECT IsSelfMadeSupervisor FROM ComTaskParticipant WHERE ComDocumentId = @t AND ComUserSid = @s", ("@t", task), ("@s", workerSid)));
            NoContent("RevokeSupervisior", new { comDocumentId = task }, workerToken);
            Assert.False((bool)Scalar("SELECT IsSupervisor FROM ComTaskParticipant WHERE ComDocumentId = @t AND ComUserSid = @s", ("@t", task), ("@s", workerSid)));

            // The admin's own reminder is over and goes with the overdue clean-up; he can still hand the task over.
            NoContent("UpdateComReminder", new { ReminderId1 = Id("SELECT Id FROM ComReminder WHERE ComDocumentId = @t AND ComUserSid = @s", ("@t", task), ("@s", _adminSid)).ToString(),
                EventStartDate1 = "", EventEndDate1 = Uri.EscapeDataString("2020-01-02T03:04:05"), RemindOn1 = Uri.EscapeDataString("2020-01-01T03:04:05"), MemoText1 = "over", IsDismiss = false });
            // The clean-up sits under api/ComReminders with the company id and takes an empty
            // body.
            Post("api/ComReminders/" + _company + "/DeleteOverdueSent", new { });
            // The admin hands the task over to the participant, takes part again and is made supervisor, and changes its kind and priority.
            NoContent("ChangeTaskOwner", new { comDocumentId = task.ToString(), ComuserSid = workerSid });
            // After the hand-over the list holds only System, as owner; the admin has left it,
            // which is why he is added again next.
            Assert.Equal(new[] { (workerSid, true) }, Get(AC("GetTaskParticipantList?comDocumentId=" + task))["value"].Select(p => ((string)p["ComUserSid"], (bool)p["IsOwner"])));
            NoContent("AddAsParticipant", new { comDocumentId = task.ToString(), ComuserSid = _adminSid });
            NoContent("ChangeTaskSupervisor", new { comDocumentId = task.ToString(), ComuserSid = _adminSid });
            NoContent("ChangeTaskKind", new { comDocumentId = task.ToString(), taskKind = "0" });
            NoContent("ChangeTaskPriority", new { comDocumentId = task.ToString(), taskPriority = "1" });
            // Read once after all four commands, so each assertion below sees their joint effect.
            var changed = Get(AC("GetTask?taskId=" + task))["value"];
            Assert.Equal(0, (int)changed["TaskKind"]);
            Assert.True((bool)changed["IsHighPriority"]);
            Assert.True((bool)Scalar("SELECT IsSupervisor FROM ComTaskParticipant WHERE ComDocumentId = @t AND ComUserSid = @s", ("@t", task), ("@s", _adminSid)));
            Assert.Equal(("System", "admin"), ((string)changed["TaskOwner"], (string)changed["TaskSupervisor"]));
            Assert.Equal(2, TaskHistory(task, "TaskKindChanged"));
            Assert.Equal(2, TaskHistory(task, "TaskPriorityChanged"));

            // A memo on a new task note, then a second memo on the same note.
            var note = (long)Post(AC("CreateTaskNoteMemo?taskId=" + task), new { details = new { memoText = "first memo" } });
            Assert.Equal(note, (long)Post(AC("CreateTaskNoteMemo?taskId=" + task), new { details = new { taskNoteId = note.ToString(), memoText = "second memo" } }));
            Assert.Equal(2, Count("SELECT COUNT(*) FROM ComTaskNoteMemo WHERE ComTaskNoteId = @n", ("@n", note)));

            // The OData sets of the client's task views.
            Assert.Contains(Get(_company + "/ComTasks?ComFolderId=" + folder + "&ComDocumentId=&includeAll=false&ComUserSid=" + workerSid)["value"], t => (long)t["Id"] == task && (string)t["ComUserName"] == Name(workerSid));
            Assert.Contains(Get(_company + "/ComTaskAuditEntries?comTaskId=" + task)["value"], e => (string)e["ComActivityTypeName"] == "TaskCreation");
        }
    
        [Fact]
        public void PurgedTaskIsGoneWithItsDependentRows()
        {
            var folder = NewFolder(Api.Unique("Purge"));
            var task = Api.NewTask(_service, _admin, folder, "Purged.task", _adminSid, null, (_adminSid, true, false));
            var note = (long)Post(AC("CreateTaskNoteMemo?taskId=" + task), new { details = new { memoText = "memo" } });
            // A document attached to the task note, as the web client uploads one.
            var child = (long)Api.WebUpload(_service, _admin, Id("SELECT Id FROM ComDocumentClass WHERE Name = 'Unclassified'"), folder, "minutes.txt", "minutes", new byte[] { 1 },
                ("ParentDocumentId", task.ToString()), ("TaskNoteId", note.ToString()))["ComDocument"]["Id"];
            NoContent("DeleteComDocuments", new { comDocumentIds = task.ToString() });

            // The purge runs here on a task that DeleteComDocuments has already deleted.
            NoContent("PurgeDocument", new { comDocumentId = task.ToString() });
            // Each string is a table and its key column, completed with " = @d". For example,
            // "ComTask WHERE Id" gives SELECT COUNT(*) FROM ComTask WHERE Id = @d, and a failed
            // assertion reports that string.
            foreach (var rows in new[] { "ComDocument WHERE Id", "ComTask WHERE Id", "ComTaskHistoryEntry WHERE ComTaskId",
                "ComTaskParticipant WHERE ComDocumentId", "ComTaskNote WHERE ComDocumentId", "ComNotification WHERE ComDocumentId", "ComReminder WHERE ComDocumentId" })
                Assert.True(0 == Count("SELECT COUNT(*) FROM " + rows + " = @d", ("@d", task)), rows);
            // The attached document goes too, though it has an id of its own.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ComDocument WHERE Id = @c", ("@c", child)));
            // The purge leaves one audit entry on the task id even after the task's rows are gone.
            Assert.Equal(1, Audits("PurgedTask", documentId: task));
        }

        [Fact]
        public void NotesNotificationsAndRemindersOfFoldersAndDocumentsAreSavedAndListed()
        {
            var folder = NewFolder(Api.Unique("Notes"));
            var document = Api.NewTask(_service, _admin, folder, "Notice holder.task", _adminSid, null, (_adminSid, true, false));
            // Fills one id and leaves the other empty: Target("Folder", 7) gives
            // comFolderId=7&comDocumentId= and Target("Document", 7) gives
            // comFolderId=&comDocumentId=7.
            string Target(string kind, long id) => kind == "Folder" ? "comFolderId=" + id + "&comDocumentId=" : "comFolderId=&comDocumentId=" + id;

            // The same saves and reads run once for a folder and once for a task document.
            foreach (var (kind, id) in new[] { ("Folder", folder), ("Document", document) })
            {
                // Each saver returns the new row under value.Id, which the getters below take
                // back.
                var note = (long)Post(AC("SaveNote?" + Target(kind, id)), new { noteInformation = new { MemoText = kind + " note" } })["value"]["Id"];
                var notification = (long)Post(AC("SaveNotification?" + Target(kind, id)), new
                {
                    notificationInformation = new { MemoText = kind + " notification", EventStartDate = DateTimeOffset.UtcNow, Participants = new[] { _adminSid } }
                })["value"]["Id"];
                var reminder = (long)Post(AC("SaveReminder?" + Target(kind, id)), new
                {
                    reminderInformation = new { MemoText = kind + " reminder", RemindOn = DateTimeOffset.UtcNow.AddDays(1) }
                })["value"]["Id"];

                Assert.Equal(kind + " note", (string)Get(AC("GetNote?comNoteId=" + note))["comNote"]["MemoText"]);
                Assert.Equal(kind + " notification", (string)Get(AC("GetNotification?comNotificationId=" + notification))["value"]["MemoText"]);
                Assert.Equal(new[] { _adminSid }, Get(AC("GetNotificationParticipantList?comNotificationId=" + notification))["value"].Select(p => (string)p["ComUserSid"]));
                Assert.Equal(kind + " reminder", (string)Get(AC("GetReminder?comReminderId=" + reminder))["comReminder"]["MemoText"]);
                var key = kind == "Folder" ? "comFolderId=" + id : "comDocumentId=" + id;
                // The list action name is built from kind, e.g. GetFolderNoteList, and Single
                // holds because the folder or document is new and has just this note.
                Assert.Equal(note, (long)Get(AC("Get" + kind + "NoteList?" + key + "&skip=0"))["Items"].Single()["ComNote"]["Id"]);
                Assert.Contains(Get(AC("Get" + kind + "NotificationList?" + key + "&skip=0"))["value"], n => (long)n["ComNotification"]["Id"] == notification);
                Assert.Contains(Get(AC("Get" + kind + "ReminderList?" + key + "&skip=0"))["value"], r => (long)r["ComReminder"]["Id"] == reminder);

                // The OData sets of the client's notice grids.
                var query = kind == "Folder" ? "?ComFolderId=" + id + "&ComDocumentId=" : "?ComDocumentId=" + id + "&ComFolderId=";
                Assert.Equal(kind + " note", (string)Get(_company + "/ComNotes" + query)["value"].Single()["MemoText"]);
                Assert.Contains(Get(_company + "/ComNotifications" + query)["value"], n => (string)n["MemoText"] == kind + " notification");
                // With includeAll=false the new, undismissed reminder is listed; after the
                // dismissal below, the same query comes back empty.
                Assert.Contains(Get(_company + "/ComReminders" + query + "&includeAll=false")["value"], r => (long)r["Id"] == reminder && (string)r["MemoText"] == kind + " reminder");
            }

            // The reminder dialog edits and dismisses a reminder.
            var edited = Id("SELECT Id FROM ComReminder WHERE ComFolderId = @f", ("@f", folder));
            // MemoText is escaped going in and read back unescaped, so the colon and % survive;
            // IsDismiss true dismisses the reminder.
            NoContent("UpdateComReminder", new { ReminderId1 = edited.ToString(), EventStartDate1 = "", EventEndDate1 = "", RemindOn1 = Uri.EscapeDataString("2030-01-02T03:04:05"), MemoText1 = Uri.EscapeDataString("moved: 10%"), IsDismiss = true });
            Assert.Equal("moved: 10%", Scalar("SELECT MemoText FROM ComReminder WHERE Id = @r", ("@r", edited)));
            Assert.True((bool)Scalar("SELECT IsDismissed FROM ComReminder WHERE Id = @r", ("@r", edited)));
            // The folder's only reminder is now dismissed, so this list leaves it out.
            Assert.Empty(Get(_company + "/ComReminders?ComFolderId=" + folder + "&ComDocumentId=&includeAll=false")["value"]);

            // A reminder that was sent and whose event is over goes with the overdue clean-up; the others stay.
            var overdue = (long)Post(AC("SaveReminder?" + Target("Folder", folder)), new
            {
                reminderInformation = new { MemoText = "past", RemindOn = DateTimeOffset.UtcNow.AddDays(-2), EventEndDate = DateTimeOffset.UtcNow.AddDays(-1) }
            })["value"]["Id"];
            var cleanUp = Post("api/ComReminders/" + _company + "/DeleteOverdueSent", new { });
            // At least one, because overdue reminders left in the shared company by other tests go
            // in the same call.
            Assert.True((int)cleanUp["DeletedItemsCount"] >= 1);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM ComReminder WHERE Id = @r", ("@r", overdue)));
            // The edited reminder stays, since its remind date lies in 2030.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM ComReminder WHERE Id = @r", ("@r", edited)));
        }

        [Fact]
        public void FolderPermissionsAreChangedThroughTheCompanySaveAndRead()
        {
            // The member is System, a user of this company, taken by sid.
            var memberSid = (string)Scalar("SELECT Sid FROM ComUser WHERE UserName = 'System'");
            var folder = NewFolder(Api.Unique("Rights"));
            const long viewer = 1;
            // Each role or group is a Breeze save of one Added entity with a temporary Id of -1;
            // the last argument names the key field.
            Api.Json(Api.Save(_service, _admin, "company/" + _company, Api.Entity("ComUserFolderRole:#AppModel.Company", "Added", new Dictionary<string, object>
            {
                ["Id"] = -1, ["ComUserSid"] = memberSid, ["ComFolderId"] = folder, ["ComFolderRoleId"] = viewer
            }, "Id")));
            var groupSave = Api.Json(Api.Save(_service, _admin, "company/" + _company, Api.Entity("ComGroup:#AppModel.Company", "Added", new Dictionary<string, object>
            {
                ["Id"] = -1, ["Name"] = Api.Unique("Group"), ["RecordState"] = 1
            }, "Id")));
            // The server's real id for the group is read from the key mapping of its -1, because
            // the group role below needs it.
            var group = (long)groupSave["KeyMappings"].Single()["RealValue"];
            Api.Json(Api.Save(_service, _admin, "company/" + _company, Api.Entity("ComGroupFolderRole:#AppModel.Company", "Added", new Dictionary<string, object>
            {
                ["Id"] = -1, ["ComGroupId"] = group, ["ComFolderId"] = folder, ["ComFolderRoleId"] = viewer
            }, "Id")));

            Assert.Contains(Get(C("GetUserFolderRoles_By_FolderId?comFolderId=" + folder)), r => (string)r["ComUserSid"] == memberSid);
            // The roles that reach the folder: the user's own on it and those on the folders above it.
            Assert.Contains(Get(C("GetUserFolderRoles_By_UserSid_FolderId?userSid=" + memberSid + "&comFolderId=" + folder)), r => (long)r["ComFolderId"] == folder && (long)r["ComFolderRoleId"] == viewer);
            Assert.Contains(Get(C("GetUserFolderRoles_By_UserSid?userSid=" + memberSid)), r => (long)r["ComFolderId"] == folder);
            // The list of all user roles leaves out the administrators (System is one).
            Assert.DoesNotContain(Get(C("GetUserFolderRoles")), r => (string)r["ComUserSid"] == memberSid);
            Assert.Contains(Get(C("GetGroupFolderRoles_By_FolderId?comFolderId=" + folder)), r => (long)r["ComGroupId"] == group);
            Assert.Single(Get(C("GetGroupFolderRoles_By_GroupId_FolderId?groupId=" + group + "&comFolderId=" + folder)));
            // The group is new, so its only role is the one on this folder.
            Assert.Single(Get(C("GetGroupFolderRoles_By_GroupId?groupId=" + group)));
            Assert.Contains(Get(C("GetGroupFolderRoles")), r => (long)r["ComGroupId"] == group);

            // The OData user sets.
            Assert.Contains(Get(_company + "/ComUsers")["value"], u => (string)u["Sid"] == memberSid);
            // The key form ComUsers('sid') returns the entity itself, with no value array around
            // it.
            Assert.Equal(memberSid, (string)Get(_company + "/ComUsers('" + memberSid + "')")["Sid"]);
            // The Users set is keyed by Id, which matches the admin's sid.
            Assert.Contains(Get(_company + "/Users")["value"], u => (string)u["Id"] == _adminSid);
        }

        [Fact]
        public void AuditLogShowsTheEntriesOfEarlierJobs()
        {
            var folder = NewFolder(Api.Unique("Audited"));
            var task = Api.NewTask(_service, _admin, folder, "Audited.task", _adminSid, null, (_adminSid, true, false));

            // An OData $filter on the folder id; each entry carries the activity name and the
            // actor's name.
            var entries = Get(_company + "/ComAuditEntries?$filter=AuditObjectFolderId eq " + folder)["value"];
            Assert.Contains(entries, e => (string)e["ComActivityTypeName"] == "CreatedFolder" && (string)e["ActorUserName"] == "admin");
            Assert.Contains(Get(_company + "/ComAuditEntries?$filter=AuditObjectDocumentId eq " + task)["value"], e => (string)e["ComActivityTypeName"] == "TaskCreation");
            Assert.Contains(Get(_company + "/ComActivityTypes")["value"], t => (string)t["Name"] == "TaskCreation");
            // The id of CreatedFolder is looked up so that GetAuditEntryList, which returns ids
            // rather than names, can be matched.
            var created = Id("SELECT Id FROM ComActivityType WHERE Name = 'CreatedFolder'");
            Assert.Equal("CreatedFolder", (string)Get(_company + "/ComActivityTypes(" + created + ")")["Name"]);

            // An empty parameter leaves that filter unset, and each item wraps the entry together
            // with the actor's UserName.
            var list = Get(AC("GetAuditEntryList?comActorSid=&comFolderId=" + folder + "&comDocumentId=&skip=0"))["ComAuditEntries"];
            Assert.Contains(list, e => (long)e["ComAuditEntry"]["ComActivityTypeId"] == created && (string)e["UserName"] == "admin");
            Assert.Contains(Get(AC("GetAuditEntryList?comActorSid=&comFolderId=&comDocumentId=" + task + "&skip=0"))["ComAuditEntries"],
                e => (long)e["ComAuditEntry"]["AuditObjectDocumentId"] == task);
            // Filtered by the admin as actor, the list cannot be empty after the folder and task
            // made above.
            Assert.NotEmpty(Get(AC("GetAuditEntryList?comActorSid=" + _adminSid + "&comFolderId=&comDocumentId=&skip=0"))["ComAuditEntries"]);
        }

        [Fact]
        public void FullTextSearchFindsFoldersAndDocumentsByName()
        {
            // A random word of letters: each hex digit of a new Guid maps to 'a' plus its char
            // code mod 26, so '0' (48) gives 'w' and 'a' (97) gives 't'. The first 10 letters are
            // kept, and the exact-result assertions below rely on this word to find only this
            // test's folder and task.
            var word = new string(Guid.NewGuid().ToString("N").Select(c => (char)('a' + c % 26)).ToArray()).Substring(0, 10);
            var folder = NewFolder("Search " + word + " folder");
            var task = Api.NewTask(_service, _admin, folder, word + " plan.task", _adminSid, null, (_adminSid, true, false));
            // Searching by the first 7 letters shows that part of a name is enough.
            var prefix = word.Substring(0, 7);
            // The term goes quoted in attributeValue, the search starts at Site, and the other
            // options are passed as listed.
            string Options(string term) => "?searchLocation=" + Site + "&attributeName=''&attributeValue='" + term + "'&attributeValue2=''&objectState=1&searchOption=&searchType=0&searchByKeywordOrName=1";

            Assert.Equal(new[] { folder }, Get(_company + "/ComFolderSearch" + Options(prefix) + "&comFolderCategoryId=''")["value"].Select(f => (long)f["Id"]));
            Assert.Equal(new[] { task }, Get(_company + "/ComDocumentSearch" + Options(prefix) + "&searchKind=0&comDocumentClassId=''")["value"].Select(d => (long)d["Id"]));
            // A term with two letters in front of the word matches neither name, so the set is
            // empty.
            Assert.Empty(Get(_company + "/ComDocumentSearch" + Options("zz" + word) + "&searchKind=0&comDocumentClassId=''")["value"]);

            // The apicompany list search finds the task by the same prefix, read from Results.
            var found = Get(AC("GetDocumentList?startLocation=" + Site + "&searchCriteria=0&searchTerm=" + prefix + "&objectState=1&skip=0"));
            Assert.Contains(found["Results"], d => (long)d["ComDocument"]["Id"] == task);
        }
    }
}
