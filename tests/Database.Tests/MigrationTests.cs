using System;
using System.Linq;
using AppModel;
using AppUow.Master;
using Xunit;

namespace Database.Tests
{
    /// <summary>
    /// One stand-in and one set of databases for all test classes: the connection strings are read once per
    /// process, so a second SqlServerFixture would not reach its own stand-in.
    /// </summary>
    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }

    /// <summary>
    /// What the master seed leaves for the code that reads it: the built-in users with their roles, the client
    /// applications, the error messages and the settings that the login, the password reset and a new company read.
    /// </summary>
    [Collection("SqlServer")]
    public class MigrationTests
    {
        readonly SqlServerFixture fx;
        public MigrationTests(SqlServerFixture fx) { this.fx = fx; }

        [Fact]
        public void TheMasterSeedHoldsTheBuiltInUsersRolesClientsAndSettings()
        {
            fx.EnsureMaster();
            using (var master = new MasterDbContext())
            {
                Assert.Equal(new[] { "System", "admin" }, master.MstUsers.Select(p => p.UserName).ToList().OrderBy(p => p, StringComparer.Ordinal));
                Assert.Equal(new[] { "Auditor", "CompanyAdministrator", "DataExtractor", "SystemAdministrator", "User" },
                    master.MstRoles.Select(p => p.Name).ToList().OrderBy(p => p, StringComparer.Ordinal));
                var admin = master.MstUsers.Single(p => p.UserName == "admin");
                Assert.Equal(new[] { "SystemAdministrator", "User" },
                    master.MstUserRoles.Where(p => p.MstUserSid == admin.Sid).Select(p => p.MstRole.Name).ToList().OrderBy(p => p, StringComparer.Ordinal));
                Assert.Equal(new[] { "nordetraClient", "nordetraThinClient" }, master.MstClientApplications.Select(p => p.Id).ToList().OrderBy(p => p, StringComparer.Ordinal));
                Assert.Equal(40, master.MstErrorMessages.Count());
                // Read with First by the login, the password reset and the new-company save.
                foreach (var setting in new[] { MstSystemSettingsEnum.DatabaseIdentifier, MstSystemSettingsEnum.LicenseKey, MstSystemSettingsEnum.ShowPasswordPolicy,
                             MstSystemSettingsEnum.PasswordLifeInDays, MstSystemSettingsEnum.PasswordLength, MstSystemSettingsEnum.MaxLoginTriesId })
                    Assert.Single(master.MstSystemSettings.Where(p => p.Id == (long)setting && p.Name == setting.ToString()));
                Assert.Null(master.MstSystemSettings.Single(p => p.Id == (long)MstSystemSettingsEnum.LicenseKey).VariableValue);
            }
        }
    }
}
