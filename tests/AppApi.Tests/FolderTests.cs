/*
 * Exercises a company's folder endpoints against the shared web service: browsing, statistics,
 * SaveFolder create and edit, colour, the delete/restore/archive/unarchive/delink/purge lifecycle,
 * paste, and refusals under folder roles. Folders are created through NewFolder, which posts
 * SaveFolder as the web client does. Results are read back through the service's getters and
 * through direct queries on the company database, found via its MstCompany row in the master
 * database. Audit checks join activity type names rather than numeric ids. The rights test creates
 * a company of its own, so its changes to the System user's roles stay out of the company the
 * other tests use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Folder jobs of a company made through the master save: browsing (breeze/company and breeze/apicompany getters,
    /// favourites, OData ComFolders), statistics, create/edit with attributes, note,
    /// notification and reminder (SaveFolder) and colour, delete/restore/archive/unarchive/delink/purge with their audit
    /// entries, copy and cut paste of folders and documents, and a refusal by the folder rights. Each test makes its own
    /// folders under the company's site folder (Id 1).
    /// </summary>
    [Collection("WebService")]
    public class FolderTests
    {
        /// <summary>
        /// Site is the parent of every folder made here and the first segment of each IdPath
        /// checked.
        /// </summary>
        private const long Site = 1;
        private readonly WebService _service;

        public FolderTests(WebService service) { _service = service; }

        private JToken Get(string url, string token) => Api.Json(Api.Get(_service, url, token));

        private string C(long company, string action) => "breeze/company/" + company + "/" + action;

        private string AC(long company, string action) => "breeze/apicompany/" + company + "/" + action;

        /// <summary>A folder made as the client makes one: SaveFolder with its attributes and optional note, notification and reminder.</summary>
        private long NewFolder(string token, long company, long parentId, string name, JArray attributes = null, object note = null, object notification = null, object reminder = null)
        {
            // An empty folderId means a new folder. Missing note, notification or reminder become
            // empty objects, and missing attributes an empty array, so the request always carries
            // all four sections.
            var body = new
            {
                folderInformation = new
                {
                    parentFolderId = parentId, folderId = "", folderIconId = "1", folderName = name,
                    folderCategoryId = Category(company, "Unclassified"), folderAttributeList = attributes ?? new JArray()
                },
                noteInformation = note ?? new { }, notificationInformation = notification ?? new { }, reminderInformation = reminder ?? new { }
            };
            // The parent id is also the route's comFolderId. The new folder's id is read from
            // "folder.Id" in the JSON answer.
            return (long)Api.Json(Api.Post(_service, AC(company, "SaveFolder?comFolderId=" + parentId), token, body))["folder"]["Id"];
        }

        /// <summary>
        /// Looks up a folder category by name in that company; NewFolder uses "Unclassified".
        /// </summary>
        private long Category(long company, string name) => Convert.ToInt64(Scalar(company, "SELECT Id FROM ComFolderCategory WHERE Name = @n", ("@n", name)));

        private object Scalar(long company, string sql, params (string, object)[] parameters)
        {
            // Each query first resolves the company's database name in the master database, then
            // opens a new connection to it.
            using (var db = Api.Open(_service, Database(company)))
                return Api.Scalar(db, sql, parameters);
        }

        private int Count(long company, string sql, params (string, object)[] parameters) => Convert.ToInt32(Scalar(company, sql, parameters));

        private string Database(long company) => (string)Api.MasterScalar(_service, "SELECT [Database] FROM MstCompany WHERE Id = @i", ("@i", company));

        /// <summary>
        /// Counts audit entries by activity type name and folder id, joining ComActivityType, so no
        /// numeric type ids are needed here.
        /// </summary>
        private int Audits(long company, string activity, long folderId) =>
            Count(company, "SELECT COUNT(*) FROM ComAuditEntry a JOIN ComActivityType t ON t.Id = a.ComActivityTypeId WHERE t.Name = @n AND a.AuditObjectFolderId = @f", ("@n", activity), ("@f", folderId));

        /// <summary>
        /// The breeze/company actions used through this helper answer 204 on success; any other
        /// status fails the test.
        /// </summary>
        private void Post(string token, long company, string action, object body) =>
            Assert.Equal(HttpStatusCode.NoContent, Api.Post(_service, C(company, action), token, body).StatusCode);

        [Fact]
        public void BrowsingShowsTheFoldersWithTheUsersOperations()
        {
            var company = Api.Company(_service).id;
            var admin = Api.Admin(_service);
            var a = NewFolder(admin, company, Site, Api.Unique("Browse"));
            var b = NewFolder(admin, company, a, "Inner");
            var adminSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");
            // Some getters also need the user's sid and type in the query; this suffix appends
            // them.
            var who = "&tmpUserGroupId=" + adminSid + "&tmpUserType=User";
            // The comma-separated operation list is sorted before comparing, so the server's order
            // does not matter.
            string Operations(JToken folder) => string.Join(",", ((string)folder["AllowedOperations"]).Split(',').OrderBy(o => o));

            var root = Get(C(company, "GetComFolderRoots"), admin).Single();
            Assert.Equal(Site, (long)root["Id"]);
            // The admin gets all four operations, "1,2,3,4", on the root and on its own folders.
            Assert.Equal("1,2,3,4", Operations(root));
            Assert.Equal(Site, (long)Get(C(company, "GetSpecialFolder?folderKind=1" + who), admin).Single()["Id"]);
            var folder = Get(C(company, "GetFolder?comFolderId=" + a + who), admin).Single();
            Assert.True((bool)folder["HasFolders"]);
            Assert.Equal("1,2,3,4", Operations(folder));
            Assert.Equal(new[] { Site, a, b }, Get(C(company, "GetComFolderHierarchy?comFolderId=" + b + who), admin).Select(f => (long)f["Id"]).OrderBy(i => i));
            // GetAllChildren includes the folder asked for as well as its child.
            Assert.Equal(new[] { a, b }, Get(C(company, "GetAllChildren?id=" + a + "&consolidatedObjectState=1"), admin).Select(f => (long)f["Id"]).OrderBy(i => i));
            Assert.True((bool)Get(C(company, "GetHasFolders?comFolderId=" + a), admin)["hasFolders"]);
            Assert.False((bool)Get(C(company, "GetHasFolders?comFolderId=" + b), admin)["hasFolders"]);
            Assert.Equal(b, (long)Get(C(company, "GetRawFolder?id=" + b), admin).Single()["Id"]);
            Assert.Equal("1,2,3,4", (string)Get(C(company, "GetAllowedOperations?comFolderId=" + b), admin)["allowedOperations"]);
            // Nothing has been archived yet, so the lookup by parent and name is empty.
            Assert.Empty(Get(C(company, "GetArchivedComFolder?parentFolderId=" + a + "&folderName=Inner"), admin));

            // A favourite (bookmark) saved through the company's Breeze save.
            Api.Json(Api.Save(_service, admin, "company/" + company, Api.Entity("ComFavourite:#AppModel.Company", "Added",
                new Dictionary<string, object> { ["Id"] = -1, ["ComUserSid"] = adminSid, ["ComFolderId"] = a }, "Id")));
            // Saving the ComFavourite row makes folder a show up both as a favourite and as a
            // bookmark.
            Assert.Contains(Get(C(company, "GetFavorites"), admin), f => (long)f["Id"] == a);
            Assert.Contains(Get(C(company, "GetBookMarkFolder_ByFolderId?comFolderId=" + a), admin), f => (long)f["ComFolderId"] == a);

            // The web client's getters and the OData set.
            Assert.Equal(a, (long)Get(AC(company, "GetFolder?comFolderId=" + a), admin)["value"]["Id"]);
            Assert.Equal(new[] { Site, a, b }, Get(AC(company, "GetFolderHierarchy?comFolderId=" + b), admin)["comFolders"].Select(f => (long)f["Id"]));
            // The accessibility check is a POST with an empty body and answers a bare JSON
            // boolean.
            Assert.True((bool)Api.Json(Api.Post(_service, AC(company, "IsCurrentFolderAccessible?comFolderId=" + b), admin, new { })));
            // The OData set is addressed as "{company}/ComFolders(id)", and $filter on
            // ParentFolderId returns exactly the one child.
            Assert.Equal("Inner", (string)Get(company + "/ComFolders(" + b + ")", admin)["Name"]);
            Assert.Equal(new[] { b }, Get(company + "/ComFolders?$filter=ParentFolderId eq " + a, admin)["value"].Select(f => (long)f["Id"]));
        }

        [Fact]
        public void StatisticsCountTheFoldersDocumentsAndSizes()
        {
            var company = Api.Company(_service).id;
            var admin = Api.Admin(_service);
            var a = NewFolder(admin, company, Site, Api.Unique("Stats"));
            // The tree is a → One → Two (c), with one 5-byte file uploaded into c by folder id.
            var c = NewFolder(admin, company, NewFolder(admin, company, a, "One"), "Two");
            Api.Upload(_service, admin, "five.txt", new byte[] { 1, 2, 3, 4, 5 }, c);

            // The count 3 is a, One and Two, so the search location counts itself. Nothing is
            // deleted, so state 4 counts 0.
            Assert.Equal(3, (long)Get(C(company, "GetFolderCount?searchLocation=" + a + "&objectState=1"), admin));
            Assert.Equal(0, (long)Get(C(company, "GetFolderCount?searchLocation=" + a + "&objectState=4"), admin));
            Assert.Equal(1, (long)Get(C(company, "GetFolderDocumentCount?searchLocation=" + a + "&objectState=1"), admin));
            // The size is the sum of the document bytes below a, here the single 5-byte file.
            Assert.Equal(5, (long)Get(C(company, "GetFolderSize?searchLocation=" + a + "&objectState=1"), admin));
            Assert.True((decimal)Get(C(company, "GetDatabaseSize?companyId=" + company), admin) > 0);
        }

        [Fact]
        public void SaveFolderCreatesAndEditsAFolderWithItsAttributesNoteNotificationAndReminder()
        {
            var company = Api.Company(_service).id;
            var admin = Api.Admin(_service);
            var adminSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");
            var phone = Convert.ToInt64(Scalar(company, "SELECT Id FROM ComAttribute WHERE Name = 'PhoneNumber'"));
            var name = Api.Unique("Made");
            // The new folder gets one PhoneNumber attribute with "first", one note, one
            // notification with the admin as participant, and one reminder for the next day.
            var a = NewFolder(admin, company, Site, name, new JArray(new JObject { ["ComAttributeId"] = phone, ["StringValue"] = "first" }),
                note: new { MemoText = "a note" },
                notification: new { MemoText = "a notification", EventStartDate = DateTimeOffset.UtcNow, Participants = new[] { adminSid } },
                reminder: new { MemoText = "a reminder", RemindOn = DateTimeOffset.UtcNow.AddDays(1) });
            var b = NewFolder(admin, company, a, "Child");

            // NamePath and IdPath have one backslash-terminated segment per level; for b the
            // IdPath is "1\{a}\{b}\".
            Assert.Equal("nordetra\\" + name + "\\", Scalar(company, "SELECT NamePath FROM ComFolder WHERE Id = @a", ("@a", a)));
            Assert.Equal("1\\" + a + "\\" + b + "\\", Scalar(company, "SELECT IdPath FROM ComFolder WHERE Id = @b", ("@b", b)));
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComFolderLive WHERE Id = @a", ("@a", a)));
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComFolderAttribute WHERE ComFolderId = @a AND ComAttributeId = @d AND StringValue = 'first'", ("@a", a), ("@d", phone)));
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComNote WHERE ComFolderId = @a AND MemoText = 'a note'", ("@a", a)));
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComNotification n JOIN ComNotificationParticipant p ON p.ComNotificationId = n.Id WHERE n.ComFolderId = @a AND p.ComUserSid = @s", ("@a", a), ("@s", adminSid)));
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComReminder WHERE ComFolderId = @a AND MemoText = 'a reminder'", ("@a", a)));
            Assert.Equal(1, Audits(company, "CreatedFolder", a));

            // Rename with a new icon: the child's name path follows, the attribute keeps its value when sent back.
            var attributeId = Convert.ToInt64(Scalar(company, "SELECT Id FROM ComFolderAttribute WHERE ComFolderId = @a AND ComAttributeId = @d", ("@a", a), ("@d", phone)));
            var renamed = Api.Unique("Renamed");
            // Sending the existing ComFolderAttributeId updates that attribute row in place, so
            // the same row id now holds "second".
            Api.Json(Api.Post(_service, AC(company, "SaveFolder?comFolderId=" + a), admin, new
            {
                folderInformation = new
                {
                    parentFolderId = Site, folderId = a.ToString(), folderIconId = "5", folderName = renamed, folderCategoryId = Category(company, "Unclassified"),
                    folderAttributeList = new[] { new { ComFolderAttributeId = attributeId, ComAttributeId = phone, StringValue = "second" } }
                },
                noteInformation = new { }, notificationInformation = new { }, reminderInformation = new { }
            }));
            // Renaming a rewrites the stored NamePath of its child b, and the rename audit is
            // counted on b.
            Assert.Equal("nordetra\\" + renamed + "\\Child\\", Scalar(company, "SELECT NamePath FROM ComFolder WHERE Id = @b", ("@b", b)));
            // folderIconId "5" is stored as ComIconId 5.
            Assert.Equal(5L, Convert.ToInt64(Scalar(company, "SELECT ComIconId FROM ComFolder WHERE Id = @a", ("@a", a))));
            Assert.Equal("second", Scalar(company, "SELECT StringValue FROM ComFolderAttribute WHERE Id = @i", ("@i", attributeId)));
            Assert.Equal(1, Audits(company, "RenamedFolder", b));

            // A rename that sends no icon keeps the folder's icon.
            Api.Json(Api.Post(_service, AC(company, "SaveFolder?comFolderId=" + a), admin, new
            {
                folderInformation = new { parentFolderId = Site, folderId = a.ToString(), folderName = renamed + "2", folderCategoryId = Category(company, "Unclassified"), folderAttributeList = new object[0] },
                noteInformation = new { }, notificationInformation = new { }, reminderInformation = new { }
            }));
            // This save sent no folderIconId, and the icon is still 5.
            Assert.Equal(5L, Convert.ToInt64(Scalar(company, "SELECT ComIconId FROM ComFolder WHERE Id = @a", ("@a", a))));

            // The colour.
            Post(admin, company, "UpdateFolderColor", new { comFolderId = b.ToString(), comIconId = "2" });
            // UpdateFolderColor takes string ids and stores comIconId "2" as ComIconId 2.
            Assert.Equal(2L, Convert.ToInt64(Scalar(company, "SELECT ComIconId FROM ComFolder WHERE Id = @b", ("@b", b))));
        }

        [Fact]
        public void FolderLifecycleDeleteRestoreArchiveUnarchiveDelinkPurgeIsAudited()
        {
            var company = Api.Company(_service).id;
            var admin = Api.Admin(_service);
            var a = NewFolder(admin, company, Site, Api.Unique("Life"));
            var other = NewFolder(admin, company, Site, Api.Unique("Other"));
            var b = NewFolder(admin, company, a, "Inner");
            // Counts the folder's row in one of the state tables (ComFolderLive, ComFolderDeleted
            // or ComFolderArchived).
            int InState(string table, long id) => Count(company, "SELECT COUNT(*) FROM " + table + " WHERE Id = @i", ("@i", id));

            // Deleting a carries its child b into ComFolderDeleted and out of ComFolderLive.
            Post(admin, company, "DeleteComFolder", new { comFolderId = a });
            Assert.Equal(1, InState("ComFolderDeleted", a));
            Assert.Equal(1, InState("ComFolderDeleted", b));
            Assert.Equal(0, InState("ComFolderLive", b));
            Assert.Equal(1, Audits(company, "DeletedFolder", a));
            // The explorer with deleted items (Live | Deleted) lists it, the plain one does not.
            Assert.Contains(Get(C(company, "GetAllChildren?id=" + Site + "&consolidatedObjectState=5"), admin), f => (long)f["Id"] == a);
            // State 5 is Live (1) | Deleted (4), so the deleted folder is listed there but not
            // under state 1.
            Assert.DoesNotContain(Get(C(company, "GetAllChildren?id=" + Site + "&consolidatedObjectState=1"), admin), f => (long)f["Id"] == a);

            // Restoring a brings b back to ComFolderLive with it.
            Post(admin, company, "RestoreComFolder", new { comFolderId = a });
            Assert.Equal(1, InState("ComFolderLive", b));
            Assert.Equal(1, Audits(company, "RestoredFolderFromDeletedToDefault", a));

            Post(admin, company, "DeleteComFolder", new { comFolderId = b });
            // b is deleted first; restoring it to other changes its ParentFolderId and audits a
            // move.
            Post(admin, company, "RestoreComFolderTo", new { comFolderId = b, newComFolderParentId = other });
            Assert.Equal(other, Convert.ToInt64(Scalar(company, "SELECT ParentFolderId FROM ComFolder WHERE Id = @b", ("@b", b))));
            Assert.Equal(1, InState("ComFolderLive", b));
            Assert.Equal(1, Audits(company, "RestoredFolderToDifferentLocation", b));

            Post(admin, company, "ArchiveComFolder", new { comFolderId = a });
            Assert.Equal(1, InState("ComFolderArchived", a));
            Assert.Equal(1, Audits(company, "ArchivedFolder", a));
            var name = (string)Scalar(company, "SELECT Name FROM ComFolder WHERE Id = @a", ("@a", a));
            // An archived folder is found by its parent and its current name.
            Assert.Equal(a, (long)Get(C(company, "GetArchivedComFolder?parentFolderId=" + Site + "&folderName=" + name), admin).Single()["Id"]);
            // Unarchiving takes a out of ComFolderArchived and back into ComFolderLive.
            Post(admin, company, "UnarchiveComFolder", new { comFolderId = a });
            Assert.Equal(0, InState("ComFolderArchived", a));
            Assert.Equal(1, InState("ComFolderLive", a));
            Assert.Equal(1, Audits(company, "UnArchivedFolder", a));

            // A linked folder (as the external-system import marks one) is delinked.
            var linkStatus = Convert.ToInt64(Scalar(company, "SELECT Id FROM ComAttribute WHERE Name = 'FOLDER LINK STATUS'"));
            // The 'Linked' attribute row is written directly into the database, since the test has
            // no import run that would set it.
            using (var db = Api.Open(_service, Database(company)))
                Api.Scalar(db, "INSERT INTO ComFolderAttribute (ComFolderId, ComAttributeId, StringValue) VALUES (@f, @l, 'Linked')", ("@f", other), ("@l", linkStatus));
            // Delinking replaces the attribute's value with "Delinked" and audits the folder.
            Post(admin, company, "DelinkFolders", new { comFolderId = other.ToString() });
            Assert.Equal("Delinked", Scalar(company, "SELECT StringValue FROM ComFolderAttribute WHERE ComFolderId = @f AND ComAttributeId = @l", ("@f", other), ("@l", linkStatus)));
            Assert.Equal(1, Audits(company, "DelinkedFolder", other));

            // Purging a deleted folder removes it with the folder below it and the task in it; the audit keeps its name.
            var otherName = (string)Scalar(company, "SELECT Name FROM ComFolder WHERE Id = @f", ("@f", other));
            var adminSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");
            // The task is made in b, which now lives under other after the restore above, so
            // purging other must reach it too.
            var task = Api.NewTask(_service, admin, b, "Inner.task", adminSid, null, (adminSid, true, false));
            // other is deleted before it is purged.
            Post(admin, company, "DeleteComFolder", new { comFolderId = other });
            Post(admin, company, "PurgeFolder", new { comFolderId = other.ToString() });
            // Both other and its child b are gone, and the task's ComDocument row with them.
            Assert.Equal(0, Count(company, "SELECT COUNT(*) FROM ComFolder WHERE Id IN (@f, @b)", ("@f", other), ("@b", b)));
            Assert.Equal(0, Count(company, "SELECT COUNT(*) FROM ComDocument WHERE Id = @t", ("@t", task)));
            // The folder rows no longer exist, so the purge entry is matched by the folder's name
            // in its description.
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComAuditEntry a JOIN ComActivityType t ON t.Id = a.ComActivityTypeId WHERE t.Name = 'PurgedFolder' AND a.Description LIKE @p",
                ("@p", "%" + otherName + "%")));
        }

        [Fact]
        public void PasteCopiesAndMovesFoldersAndDocuments()
        {
            var company = Api.Company(_service).id;
            var admin = Api.Admin(_service);
            var from = NewFolder(admin, company, Site, Api.Unique("From"));
            var to = NewFolder(admin, company, Site, Api.Unique("To"));
            var b = NewFolder(admin, company, from, Api.Unique("B"));
            var c = NewFolder(admin, company, b, "C");
            // The tree is from → B → C, with a 3-byte document in C.
            var document = Api.Upload(_service, admin, "paste.txt", new byte[] { 7, 8, 9 }, c).id;

            // Desktop client: "<target>\t\t\tCopy\t\t\tFolder\t<id>"; the copy takes the folder with its subfolders.
            Post(admin, company, "ProcessPasteOperation", new { dataString = to + "\t\t\tCopy\t\t\tFolder\t" + b });
            // to is new and gets only the copy, so its one child is the copy of B, and the copy's
            // "C" child is found under it.
            var copy = Convert.ToInt64(Scalar(company, "SELECT Id FROM ComFolder WHERE ParentFolderId = @t", ("@t", to)));
            var copyOfC = Convert.ToInt64(Scalar(company, "SELECT Id FROM ComFolder WHERE ParentFolderId = @c AND Name = 'C'", ("@c", copy)));
            // Copying leaves the source where it was: C is still under b. The audit entry is
            // counted on the source b.
            Assert.Equal(b, Convert.ToInt64(Scalar(company, "SELECT ParentFolderId FROM ComFolder WHERE Id = @c", ("@c", c))));
            Assert.Equal(1, Audits(company, "CopyPasteContentToDifferentLocation", b));

            // A document copy gets its own version with the content.
            Post(admin, company, "ProcessPasteOperation", new { dataString = copyOfC + "\t\t\tCopy\t\t\tFile\t" + document });
            // The copied document is found by name in the copied C. Its single version's blob,
            // joined by the shared Id, holds the same three bytes.
            var copiedDocument = Convert.ToInt64(Scalar(company, "SELECT Id FROM ComDocument WHERE ComFolderId = @c AND Name = 'paste.txt'", ("@c", copyOfC)));
            Assert.Equal(new byte[] { 7, 8, 9 }, (byte[])Scalar(company, "SELECT b.DocumentContent FROM ComDocumentVersion v JOIN ComDocumentVersionBlob b ON b.Id = v.Id WHERE v.ComDocumentId = @d", ("@d", copiedDocument)));

            // Web client (ApiCompanyController): the cut moves the folder itself, and then the document.
            var target = NewFolder(admin, company, Site, Api.Unique("Target"));
            // The web client wraps the same tab-separated string in
            // pasteFileOperation.strFilePath, with the target also in the route.
            JToken Paste(long into, string what) =>
                Api.Json(Api.Post(_service, AC(company, "ProcessPasteOperation?comFolderId=" + into), admin, new { pasteFileOperation = new { strFilePath = into + "\t\t\tCut\t\t\t" + what } }));
            // Cutting b moves the folder itself under target, and its subtree follows: C's IdPath
            // becomes "1\{target}\{b}\{c}\".
            Paste(target, "Folder\t" + b);
            Assert.Equal(target, Convert.ToInt64(Scalar(company, "SELECT ParentFolderId FROM ComFolder WHERE Id = @b", ("@b", b))));
            Assert.Equal("1\\" + target + "\\" + b + "\\" + c + "\\", Scalar(company, "SELECT IdPath FROM ComFolder WHERE Id = @c", ("@c", c)));
            // D is a new folder inside the copy, used as the target for moving the original
            // document.
            var d = NewFolder(admin, company, copyOfC, "D");
            Paste(d, "File\t" + document);
            // The cut moves the document row into D and writes one cut-paste audit entry for the
            // document.
            Assert.Equal(d, Convert.ToInt64(Scalar(company, "SELECT ComFolderId FROM ComDocument WHERE Id = @d", ("@d", document))));
            Assert.Equal(1, Count(company, "SELECT COUNT(*) FROM ComAuditEntry a JOIN ComActivityType t ON t.Id = a.ComActivityTypeId WHERE t.Name = 'CutPasteContentToDifferentLocation' AND a.AuditObjectDocumentId = @d", ("@d", document)));
        }

        [Fact]
        public void AViewerMayBrowseButNotCreateFolders()
        {
            // A company of its own whose built-in System user (it needs no licence to sign in) keeps only a viewer role.
            Api.Company(_service);
            var admin = Api.Admin(_service);
            // A new company, created here, so the role changes below stay out of the company the
            // other tests use.
            var company = Api.NewCompany(_service, admin, Api.Unique("Rights")).id;
            var a = NewFolder(admin, company, Site, Api.Unique("Viewed"));
            var b = NewFolder(admin, company, a, "Inner");
            var system = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'System'");
            // All of the System user's folder roles in this company are removed, then role 1 is
            // granted on folder a alone.
            using (var db = Api.Open(_service, Database(company)))
            {
                Api.Scalar(db, "DELETE FROM ComUserFolderRole WHERE ComUserSid = @s", ("@s", system));
                Api.Scalar(db, "INSERT INTO ComUserFolderRole (ComUserSid, ComFolderId, ComFolderRoleId) VALUES (@s, @a, 1)", ("@s", system), ("@a", a));
            }
            // The System user signs in with the initial password from the service's app settings.
            var viewer = Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword")));

            // The role on a reaches its child b, where only operation "1" is allowed; on the root
            // Site it has none.
            Assert.Equal("1", (string)Get(C(company, "GetAllowedOperations?comFolderId=" + b), viewer)["allowedOperations"]);
            Assert.Equal("", (string)Get(C(company, "GetAllowedOperations?comFolderId=" + Site), viewer)["allowedOperations"]);

            // Creating a folder under a with the viewer token must be refused.
            var refused = Api.Post(_service, AC(company, "SaveFolder?comFolderId=" + a), viewer, new
            {
                folderInformation = new { parentFolderId = a, folderId = "", folderIconId = "1", folderName = "New", folderCategoryId = Category(company, "Unclassified"), folderAttributeList = new object[0] },
                noteInformation = new { }, notificationInformation = new { }, reminderInformation = new { }
            });
            // The refusal is a 400 with the permission error code in the reason phrase, and no
            // folder named "New" was written.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("VeltevikExceptionOperationFailedYouDoNotHavePermission", refused.ReasonPhrase);
            Assert.Equal(0, Count(company, "SELECT COUNT(*) FROM ComFolder WHERE ParentFolderId = @a AND Name = 'New'", ("@a", a)));

            // Nor may it paste a copy into a folder (a paste needs the right that creates content).
            var target = NewFolder(admin, company, Site, Api.Unique("Target"));
            // A copy paste into target is refused with the same code, and target stays empty.
            var pasted = Api.Post(_service, AC(company, "ProcessPasteOperation?comFolderId=" + target), viewer, new { pasteFileOperation = new { strFilePath = target + "\t\t\tCopy\t\t\tFolder\t" + b } });
            Assert.Equal("VeltevikExceptionOperationFailedYouDoNotHavePermission", pasted.ReasonPhrase);
            Assert.Equal(0, Count(company, "SELECT COUNT(*) FROM ComFolder WHERE ParentFolderId = @t", ("@t", target)));

            // It reads a document of the folder it views, but no download serves it one of a folder it may not view, nor serves
            // anyone who has not signed in.
            var seen = Api.Upload(_service, admin, Api.Unique("Seen") + @"\seen.txt", Encoding.UTF8.GetBytes("seen"), a, company: (company, Database(company))).id;
            // The hidden document sits directly in the root Site, where the viewer has no
            // operations; both uploads target the new company by id and database.
            var hidden = Api.Upload(_service, admin, Api.Unique("Hidden") + @"\hidden.txt", Encoding.UTF8.GetBytes("hidden"), Site, company: (company, Database(company))).id;
            long Version(long document) => Convert.ToInt64(Scalar(company, "SELECT MAX(Id) FROM ComDocumentVersion WHERE ComDocumentId = @d", ("@d", document)));
            // The viewer can download the document in folder a.
            Assert.Equal("seen", Api.Get(_service, "api/downloaddocumentcontent/" + company + "/" + Version(seen) + "?timespanoffset=0", viewer).Content.ReadAsStringAsync().Result);
            var hiddenVersion = Version(hidden);
            // GET routes that read content of the hidden document, addressed by version or by
            // document id.
            var reads = new[] { "downloaddocumentcontent/" + company + "/" + hiddenVersion + "?timespanoffset=0", "downloaddocumentpreview/" + company + "/" + hiddenVersion + "?timespanoffset=0",
                "downloademailattachment/" + company + "/" + hiddenVersion + "/a.csv", "downloaddocumentlatestpreview/" + company + "/" + hidden, "reuploaddocument/" + company + "/" + hidden,
                "reuploaddocument2/" + company + "/" + hidden, "uploaddocument2/" + company + "/" + hidden };
            // Each route answers 401 with no token at all, and the permission error with the
            // viewer's token.
            foreach (var read in reads)
            {
                Assert.Equal(HttpStatusCode.Unauthorized, Api.Get(_service, "api/" + read, null).StatusCode);
                Assert.Equal("VeltevikExceptionOperationFailedYouDoNotHavePermission", Api.Get(_service, "api/" + read, viewer).ReasonPhrase);
            }
            // The POST-only reads are checked with the viewer's token for the same permission
            // error.
            foreach (var read in new[] { "downloaddocumentlatestcontent/" + company + "/" + hidden + "/Readonly?timespanoffset=0&purpose=ViewedDocument", "downloaddocumentpreview2/" + company + "/" + hiddenVersion + "?timespanoffset=0" })
                Assert.Equal("VeltevikExceptionOperationFailedYouDoNotHavePermission", Api.Post(_service, "api/" + read, viewer, null).ReasonPhrase);
        }
    }
}
