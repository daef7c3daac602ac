using System.Configuration;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using AppModel;
using AppUow.Archive;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Master;
using Xunit;

namespace Database.Tests
{
    /// <summary>
    /// Creates the master, a company and an archive database the way the web service does, on the
    /// SQL Server stand-in.
    /// </summary>
    [Collection("SqlServer")]
    public class DatabaseCreationTests
    {
        readonly SqlServerFixture fx;
        public DatabaseCreationTests(SqlServerFixture fx) { this.fx = fx; }

        [Fact]
        public void MasterDatabaseIsMigratedAndSeeded()
        {
            fx.EnsureMaster();
            using (var context = new MasterDbContext(fx.ConnectionString("Master")))
            {
                Assert.True(context.Database.CompatibleWithModel(true));
                Assert.Contains(context.MstUsers.ToList(), u => u.UserName == "admin");
            }
            Assert.Empty(new DbMigrator(SqlServerFixture.MasterConfiguration(fx.ConnectionString("Master"))).GetPendingMigrations());
        }

        [Fact]
        public void CompanyAndArchiveDatabasesAreCreatedSeededAndUsedByTheRepository()
        {
            // A company's seed copies the master's users and roles, so the master comes first.
            fx.EnsureMaster();
            // The web service creates a company inside the admin's request; the seed's audit entries read that user.
            // (Mono's System.Web swaps in the web configuration system on first use; outside a web
            // host the test keeps the application's own configuration.)
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            var ownConfig = configSystem.GetValue(null);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null))
            {
                User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "admin-sid"), new Claim(ClaimTypes.Name, "admin") }, "Bearer"))
            };
            configSystem.SetValue(null, ownConfig);
            var catalog = "DmsCompany_" + fx.Run;
            using (var context = new CompanyDbContext())
            {
                context.CreateDatabase(catalog, "", "", "", false, "CompanyConnectionString");
                Assert.True(context.Database.CompatibleWithModel(true));
                Assert.Contains(context.ComSystemSettings.ToList(), p => p.Id == (int)ComSystemSettingsEnum.DateFormat);
                Assert.Contains(context.ComSystemSettings.ToList(), p => p.Id == (int)ComSystemSettingsEnum.OptimizeFolderDocument);
                // The RC claim location is stored under its own name, not the FT one.
                Assert.Equal("RcClaimLocation", context.ComExternalApplicationFeatures.Single(p => p.Id == (long)ComExternalApplicationFeaturesEnum.RcClaimLocation).Name);
            }

            var archive = "DmsArchive_" + fx.Run;
            using (var context = new ArchiveDbContext())
            {
                ConnectionTools.CreateDatabase(context, archive, "", "", "", false, "ArchiveConnectionString");
                Assert.True(context.Database.CompatibleWithModel(true));
            }

            var repository = new CompanyRepository();
            repository.SetDatabase(catalog);
            var roots = repository.Context.ComFolders.Where(f => f.ParentFolderId == null || f.ParentFolderId == 0).OrderBy(f => f.Id).ToList();
            Assert.Equal(new[] { 0L, 1L }, roots.Select(f => f.Id));
            var system = repository.Context.ComUsers.First(u => u.UserName == "System");
            CompanyRepository.AddAuditEntry(repository.Context.Database, ComActivityTypesEnum.CreatedFolder, system.Sid, system.UserName,
                auditObjectFolderId: roots[1].Id, auditObjectFolderName: roots[1].Name, value: "Reports");
            var entry = repository.Context.ComAuditEntries.OrderByDescending(e => e.Id).First();
            Assert.Equal((long)ComActivityTypesEnum.CreatedFolder, entry.ComActivityTypeId);
            Assert.Equal(roots[1].Id, entry.AuditObjectFolderId);
            Assert.Equal("'{veltevik-hyperlink/user/" + system.Sid + "/System}' created folder Reports", entry.Description);
            HttpContext.Current = null;
        }
    }
}
