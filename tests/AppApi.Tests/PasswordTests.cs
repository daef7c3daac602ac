/*
 * Checks the password policy endpoints and a reset against the master settings, with
 * ShowPasswordPolicy switched on through a master save for the test and set back afterwards by a
 * direct SQL update, so the setting is restored even when an assertion fails. Each password is
 * built from the policy length the endpoint reports, so the checks hold for any configured length
 * of at least two.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Password policy and reset: api/resetpassword/0/GetPasswordPolicyLength, api/mstsettings/0/GetShowPasswordPolicy
    /// and api/resetpassword/0/ResetPassword, with the policy switched on through the master save of its setting.
    /// </summary>
    [Collection("WebService")]
    public class PasswordTests
    {
        /// <summary>
        /// The collection fixture; every request and query goes through it.
        /// </summary>
        private readonly WebService _service;

        public PasswordTests(WebService service) { _service = service; }

        /// <summary>
        /// Reads a master setting by name straight from the database; a missing name gives null.
        /// </summary>
        private string Setting(string name) => (string)Api.MasterScalar(_service, "SELECT VariableValue FROM MstSystemSetting WHERE Name = @n", ("@n", name));

        /// <summary>
        /// The confirmation defaults to the password; the endpoint's answer is a JSON string such
        /// as Success or an Error: message.
        /// </summary>
        private string Reset(string token, string userName, string password, string confirm = null) =>
            (string)Api.Json(Api.Post(_service, "api/resetpassword/0/ResetPassword", token, new { UserName = userName, Password = password, ConfirmPassword = confirm ?? password }));

        [Fact]
        public void TheResetFollowsThePolicyAndSetsThePassword()
        {
            var admin = Api.Admin(_service);
            var company = Api.Company(_service);
            var length = (int)Api.Json(Api.Get(_service, "api/resetpassword/0/GetPasswordPolicyLength", admin));
            Assert.Equal(Setting("PasswordLength"), length.ToString());
            // At least two, so the too-short password below has at least one character.
            Assert.True(length >= 2);

            var shown = Setting("ShowPasswordPolicy");
            Assert.Equal(shown, ((int)Api.Json(Api.Get(_service, "api/mstsettings/0/GetShowPasswordPolicy", admin))).ToString());
            // The row's current AutoTimeStamp is read from the database and sent with the modified
            // setting.
            Api.Json(Api.Save(_service, admin, "master/0", Api.Entity("MstSystemSetting:#AppModel.Master", "Modified", new Dictionary<string, object>
            {
                ["Id"] = 4, ["Name"] = "ShowPasswordPolicy", ["VariableValue"] = "1",
                ["AutoTimeStamp"] = Api.MasterScalar(_service, "SELECT AutoTimeStamp FROM MstSystemSetting WHERE Id = 4")
            })));
            try
            {
                Assert.Equal(1, (int)Api.Json(Api.Get(_service, "api/mstsettings/0/GetShowPasswordPolicy", admin)));

                var userName = Api.Unique("pw");
                // The first password already exceeds the policy length, so creating the user does
                // not depend on it.
                var sid = Api.NewUser(_service, admin, userName, "Passw0rd!" + new string('x', length));
                var password = "N3w!pass" + new string('y', length);
                Assert.Equal("Error: password_mismatch", Reset(admin, userName, password, password + "?"));
                // Example for a length of 6: "Aa1!" padded with z to 5 characters gives "Aa1!z",
                // one below the policy, answered password_length.
                Assert.Equal("Error: password_length", Reset(admin, userName, "Aa1!".PadRight(length - 1, 'z').Substring(0, length - 1)));
                // Long enough but without a symbol, so only the policy rule can refuse it.
                Assert.Equal("Error: password_policy", Reset(admin, userName, "NoSymbol1" + new string('z', length)));

                Assert.Equal("Success", Reset(admin, userName, password));
                // A successful reset clears IsFirstLogin and stamps PasswordResetDate.
                Assert.False(Convert.ToBoolean(Api.MasterScalar(_service, "SELECT IsFirstLogin FROM MstUser WHERE Sid = @s", ("@s", sid))));
                Assert.NotNull(Api.MasterScalar(_service, "SELECT PasswordResetDate FROM MstUser WHERE Sid = @s", ("@s", sid)) as DateTime?);
                // The old password is wrong now; the new one is right (the token itself needs a licence).
                Assert.Equal("invalid_grant", Api.Refusal(_service, Api.Form(userName, "Passw0rd!" + new string('x', length))).error);
                Assert.Equal("licenses_exceeded", Api.Refusal(_service, Api.Form(userName, password)).error);

                using (var db = Api.Open(_service, company.database))
                    Assert.Equal(1, Convert.ToInt32(Api.Scalar(db, "SELECT COUNT(*) FROM ComAuditEntry WHERE ComActivityTypeId = 15 AND ActorSid = @s", ("@s", sid))));
            }
            finally
            {
                // Puts back the value read before the test, whatever it was.
                Api.MasterScalar(_service, "UPDATE MstSystemSetting SET VariableValue = @v WHERE Name = 'ShowPasswordPolicy'", ("@v", shown));
            }
        }
    }
}
