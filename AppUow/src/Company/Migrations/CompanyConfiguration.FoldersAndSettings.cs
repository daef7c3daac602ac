/*
 * Seeds a company database with fixed reference rows: icons, the two top folders, system settings,
 * one document extension and the atomic data types, through partial methods of the Entity
 * Framework migrations configuration. Most rows are written with AddOrUpdate on a chosen key, or
 * only after a lookup finds none, so a second seed run updates or skips rows instead of
 * duplicating them. The two folders skip the change tracker and are inserted by raw SQL with
 * identity insert switched on, so they get the fixed ids 0 and 1. Order matters: the root folder's
 * ComIconId of 0 refers to an icon from SeedIcons, and the site folder names the root as its
 * parent. Both folders also need the SYSTEM FOLDER category and the System user to exist
 * beforehand.
 */
using AppModel;
using AppModel.Company;
using AppUow.Helpers;
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        /// <summary>
        /// Upserts icons keyed on Id: a row with a matching Id is overwritten with these values and
        /// any other is inserted, so edits to these literals reach existing databases on the next
        /// run. Ids 1 to 11 are the dual-state images, 12 to 14 are single-state images outside the
        /// library, and 15 upward have IsInLibrary set. Id 0 has no ImageSource and is the icon the
        /// virtual root folder uses.
        /// </summary>
        public void SeedIcons(CompanyDbContext context)
        {
            context.ComIcons.AddOrUpdate(p => p.Id,
                    new ComIcon() { Id = 0, IsInLibrary = false, IsDualState = false }
                    , new ComIcon() { Id = 1, IsInLibrary = false, IsDualState = true, ImageSource = "yellow.gif" }
                    , new ComIcon() { Id = 2, IsInLibrary = false, IsDualState = true, ImageSource = "red.gif" }
                    , new ComIcon() { Id = 3, IsInLibrary = false, IsDualState = true, ImageSource = "pink.gif" }
                    , new ComIcon() { Id = 4, IsInLibrary = false, IsDualState = true, ImageSource = "green.gif" }
                    , new ComIcon() { Id = 5, IsInLibrary = false, IsDualState = true, ImageSource = "gray.gif" }
                    , new ComIcon() { Id = 6, IsInLibrary = false, IsDualState = true, ImageSource = "blue.gif" }
                    , new ComIcon() { Id = 7, IsInLibrary = false, IsDualState = true, ImageSource = "black.gif" }
                    , new ComIcon() { Id = 8, IsInLibrary = false, IsDualState = true, ImageSource = "aqua.gif" }
                    , new ComIcon() { Id = 9, IsInLibrary = false, IsDualState = true, ImageSource = "orange.gif" }
                    , new ComIcon() { Id = 10, IsInLibrary = false, IsDualState = true, ImageSource = "purple.gif" }
                    , new ComIcon() { Id = 11, IsInLibrary = false, IsDualState = true, ImageSource = "brown.gif" }
                    , new ComIcon() { Id = 12, IsInLibrary = false, IsDualState = false, ImageSource = "nordetra.gif"}
                    , new ComIcon() { Id = 13, IsInLibrary = false, IsDualState = false, ImageSource = "site.gif" }
                    , new ComIcon() { Id = 14, IsInLibrary = false, IsDualState = false, ImageSource = "cabinet.gif" }
                    , new ComIcon() { Id = 15, IsInLibrary = true, IsDualState = false, ImageSource = "ManageDatasource_16x16.png" }
                    , new ComIcon() { Id = 16, IsInLibrary = true, IsDualState = false, ImageSource = "Database_16x16.png" }
                    , new ComIcon() { Id = 17, IsInLibrary = true, IsDualState = false, ImageSource = "TreeView_16x16.png" }
                    , new ComIcon() { Id = 18, IsInLibrary = true, IsDualState = false, ImageSource = "customer_16x16.png" }
                    , new ComIcon() { Id = 19, IsInLibrary = true, IsDualState = false, ImageSource = "BOResume_16x16.png" }
                    , new ComIcon() { Id = 20, IsInLibrary = true, IsDualState = false, ImageSource = "BOSale_16x16.png" }
                    , new ComIcon() { Id = 21, IsInLibrary = true, IsDualState = false, ImageSource = "Group2_16x16.png" }
                    , new ComIcon() { Id = 22, IsInLibrary = true, IsDualState = false, ImageSource = "DeleteDataSource_16x16.png" }
                    , new ComIcon() { Id = 24, IsInLibrary = true, IsDualState = false, ImageSource = "IconSetStars3_16x16.png" }
                    , new ComIcon() { Id = 23, IsInLibrary = true, IsDualState = false, ImageSource = "RichEditBookmark_16x16.png" }
                    , new ComIcon() { Id = 25, IsInLibrary = true, IsDualState = false, ImageSource = "BOFileAttachment_16x16.png" }
                    , new ComIcon() { Id = 26, IsInLibrary = true, IsDualState = false, ImageSource = "InsertTableColumnsToTheRight_16x16.png" }
                    , new ComIcon() { Id = 28, IsInLibrary = true, IsDualState = false, ImageSource = "Home_16x16.png" }
                    );
            // AddOrUpdate only stages the rows; this call writes them, so it has to run before
            // SeedFolders inserts a root that points at icon 0.
            context.SaveChanges();
        }



        /// <summary>
        /// Creates the virtual root and the site folder, each only if missing. The root is found by
        /// name and the site by folder kind, so once both exist a rerun does nothing but the final
        /// SaveChanges.
        /// </summary>
        public void SeedFolders(string sysUserSid, CompanyDbContext context)
        {

            var rootFolder = context.ComFolders.FirstOrDefault(p => p.Name == "VIRTUAL ROOT");
            if (rootFolder == null)
            {
                // The entity only carries the values for the SQL and helper calls below and is not
                // added to ComFolders here. First throws InvalidOperationException if no SYSTEM
                // FOLDER category exists yet.
                rootFolder = new AppModel.Company.ComFolder
                {
                    ObjectState = (int)ObjectStatesEnum.Live
                    ,
                    Id = 0
                    ,
                    Name = "VIRTUAL ROOT"
                    ,
                    FolderKind = (int)AppModel.FolderKindsEnum.VirtualRoot
                    ,
                    ComIconId = 0
                    ,
                    IdPath = "0\\"
                    ,
                    NamePath = "VIRTUAL ROOT\\"
                    ,
                    CreatedBy = "System"
                    ,
                    CreatedDatetime = DateTimeOffset.UtcNow
                    ,
                    ComFolderCategoryId = context.ComFolderCategories.First(p => p.Name == "SYSTEM FOLDER").Id
                    ,
                    Depth = 0
                    ,
                    HasNotes = false
                };

                // Numbers are interpolated into the SQL text, while the strings and the timestamp
                // go in as SqlParameters. ParentFolderId is not in the column list, so the root
                // gets that column's default, whereas the site insert below writes 0 there.
                var insertStatement = $@"INSERT INTO ComFolder (ObjectState, Id, Name, CreatedBy, FolderKind, ComIconId, IdPath, NamePath, ComFolderCategoryId, Depth, CreatedDatetime, HasNotes)
VALUES (0,{rootFolder.Id},@Name,@CreatedBy,{rootFolder.FolderKind},{rootFolder.ComIconId},@IdPath,@NamePath,{rootFolder.ComFolderCategoryId},{rootFolder.Depth}, @CreatedDatetime,0);";

                // SQL Server rejects an explicit value for an identity column unless
                // IDENTITY_INSERT is ON for that table, and only one table per session may have it
                // on, so the same batch switches it off again.
                string insertStatement2 = "SET IDENTITY_INSERT ComFolder ON; " + insertStatement + " SET IDENTITY_INSERT ComFolder OFF;";
                // ExecuteSqlCommand sends the batch straight to the database, outside the
                // context's change tracking.
                context.Database.ExecuteSqlCommand(insertStatement2
                        , new System.Data.SqlClient.SqlParameter("@CreatedDatetime", rootFolder.CreatedDatetime)
                        , new System.Data.SqlClient.SqlParameter("@Name", rootFolder.Name)
                        , new System.Data.SqlClient.SqlParameter("@CreatedBy", rootFolder.CreatedBy)
                        , new System.Data.SqlClient.SqlParameter("@IdPath", rootFolder.IdPath)
                        , new System.Data.SqlClient.SqlParameter("@NamePath", rootFolder.NamePath)
                        );

                // First throws InvalidOperationException when no user is named System, so users
                // must be seeded before folders.
                var u = context.ComUsers.First(p => p.UserName == "System");
                // The helper runs only after the row exists in the table, and it gets the System
                // user's Sid and name plus the current time.
                AppUow.Helpers.ComFolderHelper.PopulateComFolderAttributes(context, rootFolder, DateTimeOffset.UtcNow, u.Sid, u.UserName);
                // Whatever the helper staged is saved before PopulateLinks runs with the root's
                // IdPath, which is 0 followed by a backslash.
                context.SaveChanges();
                PopulateLinks(context, rootFolder.IdPath);
            }

            // Because the lookup is by kind and not by name, a renamed site folder still counts as
            // present and is not created again.
            var folder = context.ComFolders.FirstOrDefault(p => p.FolderKind == (long)AppModel.FolderKindsEnum.Site);
            if (folder == null)
            {
                // ParentFolderId 0 places this folder under the virtual root. Its IdPath is 1
                // followed by a backslash and its Depth is 0, the same depth as the root.
                folder = new AppModel.Company.ComFolder
                {
                    ObjectState = (int)ObjectStatesEnum.Live
                    ,
                    Id = 1
                    ,
                    Name = "nordetra"
                    ,
                    ParentFolderId = 0
                    ,
                    FolderKind = (int)AppModel.FolderKindsEnum.Site
                    ,
                    ComIconId = (long)AppModel.IconsEnum.Site
                    ,
                    IdPath = "1\\"
                    ,
                    NamePath = "nordetra\\"
                    ,
                    CreatedBy = "System"
                    ,
                    CreatedDatetime = DateTimeOffset.UtcNow
                    ,
                    ComFolderCategoryId = context.ComFolderCategories.First(p => p.Name == "SYSTEM FOLDER").Id
                    ,
                    Depth = 0
                    ,
                    HasNotes = false
                };

                // Unlike the root insert, ObjectState is read from the entity and ParentFolderId
                // is written as the literal 0.
                var insertStatement = $@"INSERT INTO ComFolder (ObjectState, Id, Name, CreatedBy, ParentFolderId, FolderKind, ComIconId, IdPath, NamePath, ComFolderCategoryId, Depth, CreatedDatetime, HasNotes)
VALUES ({(long)folder.ObjectState},{folder.Id},@Name,@CreatedBy,0,{folder.FolderKind},{folder.ComIconId},@IdPath,@NamePath,{folder.ComFolderCategoryId},{folder.Depth}, @CreatedDatetime,0)";

                // The same identity-insert wrapping as for the root lets the explicit Id 1
                // through.
                string insertStatement2 = "SET IDENTITY_INSERT ComFolder ON; " + insertStatement + " SET IDENTITY_INSERT ComFolder OFF;";
                context.Database.ExecuteSqlCommand(insertStatement2
                    , new System.Data.SqlClient.SqlParameter("@CreatedDatetime", folder.CreatedDatetime)
                    , new System.Data.SqlClient.SqlParameter("@Name", folder.Name)
                    , new System.Data.SqlClient.SqlParameter("@CreatedBy", folder.CreatedBy)
                    , new System.Data.SqlClient.SqlParameter("@IdPath", folder.IdPath)
                    , new System.Data.SqlClient.SqlParameter("@NamePath", folder.NamePath)
                    );

                // Same precondition as for the root: the System user must already exist.
                var u = context.ComUsers.First(p => p.UserName == "System");
                AppUow.Helpers.ComFolderHelper.PopulateComFolderAttributes(context, folder, DateTimeOffset.UtcNow, u.Sid, u.UserName);
                context.SaveChanges();

                // The site folder also gets a ComFolderLive row with the same Id 1. Upserting it
                // on Id keeps a single row if one is already there.
                var afl = new AppModel.Company.ComFolderLive()
                {
                    Id = 1
                };
                context.ComFoldersLive.AddOrUpdate(p => p.Id, afl);
                // The live row is saved before PopulateLinks runs with the site's IdPath, which is
                // the same save-then-link order used for the root.
                context.SaveChanges();
                PopulateLinks(context, folder.IdPath);
            }
            // Writes anything still pending, including the case where neither folder needed
            // creating.
            context.SaveChanges();
        }


        /// <summary>
        /// Both lookups use First, so this throws InvalidOperationException unless SeedFolders has
        /// already created the root and site folders.
        /// </summary>
        public void SeedFolders2(string sysUserSid, CompanyDbContext context)
        {
            var rootFolder = context.ComFolders.First(p => p.Name == "VIRTUAL ROOT");

            var folder = context.ComFolders.First(p => p.FolderKind == (long)AppModel.FolderKindsEnum.Site);


        }

        /// <summary>
        /// A setting is added only when no row with its enum Id exists, so a stored value, such as
        /// a generated GUID or an edited format, is never overwritten by a rerun. The existence
        /// check uses Id, but AddOrUpdate matches on Name.
        /// </summary>
        public void SeedSystemSettings(CompanyDbContext context)
        {
            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.SecurityToken) == null)
            {
                // A fresh GUID in its default hyphenated 36-character form is made once per
                // database, because this branch runs only while the row is absent.
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.SecurityToken,
                    Name = AppModel.ComSystemSettingsEnum.SecurityToken.ToString(),
                    VariableValue = Guid.NewGuid().ToString()
                };
                // Nothing here is written yet; every setting goes in with the single SaveChanges
                // at the end.
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }


            // The company's identifier, copied into its archive databases (CompanyRepository
            // BeforeSaveArchiveDatabase); the master's identifier is filled in by the master when it
            // creates the company (MasterRepository.BeforeSaveCompany).
            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.DatabaseIdentifier) == null)
            {
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.DatabaseIdentifier,
                    Name = AppModel.ComSystemSettingsEnum.DatabaseIdentifier.ToString(),
                    VariableValue = Guid.NewGuid().ToString()
                };
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }
            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.MasterIdentifier) == null)
            {
                // The column must accept a null VariableValue for this insert to succeed;
                // OptimizeFolderDocument and Culture below depend on the same.
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.MasterIdentifier,
                    Name = AppModel.ComSystemSettingsEnum.MasterIdentifier.ToString(),
                    VariableValue = null
                };
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }

            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.DateFormat) == null)
            {
                // The pattern gives an eight-digit date with no separators: four-digit year, then
                // two-digit month, then two-digit day.
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.DateFormat,
                    Name = AppModel.ComSystemSettingsEnum.DateFormat.ToString(),
                    VariableValue = "yyyyMMdd"
                };
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }


            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.TimeFormat) == null)
            {
                // HH is the 24-hour clock, so afternoon hours appear as 13 to 23 rather than 1 to
                // 11, and each field is zero-padded to two digits.
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.TimeFormat,
                    Name = AppModel.ComSystemSettingsEnum.TimeFormat.ToString(),
                    VariableValue = "HH:mm:ss"
                };
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }

            // The client's login stops for a company without this row; nothing reads its value.
            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.OptimizeFolderDocument) == null)
            {
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.OptimizeFolderDocument,
                    Name = AppModel.ComSystemSettingsEnum.OptimizeFolderDocument.ToString(),
                    VariableValue = null
                };
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }



            if (context.ComSystemSettings.FirstOrDefault(p => p.Id == (int)AppModel.ComSystemSettingsEnum.Culture) == null)
            {
                // Culture also starts as null, so the row exists with no value chosen.
                var a = new AppModel.Company.ComSystemSetting()
                {
                    Id = (int)AppModel.ComSystemSettingsEnum.Culture,
                    Name = AppModel.ComSystemSettingsEnum.Culture.ToString(),
                    VariableValue = null
                };
                context.ComSystemSettings.AddOrUpdate(p => p.Name, a);
            }



            // One SaveChanges writes every setting added above, or nothing if all rows already
            // existed.
            context.SaveChanges();
        }

        /// <summary>
        /// Seeds the single .html extension, matched on Name. Unlike the icons and the data types,
        /// no Id is set here.
        /// </summary>
        public void SeedDocumentExtensions(CompanyDbContext context)
        {
            var a = new AppModel.Company.ComDocumentExtension()
            {
                Name = ".html"
            };
            context.ComDocumentExtensions.AddOrUpdate(p => p.Name, a);
            context.SaveChanges();
        }


        /// <summary>
        /// Each type takes its Id from the enum value and its Name from the enum's ToString, so
        /// both follow AtomicDataTypesEnum. Because the upsert is keyed on Name, renaming an enum
        /// member would insert a new row rather than rename the old one.
        /// </summary>
        public void SeedAtomicDataTypes(CompanyDbContext context)
        {
            var a = new AppModel.Company.ComAtomicDataType()
            {
                Id = (long)AppModel.AtomicDataTypesEnum.String,
                Name = AppModel.AtomicDataTypesEnum.String.ToString()
            };
            context.ComAtomicDataTypes.AddOrUpdate(p => p.Name, a);

            // a is reassigned to a new instance each time, and the instance passed earlier stays
            // staged in the context until SaveChanges.
            a = new AppModel.Company.ComAtomicDataType()
            {
                Id = (long)AppModel.AtomicDataTypesEnum.Integer,
                Name = AppModel.AtomicDataTypesEnum.Integer.ToString()
            };
            context.ComAtomicDataTypes.AddOrUpdate(p => p.Name, a);

            a = new AppModel.Company.ComAtomicDataType()
            {
                Id = (long)AppModel.AtomicDataTypesEnum.Double,
                Name = AppModel.AtomicDataTypesEnum.Double.ToString()
            };
            context.ComAtomicDataTypes.AddOrUpdate(p => p.Name, a);

            a = new AppModel.Company.ComAtomicDataType()
            {
                Id = (long)AppModel.AtomicDataTypesEnum.Decimal,
                Name = AppModel.AtomicDataTypesEnum.Decimal.ToString()
            };
            context.ComAtomicDataTypes.AddOrUpdate(p =>p.Name, a);

            // The date and yes/no attributes seeded below (SeedAttirbutes) are of these types.
            a = new AppModel.Company.ComAtomicDataType()
            {
                Id = (long)AppModel.AtomicDataTypesEnum.DateTime,
                Name = AppModel.AtomicDataTypesEnum.DateTime.ToString()
            };
            context.ComAtomicDataTypes.AddOrUpdate(p => p.Name, a);

            a = new AppModel.Company.ComAtomicDataType()
            {
                Id = (long)AppModel.AtomicDataTypesEnum.Boolean,
                Name = AppModel.AtomicDataTypesEnum.Boolean.ToString()
            };
            context.ComAtomicDataTypes.AddOrUpdate(p => p.Name, a);

            // One SaveChanges writes all the types together.
            context.SaveChanges();
        }

    }

}
