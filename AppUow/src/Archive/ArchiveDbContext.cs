using AppModel.Archive;
using AppUow.Archive.Migrations;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace AppUow.Archive
{
	/// <summary>
	/// Archive context built on the Identity schema, with its own connection string and migrations
	/// configuration.
	/// </summary>
	public class ArchiveDbContext : IdentityDbContext
	{
		/// <summary>
		/// Uses the "ArchiveConnectionString" entry from configuration.
		/// </summary>
		public ArchiveDbContext()
			: base("ArchiveConnectionString")
		{
			this.Configuration.ProxyCreationEnabled = false;
			this.Configuration.LazyLoadingEnabled = false;
		}

		//This construct is just for retain compatibility with legacy code Where DbContext instance are construct with string parameter
		//When the time being this is only using for Unit Test only.
		public ArchiveDbContext(string constring)
			: base(constring)
		{
			this.Configuration.ProxyCreationEnabled = false;
			this.Configuration.LazyLoadingEnabled = false;
		}

		/// <summary>
		/// Factory that returns a new context; the caller owns and disposes it.
		/// </summary>
		public static ArchiveDbContext Create()
		{
			ArchiveDbContext context = new ArchiveDbContext();
			return context;
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);
			// The master's Identity user and role types belong to the master database only.
			modelBuilder.Ignore<AppModel.Master.ApplicationUser>();
			modelBuilder.Ignore<AppModel.Master.ApplicationRole>();
			// Table names match the entity class names, not their plural forms.
			modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

			// Any database opened through this context is migrated to the latest version by
			// ArchiveConfiguration.
			Database.SetInitializer(new MigrateDatabaseToLatestVersion<ArchiveDbContext, ArchiveConfiguration>());
			// configure EF

			this.Configuration.ProxyCreationEnabled = false;//To optimize retrieving performance
			// Related entities load only when asked for explicitly, since there are no proxies and
			// no lazy loading.
			this.Configuration.LazyLoadingEnabled = false;
		}

		public DbSet<AppModel.Archive.ComSystemSetting> ComSystemSettings { get; set; }
		public DbSet<AppModel.Archive.ComDocumentVersionBlob> ComDocumentVersionBlobs { get; set; }

	}
}
