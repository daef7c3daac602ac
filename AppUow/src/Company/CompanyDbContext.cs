/*
 * Entity Framework 6 context for a company database, built on ASP.NET Identity's IdentityDbContext
 * so the Identity tables sit beside the company entities. The constructors choose the connection:
 * either the CompanyConnectionString config entry, or a string passed in, which is how
 * ConnectionTools hands over the connection it builds. Both constructors turn off proxy creation
 * and lazy loading. OnModelCreating shapes the model: Identity mapping from the base, master-only
 * user and role types ignored, singular table names, and cascade delete off except for folder
 * attributes. It also registers migration to the latest CompanyConfiguration version. The DbSet
 * and table-valued function properties are the entry points through which callers reach the
 * company tables.
 */
using System;
using AppUow.Helpers;
namespace AppUow.Company
{
    /// <summary>
    /// Inheriting IdentityDbContext brings the Identity users, roles, claims and logins into this
    /// company model and schema.
    /// </summary>
    public class CompanyDbContext : Microsoft.AspNet.Identity.EntityFramework.IdentityDbContext
    {
        /// <summary>
        /// EF treats the string as a config connection string name, so the app config must hold a
        /// CompanyConnectionString entry or the first query fails.
        /// </summary>
        public CompanyDbContext() : this("CompanyConnectionString")
        {
        }

        /// <summary>
        /// The argument may be a config name or a full connection string.
        /// ConnectionTools.CreateDatabase passes the full string it built for the newly created
        /// catalog.
        /// </summary>
        public CompanyDbContext(string constring) : base(constring)
        {
            // With proxies and lazy loading off, entities are plain objects. A navigation property
            // such as ComFolder.ComFolderAttributes stays unloaded unless the query uses Include
            // or the caller loads it explicitly.
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = false;
        }

        /// <summary>
        /// Factory with the same result as the parameterless constructor; the caller owns the
        /// returned context and must dispose it.
        /// </summary>
        public static CompanyDbContext Create()
        {
            CompanyDbContext userDbContext = new CompanyDbContext();
            return userDbContext;
        }

        /// <summary>
        /// EF builds and caches the model once per context type, so these settings apply to every
        /// instance regardless of the connection string it was given.
        /// </summary>
        protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
        {
            // Maps ComFolder.IdPath to a non-Unicode column (varchar rather than nvarchar on SQL
            // Server), so characters outside the column's code page are not stored faithfully.
            modelBuilder.Entity<AppModel.Company.ComFolder>()
               .Property(p => p.IdPath).IsUnicode(false);
            // Calling the base first lets IdentityDbContext map its Identity entities before the
            // ignores and convention removals below run.
            base.OnModelCreating(modelBuilder);
            // The master's Identity user and role types share the model assembly and derive from
            // the Identity types mapped here; they belong to the master database only.
            modelBuilder.Ignore<AppModel.Master.ApplicationUser>();
            modelBuilder.Ignore<AppModel.Master.ApplicationRole>();
            // Without pluralizing, each table takes its entity class name, e.g. ComFolder rather
            // than ComFolders, unless the entity maps its own name.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            // With both cascade conventions removed, deleting a principal row whose required
            // dependents still exist fails with a foreign key error. The dependents have to be
            // deleted first, unless a relationship enables cascade as ComFolderAttribute does
            // below.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.ManyToManyCascadeDeleteConvention>();
            // Registers an initializer for this context type that applies pending
            // CompanyConfiguration migrations when EF initializes the database.
            System.Data.Entity.Database.SetInitializer(new System.Data.Entity.MigrateDatabaseToLatestVersion<CompanyDbContext, Migrations.CompanyConfiguration>());
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = false;

            // Re-enables cascade for this one required relationship. Deleting a ComFolder removes
            // its ComFolderAttribute rows in the database, and tracked attributes in the context
            // are deleted with it.
            modelBuilder.Entity<AppModel.Company.ComFolderAttribute>()
            .HasRequired(ft => ft.ComFolder)
            .WithMany(ft => ft.ComFolderAttributes)
            .WillCascadeOnDelete(true);
        }

        /// <summary>
        /// The Name attribute ties this property to the database function
        /// fnComDocumentNameFreeTextSearch; ReturnTypes declares IdClass as its row type. Its
        /// arguments come from a ComNameFreeTextSearchParams instance.
        /// </summary>
        [Helpers.CodeFunctionAttributes.Name("fnComDocumentNameFreeTextSearch")]
        [Helpers.CodeFunctionAttributes.ReturnTypes(new Type[] { typeof(AppModel.Company.IdClass) })]
        public TableValueFunction<ComNameFreeTextSearchParams> ComDocumentNameFreeTextSearch
        { get; set; }

        /// <summary>
        /// Same parameter type and IdClass row type as ComDocumentNameFreeTextSearch, but bound to
        /// fnComFolderNameFreeTextSearch.
        /// </summary>
        [Helpers.CodeFunctionAttributes.Name("fnComFolderNameFreeTextSearch")]
        [Helpers.CodeFunctionAttributes.ReturnTypes(new Type[] { typeof(AppModel.Company.IdClass) })]
        public TableValueFunction<ComNameFreeTextSearchParams> ComFolderNameFreeTextSearch
        { get; set; }

        /// <summary>
        /// Each DbSet exposes one entity type for querying and change tracking; no DbSet here
        /// carries extra mapping.
        /// </summary>
        public System.Data.Entity.DbSet<AppModel.Company.ComSolutionVersion> ComSolutionVersions
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComExecutable> ComExecutables { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComExecutableVersion> ComExecutableVersions
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComSolutionVersionComponent> ComSolutionVersionComponents
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComArchiveDatabase> ComArchiveDatabases
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComSystemSetting> ComSystemSettings
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComUserSetting> ComUserSettings
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComRole> ComRoles
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComUser> ComUsers
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComUserRole> ComUserRoles
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderRole> ComFolderRoles
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderPermission> ComFolderPermissions
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderOperation> ComFolderOperations
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderRoleOperation> ComFolderRoleOperations
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComGroup> ComGroups
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComUserGroup> ComUserGroups
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComActivityType> ComActivityTypes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComAuditEntry> ComAuditEntries
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTemplateFolder> ComTemplateFolders
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComIcon> ComIcons
        { get; set; }

        /// <summary>
        /// ComFolder rows hold the IdPath column mapped as non-Unicode above, and they are the
        /// principal of the cascading ComFolderAttribute relationship.
        /// </summary>
        public System.Data.Entity.DbSet<AppModel.Company.ComFolder> ComFolders
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderLine> ComFolderLines
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFavourite> ComFavourites
        { get; set; }

        /// <summary>
        /// Live, archived and deleted folders are separate entity types with separate sets, as are
        /// documents at 174, 189 and 192 and tasks at 177 to 186.
        /// </summary>
        public System.Data.Entity.DbSet<AppModel.Company.ComFolderLive> ComFoldersLive
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderArchived> ComFoldersArchived
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderDeleted> ComFoldersDeleted
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentLive> ComDocumentsLive
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskOpen> ComTasksOpen
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskClosed> ComTasksClosed
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskPublic> ComTasksPublic
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskPrivate> ComTasksPrivate
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentArchived> ComDocumentsArchived
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentDeleted> ComDocumentsDeleted
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComNote> ComNotes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComUserFolderRole> ComUserFolderRoles
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComGroupFolderRole> ComGroupFolderRoles
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComAtomicDataType> ComAtomicDataTypes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComExternalApplicationRootFolder> ComExternalApplicationRootFolders
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComExternalApplication> ComExternalApplications
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComExternalApplicationFeature> ComExternalApplicationFeatures
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocument> ComDocuments
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentClass> ComDocumentClasses
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderCategory> ComFolderCategories
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentExtension> ComDocumentExtensions
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentVersion> ComDocumentVersions
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentVersionBlob> ComDocumentVersionBlobs
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComAttribute> ComAttributes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentClassAttribute> ComDocumentClassAttributes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderCategoryAttribute> ComFolderCategoryAttributes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentAttribute> ComDocumentAttributes
        { get; set; }

        /// <summary>
        /// The only set whose rows are removed by the database when their parent ComFolder is
        /// deleted.
        /// </summary>
        public System.Data.Entity.DbSet<AppModel.Company.ComFolderAttribute> ComFolderAttributes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskNote> ComTaskNotes
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskNoteMemo> ComTaskNoteMemos
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskNoteDocument> ComTaskNoteDocuments
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskHistoryEntry> ComTaskHistoryEntries
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskParticipant> ComTaskParticipants
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComNotification> ComNotifications
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTask> ComTasks
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComSimpleDocument> ComSimpleDocuments
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComTaskDocument> ComTaskDocuments
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComNotificationParticipant> ComNotificationParticipants
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComReminder> ComReminders
        { get; set; }

        public System.Data.Entity.DbSet<AppModel.Company.ComFolderDeletionPoint> ComFolderDeletionPoints
        { get; set; }

        /// <summary>
        /// Like ComFolderDeletionPoints, this set gets only default conventions, so removing a
        /// referenced row follows the no-cascade rule above.
        /// </summary>
        public System.Data.Entity.DbSet<AppModel.Company.ComDocumentDeletionPoint> ComDocumentDeletionPoints
        { get; set; }

    }

}
