using AppModel.Master;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace AppUow.Master
{
    /// <summary>
    /// Master database context: the ASP.NET Identity users and roles with their Mst* mirrors,
    /// companies, sessions, client applications and settings. Built like the company context:
    /// singular table names, no cascade deletes, no proxies or lazy loading.
    /// </summary>
    public class MasterDbContext : IdentityDbContext<ApplicationUser>
    {
        public MasterDbContext() : base("MasterConnectionString")
        {
        }

        public MasterDbContext(string constring) : base(constring)
        {
        }

        public static MasterDbContext Create()
        {
            return new MasterDbContext();
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Conventions.Remove<OneToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Remove<ManyToManyCascadeDeleteConvention>();
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<MasterDbContext, Migrations.MasterConfiguration>());
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = false;
        }

        /// <summary>The Identity users (IdentityDbContext.Users); EF takes one set per type.</summary>
        public System.Linq.IQueryable<ApplicationUser> ApplicationUsers => Users;
        public DbSet<MstClientApplication> MstClientApplications { get; set; }
        public DbSet<MstCompany> MstCompanies { get; set; }
        public DbSet<MstErrorMessage> MstErrorMessages { get; set; }
        public DbSet<MstExtenalApplicationWindowsFolder> MstExtenalApplicationWindowsFolders { get; set; }
        public DbSet<MstGroup> MstGroups { get; set; }
        public DbSet<MstNativeWindowsFolder> MstNativeWindowsFolders { get; set; }
        public DbSet<MstRefreshToken> MstRefreshTokens { get; set; }
        public DbSet<MstRole> MstRoles { get; set; }
        public DbSet<MstSession> MstSessions { get; set; }
        public DbSet<MstSystemSetting> MstSystemSettings { get; set; }
        public DbSet<MstUserRole> MstUserRoles { get; set; }
        public DbSet<MstUser> MstUsers { get; set; }
    }
}
