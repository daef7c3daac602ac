using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Preferences OK with a company selected (client MaintainPreferences): one company save holds the changed date format
    /// (ComSystemSetting 2) and the user's task-reminder setting (a new ComUserSetting, a modified one on the next OK);
    /// reopening the preferences reads them through GetDateFormat and GetComUserSetting_ById.
    /// </summary>
    [Collection("WebService")]
    public class PreferencesTests
    {
        private readonly WebService _service;

        public PreferencesTests(WebService service) { _service = service; }

        [Fact]
        public void OkStoresTheDateFormatAndTheReminderChoice()
        {
            var admin = Api.Admin(_service);
            var company = Api.Company(_service).id;
            JToken Get(string action) => Api.Json(Api.Get(_service, "breeze/company/" + company + "/" + action, admin));
            var sid = (string)Get("GetAllComUsers").Single(u => (string)u["UserName"] == "admin")["Sid"];
            Dictionary<string, object> DateFormat(string format) => Api.Entity("ComSystemSetting:#AppModel.Company", "Modified", new Dictionary<string, object>
            {
                ["Id"] = 2, ["Name"] = "DateFormat", ["VariableValue"] = format, ["AutoTimeStamp"] = Get("GetAllComSystemSettings").Single(s => (long)s["Id"] == 2)["AutoTimeStamp"]
            });
            Dictionary<string, object> Reminder(string state, object id, string value, object stamp) => Api.Entity("ComUserSetting:#AppModel.Company", state, new Dictionary<string, object>
            {
                ["Id"] = id, ["ComUserSid"] = sid, ["Name"] = "NotificationForTaskReminder", ["VariableValue"] = value, ["AutoTimeStamp"] = stamp
            }, "Id");

            // First OK: the user has no setting row yet, so the client adds one.
            Api.Json(Api.Save(_service, admin, "company/" + company, DateFormat("dd-MM-yyyy"), Reminder("Added", -1, "0", new byte[4])));
            Assert.Equal("dd-MM-yyyy", (string)Get("GetDateFormat").Single());
            var setting = Get("GetComUserSetting_ById?comUserSid=" + sid).Single();
            Assert.Equal("0", (string)setting["VariableValue"]);

            // Next OK changes the row read back (and sets the company's date format back).
            Api.Json(Api.Save(_service, admin, "company/" + company, DateFormat("yyyyMMdd"), Reminder("Modified", setting["Id"], "1", setting["AutoTimeStamp"])));
            Assert.Equal("yyyyMMdd", (string)Get("GetDateFormat").Single());
            Assert.Equal("1", (string)Get("GetComUserSetting_ById?comUserSid=" + sid).Single()["VariableValue"]);

            // Another user is not handed them.
            var system = Api.AccessToken(_service, Api.Form("System", _service.AppSetting("SystemUserInitialPassword")));
            Assert.Empty(Api.Json(Api.Get(_service, "breeze/company/" + company + "/GetComUserSetting_ById?comUserSid=" + sid, system)));
        }
    }
}
