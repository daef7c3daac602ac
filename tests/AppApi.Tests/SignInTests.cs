/*
 * Drives the token login of the shared web service with forms built by Api.Form and checks each
 * refusal as an error and description pair from Api.Refusal. It then reads the master database
 * through Api.MasterScalar to see the session rows that logins, logout and kills leave behind.
 * Tokens from Api.AccessToken are replayed against a company endpoint, whose Unauthorized reply
 * with reason INVALID_SESSION marks a session that is gone. All tests share one WebService fixture
 * through the xUnit collection, so users, clients and sessions made in one test remain for the
 * next.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Log in for a token (POST /Token, ApplicationOAuthProvider), log out (breeze/master/0/Logout), the sessions an
    /// administrator lists and kills, and the session filter of the company endpoints.
    /// </summary>
    [Collection("WebService")]
    public class SignInTests
    {
        /// <summary>
        /// The running service and its settings, handed in by xUnit from the WebService collection
        /// fixture; xUnit runs the tests of one collection one after another, so the admin's
        /// session can change from test to test.
        /// </summary>
        private readonly WebService _service;

        public SignInTests(WebService service) { _service = service; }

        /// <summary>
        /// Read from the service's AdminInitialPassword app setting on each use, not written into
        /// the tests.
        /// </summary>
        private string AdminPassword => _service.AppSetting("AdminInitialPassword");

        [Fact]
        public void TheClientApplicationIsCheckedBeforeTheUser()
        {
            // The cases go in this order: client id, secret, active flag, client version, client
            // application. Each starts from a fresh Api.Form with the admin's right password, so
            // every refusal comes from a client field and not from the user.
            var form = Api.Form("admin", AdminPassword);
            form["client_id"] = "nobody";
            // Refusal returns the error code and its description as a pair, compared here as one
            // tuple.
            Assert.Equal(("invalid_clientId", "Client 'nobody' is not registered in the system."), Api.Refusal(_service, form));

            form = Api.Form("admin", AdminPassword);
            form.Remove("client_id");
            // Without a client id the provider rejects the request there (SetError then Rejected: no error code of its own).
            Assert.Equal("invalid_client", Api.Refusal(_service, form).error);

            form = Api.Form("admin", AdminPassword);
            form.Remove("client_secret");
            Assert.Equal(("invalid_clientId", "Client secret should be sent."), Api.Refusal(_service, form));

            // The form that lacks a secret is reused, and a wrong value turns the missing-secret
            // case into the invalid-secret one.
            form["client_secret"] = "not the secret";
            Assert.Equal(("invalid_clientId", "Client secret is invalid."), Api.Refusal(_service, form));

            var inactive = Api.Unique("client");
            // A client row written straight into MstClientApplication with Active 0, under a fresh
            // Api.Unique value that serves as both Id and Name.
            Api.MasterScalar(_service,
                "INSERT INTO MstClientApplication (Id, Secret, Name, ApplicationType, Active, RefreshTokenLifeTime, AccessTokenLifeTime) VALUES (@id, 'x', @id, 2, 0, 10, 10)",
                ("@id", inactive));
            // The third argument of Api.Form picks the client application, here the inactive one.
            Assert.Equal(("invalid_clientId", "Client is inactive."), Api.Refusal(_service, Api.Form("admin", AdminPassword, inactive)));

            form = Api.Form("admin", AdminPassword);
            form.Remove("client_version");
            // Both the version refusal and the application refusal repeat their error code as the
            // description.
            Assert.Equal(("invalid_client_version", "invalid_client_version"), Api.Refusal(_service, form));

            form = Api.Form("admin", AdminPassword);
            form.Remove("client_application");
            Assert.Equal(("invalid_client_application", "invalid_client_application"), Api.Refusal(_service, form));
        }

        [Fact]
        public void AnExistingSessionIsRefusedUnlessTheLoginIsForcedAndLogoutEndsIt()
        {
            // The default Api.Form forces the login, as the second login below shows, so this
            // token is got even if an earlier test left an admin session on the web client.
            var first = Api.AccessToken(_service, Api.Form("admin", AdminPassword, Api.Web));
            // With force false, a login while the first session lives is refused with
            // session_exists.
            Assert.Equal(("session_exists", "session_exists"), Api.Refusal(_service, Api.Form("admin", AdminPassword, Api.Web, force: false)));

            var second = Api.AccessToken(_service, Api.Form("admin", AdminPassword, Api.Web));
            // One row after two logins: the forced login replaced the session instead of adding a
            // second one.
            Assert.Equal(1, Convert.ToInt32(Api.MasterScalar(_service,
                "SELECT COUNT(*) FROM MstSession s JOIN MstUser u ON u.Sid = s.MstUserSid WHERE u.UserName = 'admin' AND s.MstClientApplicationId = @c", ("@c", Api.Web))));

            // The forced login replaced the first session: the company endpoints refuse its token.
            var company = Api.Company(_service);
            var url = "breeze/company/" + company.id + "/GetAllComUsers";
            var refused = Api.Get(_service, url, first);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal("INVALID_SESSION", refused.ReasonPhrase);
            // The second token still reaches the same endpoint and sees the admin among the
            // company users.
            Assert.Contains(Api.Json(Api.Get(_service, url, second)), u => (string)u["UserName"] == "admin");

            // Logout is a GET on the master route, and Api.Json reads its reply.
            Api.Json(Api.Get(_service, "breeze/master/0/Logout", second));
            Assert.Equal(0, Convert.ToInt32(Api.MasterScalar(_service,
                "SELECT COUNT(*) FROM MstSession s JOIN MstUser u ON u.Sid = s.MstUserSid WHERE u.UserName = 'admin' AND s.MstClientApplicationId = @c", ("@c", Api.Web))));
            // After the logout, the endpoint refuses the second token the same way it refused the
            // replaced one.
            Assert.Equal("INVALID_SESSION", Api.Get(_service, url, second).ReasonPhrase);

            // After the logout a login needs no force.
            Api.AccessToken(_service, Api.Form("admin", AdminPassword, Api.Web, force: false));
        }

        [Fact]
        public void AnAdministratorListsTheActiveSessionsAndKillsOne()
        {
            // The System user is signed in from both client applications: the kill ends both sessions.
            var system = Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword")));
            // The first System token uses the default client of Api.Form and this one the web
            // client, which gives System two session rows.
            var systemOnWeb = Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword"), Api.Web));
            var admin = Api.Admin(_service, Api.Web);
            // Sids are read from MstUser so they can be matched against the MstUserSid field of
            // the listed sessions.
            var systemSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'System'");
            var adminSid = (string)Api.MasterScalar(_service, "SELECT Sid FROM MstUser WHERE UserName = 'admin'");

            // The list leaves out the System user's sessions.
            var sessions = (JArray)Api.Json(Api.Get(_service, "breeze/master/0/GetAllActiveUserSessions", admin));
            // The admin's own web session, made by Api.Admin just above, must appear in the list.
            Assert.Contains(sessions, s => (string)s["MstUserSid"] == adminSid && (string)s["MstClientApplicationId"] == Api.Web);
            Assert.DoesNotContain(sessions, s => (string)s["MstUserSid"] == systemSid);

            var url = "breeze/company/" + Api.Company(_service).id + "/GetAllComUsers";
            // The System token works before the kill, so its refusal afterwards comes from
            // KillUserSession.
            Api.Json(Api.Get(_service, url, system));
            // KillUserSession takes a user sid, not a session, and answers true; the count after
            // it checks that the sessions of every client of that user are gone.
            Assert.True((bool)Api.Json(Api.Get(_service, "breeze/master/0/KillUserSession?userSid=" + systemSid, admin)));
            Assert.Equal(0, Convert.ToInt32(Api.MasterScalar(_service, "SELECT COUNT(*) FROM MstSession WHERE MstUserSid = @s", ("@s", systemSid))));
            Assert.Equal("INVALID_SESSION", Api.Get(_service, url, system).ReasonPhrase);
            Assert.Equal("INVALID_SESSION", Api.Get(_service, url, systemOnWeb).ReasonPhrase);
        }

        [Fact]
        public void AnInactiveUserIsRefusedAndAnActiveOneNeedsALicence()
        {
            var admin = Api.Admin(_service);
            var inactive = Api.Unique("off");
            // recordState 0 makes the user inactive, and the refusal reads exactly as a wrong
            // password would.
            Api.NewUser(_service, admin, inactive, "Passw0rd!", recordState: 0);
            Assert.Equal(("invalid_grant", "The user name or password is incorrect."), Api.Refusal(_service, Api.Form(inactive, "Passw0rd!")));

            // No licence key is stored, so the licensed count is 0 and every active user is one too many; the
            // built-in admin and System are not counted and not checked.
            var active = Api.Unique("on");
            Api.NewUser(_service, admin, active, "Passw0rd!");
            // The right password of an active user gets as far as the licence check and is refused
            // there.
            Assert.Equal(("licenses_exceeded", "licenses_exceeded"), Api.Refusal(_service, Api.Form(active, "Passw0rd!")));
            // A wrong password gives invalid_grant, not licenses_exceeded, so the password is
            // checked before the licence.
            Assert.Equal(("invalid_grant", "The user name or password is incorrect."), Api.Refusal(_service, Api.Form(active, "wrong")));
        }

        [Fact]
        public void AFirstLoginWithTheDefaultPasswordSetsItAndMarksTheUser()
        {
            var admin = Api.Admin(_service);
            var userName = Api.Unique("first");
            var sid = Api.NewUser(_service, admin, userName, "Passw0rd!");
            // Clearing the hash and the IsFirstLogin flag puts the user in the state of one who
            // has never logged in.
            Api.MasterScalar(_service, "UPDATE AspNetUsers SET PasswordHash = NULL WHERE Id = @s", ("@s", sid));
            Api.MasterScalar(_service, "UPDATE MstUser SET IsFirstLogin = 0 WHERE Sid = @s", ("@s", sid));

            // Any other password is wrong; the default one is taken as the user's password (the licence still refuses the token).
            Assert.Equal("invalid_grant", Api.Refusal(_service, Api.Form(userName, "Passw0rd!")).error);
            // licenses_exceeded rather than invalid_grant shows that the default password was
            // accepted.
            Assert.Equal("licenses_exceeded", Api.Refusal(_service, Api.Form(userName, _service.AppSetting("DefaultFirstLoginPassword"))).error);
            // The accepted default password is now stored as a hash, so the next login is checked
            // against it.
            Assert.NotNull(Api.MasterScalar(_service, "SELECT PasswordHash FROM AspNetUsers WHERE Id = @s", ("@s", sid)) as string);
            Assert.True(Convert.ToBoolean(Api.MasterScalar(_service, "SELECT IsFirstLogin FROM MstUser WHERE Sid = @s", ("@s", sid))));
            // A second login with the same password is still accepted, now against the stored
            // hash.
            Assert.Equal("licenses_exceeded", Api.Refusal(_service, Api.Form(userName, _service.AppSetting("DefaultFirstLoginPassword"))).error);
        }
    }
}
