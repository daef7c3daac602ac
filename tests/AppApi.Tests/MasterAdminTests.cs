/*
 * Drives master administration over HTTP with the admin token from Api.Admin, then checks each
 * outcome twice: in the JSON the endpoints return and in direct queries against the master
 * database (Api.MasterScalar) and a company database (Api.Open with Api.Scalar). Names made with
 * Api.Unique keep rows from one test apart from rows left by earlier runs or by the other tests of
 * the WebService collection. Saves go through Api.Save with Api.Entity payloads; an Id of -1 marks
 * a new row whose real key the server returns in KeyMappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Master administration through Breeze (breeze/master/0: Metadata, Lookups, GetAll*, SaveChanges of users, groups,
    /// user roles and companies, where a new company gets its database), the company picker
    /// (breeze/apimaster/0/GetCompanyList) and a new company's own Breeze endpoints (breeze/company/{id}: Metadata,
    /// Lookups, SaveChanges).
    /// </summary>
    [Collection("WebService")]
    public class MasterAdminTests
    {
        /// <summary>
        /// The collection fixture; every request and database connection in these tests goes
        /// through it.
        /// </summary>
        private readonly WebService _service;

        public MasterAdminTests(WebService service) { _service = service; }

        /// <summary>
        /// Reads the response body as JSON through Api.Json; a null token sends the request with no
        /// sign-in, as done for Metadata and HasAnyCompanies.
        /// </summary>
        private JToken Get(string url, string token) => Api.Json(Api.Get(_service, url, token));

        [Fact]
        public void MetadataLookupsAndListsShowTheMasterData()
        {
            // Metadata comes back as a JSON string holding the schema, so the string is parsed a
            // second time to reach the entity types.
            var metadata = JObject.Parse((string)Get("breeze/master/0/Metadata", null));
            var types = metadata["schema"]["entityType"].Select(t => (string)t["name"]).ToList();
            Assert.Contains("MstCompany", types);
            Assert.Contains("MstUser", types);

            var admin = Api.Admin(_service);
            var lookups = Get("breeze/master/0/Lookups", admin);
            // Lookups answers one object whose members are lists, each found here by its key.
            Assert.Contains(lookups["vlMstUsers"], u => (string)u["UserName"] == "admin");
            Assert.Contains(lookups["vlMstRoles"], r => (string)r["Name"] == "SystemAdministrator");
            Assert.NotNull(lookups["vlMstCompanies"] as JArray);
            Assert.NotNull(lookups["vlMstGroups"] as JArray);

            // The $filter option narrows the list on the server; Single fails the test unless
            // exactly one user named admin comes back.
            var adminSid = (string)Get("breeze/master/0/GetAllUsers?$filter=UserName eq 'admin'", admin).Single()["Sid"];
            var systemAdministrator = (string)Get("breeze/master/0/GetAllRoles", admin).Single(r => (string)r["Name"] == "SystemAdministrator")["Sid"];
            // The admin's SystemAdministrator role is matched through the two Sids, not through
            // names.
            Assert.Contains(Get("breeze/master/0/GetAllUserRoles", admin), ur => (string)ur["MstUserSid"] == adminSid && (string)ur["MstRoleSid"] == systemAdministrator);
            Assert.Contains(Get("breeze/master/0/GetAllMstSystemSettings", admin), s => (string)s["Name"] == "PasswordLength");
            Assert.Contains(Get("breeze/master/0/GetAllMstErrorMessages", admin), e => (long)e["Id"] == 0);

            var company = Api.Company(_service);
            // Asked with no token; it must be true because Api.Company has just made or found a
            // company.
            Assert.True((bool)Get("breeze/master/0/HasAnyCompanies", null));
            Assert.Contains(Get("breeze/master/0/GetAllCompanies", admin), c => (long)c["Id"] == company.id && (string)c["Database"] == company.database);
        }

        [Fact]
        public void ANewCompanyGetsAMigratedSeededDatabaseThatItsEndpointsServe()
        {
            var admin = Api.Admin(_service);
            var group = Api.Unique("Group");
            // The group is added in the master before the company is read, and the company
            // database check below expects exactly one ComGroup of that name, so a master group
            // save must reach the company database.
            Api.Json(Api.Save(_service, admin, "master/0", Api.Entity("MstGroup:#AppModel.Master", "Added", new Dictionary<string, object> { ["Id"] = -1, ["Name"] = group }, "Id")));

            var (id, database) = Api.Company(_service);
            var adminSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");
            using (var db = Api.Open(_service, database))
            {
                // The company keeps its users keyed by the master Sid; the admin must have exactly
                // one active row there.
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComUser WHERE Sid = @s AND RecordState = 1", ("@s", adminSid))));
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComGroup WHERE Name = @g", ("@g", group))));
                // Every master role must exist in the company, so the two role counts must be
                // equal.
                Assert.Equal(Convert.ToInt32(Api.MasterScalar(_service, "SELECT COUNT(*) FROM MstRole")), Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComRole")));
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComUserFolderRole WHERE ComUserSid = @s AND ComFolderId = 1 AND ComFolderRoleId = 4", ("@s", adminSid))));
                // The company's creation is audited as activity 19 (CreatedArchiveDatabase) naming no archive database; one added later names its own.
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComAuditEntry WHERE ComActivityTypeId = 19 AND ActorSid = @s AND AuditObjectArchiveDatabaseId IS NULL", ("@s", adminSid))));
            }

            // The company's own endpoints: metadata (anonymous), lookups, and a generic save (admin joins the group).
            var metadata = JObject.Parse((string)Get("breeze/company/" + id + "/Metadata", null));
            // Unlike the master Metadata, this one is served by the company's own endpoint for the
            // Id Api.Company returned.
            Assert.Contains(metadata["schema"]["entityType"], t => (string)t["name"] == "ComFolder");
            var groupId = (long)Get("breeze/company/" + id + "/GetAllComGroups", admin).Single(g => (string)g["Name"] == group)["Id"];

            var save = Api.Save(_service, admin, "company/" + id, Api.Entity("ComUserGroup:#AppModel.Company", "Added",
                new Dictionary<string, object> { ["Id"] = -1, ["ComUserSid"] = adminSid, ["ComGroupId"] = groupId }, "Id"));
            // The temporary key -1 is mapped to the key the database gave the new ComUserGroup
            // row, which must be positive.
            Assert.True((long)Api.Json(save)["KeyMappings"].Single()["RealValue"] > 0);
            using (var db = Api.Open(_service, database))
            {
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComUserGroup WHERE ComUserSid = @s AND ComGroupId = @g", ("@s", adminSid), ("@g", groupId))));
                // The membership save must leave one audit entry of activity type 17 that names
                // the group.
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComAuditEntry WHERE ComActivityTypeId = 17 AND AuditObjectGroupId = @g", ("@g", groupId))));
            }

            var lookups = Get("breeze/company/" + id + "/Lookups", admin);
            // The lists are read by their keys as they stand; each check matches on fields of the
            // rows saved or seeded above.
            Assert.Contains(lookups["bla9"], u => (string)u["Sid"] == adminSid);
            Assert.Contains(lookups["bla13"], ug => (string)ug["ComUserSid"] == adminSid && (long)ug["ComGroupId"] == groupId);
            Assert.Contains(lookups["bla19"], f => (string)f["Name"] == "nordetra");
        }

        [Fact]
        public void UsersGroupsAndUserRolesAreSavedToTheMasterAndEveryCompany()
        {
            var admin = Api.Admin(_service);
            var company = Api.Company(_service);
            var userName = Api.Unique("user");
            var sid = Api.NewUser(_service, admin, userName, "Passw0rd!");
            var group = Api.Unique("Group");
            Api.Json(Api.Save(_service, admin, "master/0", Api.Entity("MstGroup:#AppModel.Master", "Added", new Dictionary<string, object> { ["Id"] = -1, ["Name"] = group }, "Id")));
            var companyAdministrator = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstRole WHERE Name = 'CompanyAdministrator'");
            Api.Json(Api.Save(_service, admin, "master/0", Api.Entity("MstUserRole:#AppModel.Master", "Added",
                new Dictionary<string, object> { ["Id"] = -1, ["MstUserSid"] = sid, ["MstRoleSid"] = companyAdministrator }, "Id")));

            Assert.Contains(Get("breeze/master/0/GetAllUsers", admin), u => (string)u["UserName"] == userName && (string)u["Sid"] == sid);
            Assert.Contains(Get("breeze/master/0/GetAllGroups", admin), g => (string)g["Name"] == group);
            Assert.Contains(Get("breeze/master/0/GetAllUserRoles", admin), ur => (string)ur["MstUserSid"] == sid && (string)ur["MstRoleSid"] == companyAdministrator);
            // After one role is added here the user has two AspNetUserRoles rows, so any change in
            // the roles a new user gets changes this count.
            Assert.Equal(2, Convert.ToInt32(Api.MasterScalar(_service, "SELECT COUNT(*) FROM AspNetUserRoles WHERE UserId = @s", ("@s", sid))));

            using (var db = Api.Open(_service, company.database))
            {
                Assert.Equal(userName, Api.Scalar(db, "SELECT UserName FROM ComUser WHERE Sid = @s", ("@s", sid)));
                // The company copy of the user's roles must match the two master rows.
                Assert.Equal(2, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComUserRole WHERE ComUserSid = @s", ("@s", sid))));
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComUserFolderRole WHERE ComUserSid = @s AND ComFolderId = 1 AND ComFolderRoleId = 4", ("@s", sid))));
                Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComGroup WHERE Name = @g", ("@g", group))));
                // Activity types 2 and 4 must each be audited exactly once for the new user in the
                // company database.
                foreach (var activity in new[] { 2, 4 })
                    Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComAuditEntry WHERE ComActivityTypeId = @a AND AuditObjectUserSid = @s", ("@a", activity), ("@s", sid))));
            }

            // A user name cannot be changed.
            var rename = Api.Save(_service, admin, "master/0", Api.Entity("MstUser:#AppModel.Master", "Modified", new Dictionary<string, object>
            {
                ["Sid"] = sid, ["UserName"] = userName + "x", ["FullName"] = "User " + userName, ["RecordState"] = 1, ["IsBuiltIn"] = false
            }));
            // The Modified MstUser row differs only in UserName; the save is answered with 403 and
            // the message below rather than a saved row.
            Assert.Equal(HttpStatusCode.Forbidden, rename.StatusCode);
            Assert.Contains("Modification to UserName is not allowed", rename.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TheCompanyListHoldsTheCompaniesTheUserHasARoleInSortedByName()
        {
            var admin = Api.Admin(_service);
            var first = Api.Company(_service);
            // Made later, listed earlier; named as the sample company, it gets the sample data.
            var unique = Api.Unique("");
            // An empty prefix makes Api.Unique give just the unique part, so the company name and
            // database name share the same suffix.
            var sample = Api.NewCompany(_service, admin, "Sample Veltevik Company " + unique, "Sample" + unique);

            // The list arrives under the member "r"; only company names are kept for the checks
            // below.
            var names = Get("breeze/apimaster/0/GetCompanyList?searchTerm=/loggable", admin)["r"].Select(c => (string)c["Name"]).ToList();
            Assert.Contains("Sample Veltevik Company " + unique, names);
            Assert.Contains(first.database, names);
            // Sorting the list again with the default string comparer must leave it unchanged,
            // which proves the server sent it sorted.
            Assert.Equal(names.OrderBy(n => n), names);
            // The search term "all" must return no companies.
            Assert.Empty(Get("breeze/apimaster/0/GetCompanyList?searchTerm=all", admin)["r"]);

            // Only the sample company gets the sample group: one row in its database, none in the
            // first company's.
            foreach (var (database, groups) in new[] { (sample.database, 1), (first.database, 0) })
                using (var db = Api.Open(_service, database))
                    Assert.Equal(groups, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComGroup WHERE Name = 'Sample Group'")));
        }
    }
}
