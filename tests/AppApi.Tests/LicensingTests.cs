using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// Licence figures (api/licensing, breeze/master/0/GetComputerSignature, GetEligibleNumberOfUsers,
    /// GetAvailableLicesesForUsers, GetUnusedLicenseCount): the licensed count is read from the stored licence setting
    /// (MstSystemSetting 3), valid only when it decrypts with this machine's signature.
    /// </summary>
    [Collection("WebService")]
    public class LicensingTests
    {
        private readonly WebService _service;

        public LicensingTests(WebService service) { _service = service; }

        private string Figure(string action, string token) => (string)((JArray)Api.Json(Api.Get(_service, "breeze/master/0/" + action, token))).Single();

        [Fact]
        public void TheFiguresComeFromTheStoredSettingAndTheActiveUsers()
        {
            var admin = Api.Admin(_service);
            Api.NewUser(_service, admin, Api.Unique("lic"), "Passw0rd!");

            var signature = (string)Api.Json(Api.Get(_service, "api/licensing", null));
            Assert.Matches("^[0-9A-F]{32}$", signature);
            Assert.Equal(signature, Figure("GetComputerSignature", admin));

            int used = Convert.ToInt32(Api.MasterScalar(_service, "SELECT COUNT(*) FROM MstUser WHERE RecordState = 1 AND IsBuiltIn = 0"));
            Assert.True(used > 0);
            Assert.Equal(used.ToString(), Figure("GetAvailableLicesesForUsers", admin));

            // No licence has been stored: nothing is licensed and every active user is over the count.
            var stored = Api.MasterScalar(_service, "SELECT VariableValue FROM MstSystemSetting WHERE Id = 3");
            Assert.True(stored is DBNull || (string)stored == "");
            Assert.Equal("0", Figure("GetEligibleNumberOfUsers", admin));
            Assert.Equal((-used).ToString(), Figure("GetUnusedLicenseCount", admin));

            // A value that was not issued for this machine counts as no licence; the master save refuses to store it.
            var value = "not a licence of this machine";
            var save = Api.Save(_service, admin, "master/0", Api.Entity("MstSystemSetting:#AppModel.Master", "Modified", new Dictionary<string, object>
            {
                ["Id"] = 3, ["Name"] = "LicenseKey", ["VariableValue"] = value
            }));
            Api.Json(save);
            Assert.Equal(stored, Api.MasterScalar(_service, "SELECT VariableValue FROM MstSystemSetting WHERE Id = 3"));
            try
            {
                Api.MasterScalar(_service, "UPDATE MstSystemSetting SET VariableValue = @v WHERE Id = 3", ("@v", value));
                Assert.Equal("0", Figure("GetEligibleNumberOfUsers", admin));
                Assert.Equal((-used).ToString(), Figure("GetUnusedLicenseCount", admin));
            }
            finally
            {
                Api.MasterScalar(_service, "UPDATE MstSystemSetting SET VariableValue = @v WHERE Id = 3", ("@v", stored is DBNull ? null : stored));
            }
        }
    }
}
