/*
 * Brings a company database up to date after migrations have run. It adds any missing ComDocument
 * and ComFolder columns and indexes through raw SQL checks against sys.columns and sys.indexes. It
 * then deletes external folder category attributes, copies built-in roles and users from the
 * master database, and calls a chain of seeding helpers. The order matters: the Tag attribute
 * lookup needs attributes seeded first, and folder seeding needs the Sid of the built-in System
 * user, which exists only after users are copied. The default-attribute step runs once per
 * database, guarded by a system-setting row.
 */
using System;
using System.Data;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using AppModel;
using AppModel.Master;
using AppModel.Company;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Transactions;
using Z.EntityFramework.Plus;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        /// <summary>
        /// Copies each master user with isbuiltin = 1 into ComUsers unless a user with the same
        /// UserName already exists there. Existing users are skipped, not updated, and one
        /// SaveChanges at the end commits all additions.
        /// </summary>
        public void SeedBuiltInUsers(CompanyDbContext context)
        {
            #region SeedBuitinUsers using Sql command
            List<MstUser> listUsers = null;

            DataTable dataset = new DataTable();
            // Suppress runs the master read outside any ambient transaction, so this separate
            // connection is not enlisted with the company database work.
            using (TransactionScope masterTransaction = new TransactionScope(TransactionScopeOption.Suppress))
            {

                // If the MasterConnectionString entry is absent, the indexer returns null and this
                // line throws.
                string connectionString = ConfigurationManager.ConnectionStrings["MasterConnectionString"].ConnectionString;
                using (SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    SqlCommand cmd = null;
                    SqlDataAdapter da = null;
                    try
                    {
                        sqlConnection.Open();
                        // The loop below reads UserName, Sid, FullName, IsBuiltIn and Email from
                        // each row by column name.
                        cmd = new SqlCommand("select * from mstuser where isbuiltin = 1", sqlConnection);
                        da = new SqlDataAdapter(cmd);
                        da.Fill(dataset);
                    }
                    finally
                    {
                        // The adapter and command are disposed even when Open or Fill throws; the
                        // connection itself is closed by its using block.
                        if (da != null)
                        {
                            da.Dispose();
                            da = null;
                        }
                        if (cmd != null)
                        {
                            cmd.Dispose();
                            cmd = null;
                        }
                    }
                }
            }

            for (int i = 0; i < dataset.Rows.Count; i++)
            {
                DataRow row = dataset.Rows[i];
                string userName;
                string sid;
                string fullName;
                bool isBuiltIn;
                string email = null;
                //This is NVARCHAR
                userName = (string)row["UserName"];
                // This queries the database, not pending Adds, so two master rows sharing a
                // UserName in one run would both be added.
                var userInDb = context.ComUsers.AsNoTracking().FirstOrDefault(p => p.UserName == userName);
                if (userInDb != null) { continue; }

                // These direct casts throw InvalidCastException on a DBNull value; only Email is
                // checked for null.
                sid = (string)row["Sid"];
                fullName = (string)row["FullName"];
                isBuiltIn = (bool)row["IsBuiltIn"];
                if (!row.IsNull("Email"))
                {
                    email = (string)row["Email"];
                }
                // Newly copied users always start in the Active record state.
                var user = new ComUser()
                {
                    Sid = sid,
                    UserName = userName,
                    FullName = fullName,
                    IsBuiltIn = isBuiltIn,
                    Email = email,
                    RecordState = (int)UserRecordStatesEnum.Active
                };
                context.ComUsers.Add(user);
            }

            context.SaveChanges();
            #endregion
        }

        /// <summary>
        /// Removes rows directly in the database through Z.EntityFramework.Plus batch deletes,
        /// without loading entities or needing SaveChanges.
        /// </summary>
        public void DeleteExternalFolderCategoryAttributes(CompanyDbContext context)
        {
            //Remove External and Mail folder category attributes

            //Remove folder attributes category which category is external
            IQueryable<ComFolderCategoryAttribute> folderAttributeCategoryExternal = context.ComFolderCategoryAttributes.Where(x => x.ComFolderCategory.ComExternalApplicationCd != null);

            // Deletes every folder category attribute whose category has a non-null
            // ComExternalApplicationCd.
            folderAttributeCategoryExternal.Delete();

            //Remove External Application Feature
            IQueryable<ComExternalApplicationFeature> externalFeatures = context.ComExternalApplicationFeatures.Where(x => x.Id < 7);
            // Feature rows with Id below 7 are deleted at once; Seed calls
            // SeedExternalApplicationFeatures later, after this method.
            externalFeatures.Delete();
        }

        /// <summary>
        /// Copies every master MstRole row into ComRoles, matching on Name. A role whose Name
        /// already exists has its Sid overwritten; other names are inserted.
        /// </summary>
        public void SeedBuiltInRoles(CompanyDbContext context)
        {
            List<MstUser> listUsers = null;

            DataTable dataset = new DataTable();
            using (TransactionScope masterTransaction = new TransactionScope(TransactionScopeOption.Suppress))
            {

                var connectionString = ConfigurationManager.ConnectionStrings["MasterConnectionString"].ConnectionString;
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    SqlCommand cmd = null;
                    SqlDataAdapter da = null;
                    try
                    {
                        sqlConnection.Open();
                        cmd = new SqlCommand("select * from MstRole", sqlConnection);
                        da = new SqlDataAdapter(cmd);
                        da.Fill(dataset);
                    }
                    finally
                    {
                        if (da != null)
                        {
                            da.Dispose();
                            da = null;
                        }
                        if (cmd != null)
                        {
                            cmd.Dispose();
                            cmd = null;
                        }
                    }
                }
            }
            for (int i = 0; i < dataset.Rows.Count; i++)
            {
                DataRow row = dataset.Rows[i];
                string sid;
                string name;

                sid = (string)row["Sid"];
                name = (string)row["Name"];

                var role = new ComRole()
                {
                    Sid = sid,
                    Name = name
                };
                // AddOrUpdate keys on Name: with a master row (Sid "S1", Name "Admin") and an
                // existing Admin role holding Sid "S0", the stored Sid becomes "S1".
                context.ComRoles.AddOrUpdate(p => p.Name, role);
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Gives every folder category that lacks the Tag attribute a built-in, multi-valued,
        /// optional Tag link.
        /// </summary>
        public void SeedTagAttributeForFolderCategory(CompanyDbContext context)
        {
            // First throws InvalidOperationException when no attribute is named "Tag", so
            // SeedAttirbutes must run before this method.
            long tagAttributeId = context.ComAttributes.AsNoTracking().First(q => q.Name == "Tag").Id;


            //Get Id of tag attribute

            //Get list of Id of folder category which have tag attribute
            var existTagInCategory = context.ComFolderCategoryAttributes.Where(q => q.ComAttributeId == tagAttributeId).Select(a => a.ComFolderCategoryId).ToList();

            //Find folder categories with don't have tag attribute
            var folderCategoriesNotHaveTag = context.ComFolderCategories.AsNoTracking().Where(e => !existTagInCategory.Contains(e.Id)).Select(x => x);

            // The Contains over the in-memory id list becomes an SQL IN clause with one value per
            // category that already has the tag.
            var listCategoriesNotHaveTag = folderCategoriesNotHaveTag.ToList();

            foreach (var ent in listCategoriesNotHaveTag)
            {
                var folderCategoryAttribute = new ComFolderCategoryAttribute
                {
                    ComFolderCategoryId = ent.Id,
                    ComAttributeId = tagAttributeId,
                    IsMultiValued = true,
                    IsMandatory = false,
                    IsBuiltIn = true,
                    IsValueAutoManaged = false
                };
                // Keying on the category and attribute pair means a second run updates the same
                // row instead of inserting a duplicate.
                context.ComFolderCategoryAttributes.AddOrUpdate(p => new { p.ComFolderCategoryId, p.ComAttributeId }, folderCategoryAttribute);
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Runs after migrations are applied. Each schema step checks before it alters the schema,
        /// so repeated runs change nothing that already exists.
        /// </summary>
        protected override void Seed(CompanyDbContext context)
        {
            try
            {
                #region Create UploadedBy, UploadedDatetime columns in ComDocument and index for UploadedDatetime if it not exist

                // count(1) is 0 when the column is missing and 1 when it exists; it is unboxed as
                // int below.
                var sqlText = "select count(1) as [Count] from sys.columns where [object_id] = object_id('ComDocument') and [name] = 'UploadedBy'";

                object hitLimitQuota = context.Database.ExecuteScalar(sqlText);

                if ((int)hitLimitQuota == 0)
                {
                    // The column is added as nullable with no default, so existing rows get NULL.
                    sqlText = "alter table [ComDocument] add [UploadedBy] nvarchar(255)";
                    context.Database.ExecuteSqlCommand(sqlText);
                }

                sqlText = "select count(1) as [Count] from sys.columns where [object_id] = object_id('ComDocument') and [name] = 'UploadedDatetime'";
                hitLimitQuota = context.Database.ExecuteScalar(sqlText);
                if ((int)hitLimitQuota == 0)
                {
                    sqlText = "alter table [ComDocument] add [UploadedDatetime] DateTimeOffset(7)";
                    context.Database.ExecuteSqlCommand(sqlText);
                }

                //Create index for UploadedDatetime
                sqlText = " SELECT  count(1) as [Count]  FROM sys.indexes WHERE name = 'IX_ComDocument_UploadedDatetime' AND object_id = OBJECT_ID('ComDocument')";
                // The index is looked up by its name on ComDocument; an index with another name on
                // the same column does not count.
                hitLimitQuota = context.Database.ExecuteScalar(sqlText);
                if ((int)hitLimitQuota == 0)
                {
                    // CREATE INDEX without a type creates a nonclustered index.
                    sqlText = " CREATE INDEX IX_ComDocument_UploadedDatetime  ON dbo.ComDocument(UploadedDatetime);";
                    context.Database.ExecuteSqlCommand(sqlText);
                }
                #endregion

                #region Create DocumentSize: size of document

                sqlText = "select count(1) as [Count] from sys.columns where [object_id] = object_id('ComDocument') and [name] = 'DocumentSize'";

                hitLimitQuota = context.Database.ExecuteScalar(sqlText);

                if ((int)hitLimitQuota == 0)
                {
                    // The document size is stored as bigint, so sizes beyond the int range fit.
                    sqlText = "alter table [ComDocument] add [DocumentSize] bigint";
                    context.Database.ExecuteSqlCommand(sqlText);
                }
                #endregion

                #region Create column CreatedBy, CreateDatetime in ComFolder
                // These steps repeat the check-then-alter pattern for the ComFolder audit columns.
                sqlText = "select count(1) as [Count] from sys.columns where [object_id] = object_id('ComFolder') and [name] = 'CreatedBy'";

                hitLimitQuota = context.Database.ExecuteScalar(sqlText);

                if ((int)hitLimitQuota == 0)
                {
                    sqlText = "alter table [ComFolder] add [CreatedBy] nvarchar(255)";
                    context.Database.ExecuteSqlCommand(sqlText);
                }

                sqlText = "select count(1) as [Count] from sys.columns where [object_id] = object_id('ComFolder') and [name] = 'CreatedDatetime'";
                hitLimitQuota = context.Database.ExecuteScalar(sqlText);
                if ((int)hitLimitQuota == 0)
                {
                    sqlText = "alter table [ComFolder] add [CreatedDatetime] DateTimeOffset(7)";
                    context.Database.ExecuteSqlCommand(sqlText);
                }

                //Create index for CreatedDatetime
                sqlText = " SELECT  count(1) as [Count]  FROM sys.indexes WHERE name = 'IX_ComFolder_CreatedDatetime' AND object_id = OBJECT_ID('ComFolder')";
                hitLimitQuota = context.Database.ExecuteScalar(sqlText);
                if ((int)hitLimitQuota == 0)
                {
                    // Created only after CreatedDatetime is ensured above, since the index needs
                    // that column.
                    sqlText = " CREATE INDEX IX_ComFolder_CreatedDatetime  ON dbo.ComFolder(CreatedDatetime);";
                    context.Database.ExecuteSqlCommand(sqlText);
                }
                #endregion

                //Delete For Deleting External Folder Category Attributes
                DeleteExternalFolderCategoryAttributes(context);

                // Roles are seeded before users, and users must exist before the System user is
                // queried.
                SeedBuiltInRoles(context);

                SeedBuiltInUsers(context);
                // First throws if the master database holds no built-in user named "System", which
                // stops the whole seed.
                var sysUser = context.ComUsers.AsNoTracking().First(p => p.IsBuiltIn == true && p.UserName == "System");

                SeedDocumentExtensions(context);
                SeedSystemSettings(context);

                SeedAtomicDataTypes(context);
                SeedActivityTypes(context);
                SeedIcons(context);

                SeedExternalApplications(context);
                SeedExternalApplicationFeatures(context);

                // The following helpers run in sequence on the same context; later ones depend on
                // data from earlier ones, such as attributes before the Tag step and categories
                // before folders.
                SeedAttirbutes(context);
                SeedFolderPermissions(context);
                SeedFolderOperations(context);
                SeedFolderRoles(context);
                SeedFolderCategories(context);
                SeedTagAttributeForFolderCategory(context);
                SeedDocumentClasses(context);
                // The System user's Sid is passed to both folder seeding steps.
                SeedFolders(sysUser.Sid, context);
                SeedFolders2(sysUser.Sid, context);
                SeedRemoveFolderRoles(context);
                SeedRemoveFolderPermissions(context);

                SeedFolderLines(context);
                // A setting row with this enum Id marks the default-attribute step as done;
                // without it, the step runs and then writes the marker.
                var upgradeIsDone = context.ComSystemSettings.AsNoTracking().FirstOrDefault(p => p.Id == (Int64)ComSystemSettingsEnum.UpgradeWindowFileServiceToV2_0) != null;
                if (upgradeIsDone == false)
                {
                    SeedDefaultAttributes(context);
                    // Mark that this step is already done for the current database
                    var item = new ComSystemSetting
                    {
                        Id = (long)ComSystemSettingsEnum.UpgradeWindowFileServiceToV2_0,
                        Name = ComSystemSettingsEnum.UpgradeWindowFileServiceToV2_0.ToString(),
                        VariableValue = null
                    };
                    // The marker is upserted by Name, while the guard above looks it up by Id;
                    // both come from the same enum member.
                    context.ComSystemSettings.AddOrUpdate(p => p.Name, item);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown with its stack trace kept,
                // so the migration still fails.
                Console.WriteLine(ex);
                throw;
            }
        }


    }
}
