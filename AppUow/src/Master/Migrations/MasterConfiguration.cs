/*
 * Configures Entity Framework code-first migrations for the master database and, after migrations
 * run, fills it with the baseline rows the rest of the program reads. Seed runs five steps in a
 * fixed order on one shared context: error messages keyed by number, system settings, client
 * application records, the built-in Identity roles and users with their MstRoles and MstUser
 * mirror rows, and a copy of external application folder mappings gathered from every company
 * database. Each step saves its own changes before the next one starts. Most steps add only what
 * is missing, so running the seed on a populated database keeps most existing values. The error
 * texts and the MstRoles names are instead rewritten on every run.
 */
namespace AppUow.Master.Migrations
{
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.EntityFramework;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using AppUow.Helpers;
    using AppModel;
    using AppModel.Company;
    using AppModel.Master;
    /// <summary>
    /// Sealed migrations configuration bound to MasterDbContext. Entity Framework uses it to run
    /// the master migrations and then calls its Seed override against the migrated database.
    /// </summary>
    sealed class MasterConfiguration : DbMigrationsConfiguration<MasterDbContext>     
    {
        public MasterConfiguration()
        {
            // Schema changes are applied only through explicit migration classes and are never
            // inferred from the current model.
            AutomaticMigrationsEnabled = false;
            // Folder where the migration tooling reads and writes this context's migration
            // classes.
            MigrationsDirectory = @"Master\Migrations";
        }
        
        /// <summary>
        /// Creates the five built-in Identity roles and the two built-in users when they are
        /// missing, and mirrors each role into MstRoles keyed by the Identity role Id. Both
        /// managers wrap this same context, so each of their Create calls saves it and also writes
        /// any MstRoles rows queued before that call. The final SaveChanges writes whatever is
        /// still pending, such as every MstRoles row when all roles and users already exist.
        /// </summary>
        public void SeedDefaultUsersAndRoles(MasterDbContext context)
        {
            // Add default users
            RoleManager<ApplicationRole> roleManager = new RoleManager<ApplicationRole>(new RoleStore<ApplicationRole>(context));
            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context));

            // User
            var adminRole = roleManager.FindByName("User");
            // FindByName returns null only when no role has this name. An existing role is reused
            // as it is, and its IsBuiltIn flag is not touched.
            if (adminRole == null)
            {
                adminRole = new ApplicationRole { Name = "User" };
                adminRole.IsBuiltIn = true;
                // After this call, adminRole.Id identifies a stored role. The MstRoles row below
                // and the admin user's MstUserRole link both reference it.
                roleManager.Create(adminRole);
            }
            var roleMst = new MstRole {Sid = adminRole.Id, Name = adminRole.Name};
            // This runs on every seed, not only when the role was just created. A missing mirror
            // row for an existing role is therefore restored, and an existing one has its Name
            // rewritten rather than being duplicated, since the match is on Sid.
            context.MstRoles.AddOrUpdate(p => p.Sid, roleMst);

            // System administrator
            var administratorRole = roleManager.FindByName("SystemAdministrator");
            if (administratorRole == null)
            {
                administratorRole = new ApplicationRole { Name = "SystemAdministrator" };
                administratorRole.IsBuiltIn = true;
                roleManager.Create(administratorRole);
            }
            // Reusing the variable is harmless because the previous AddOrUpdate call has already
            // handed its own instance to the context.
            roleMst = new MstRole { Sid = administratorRole.Id, Name = administratorRole.Name };
            context.MstRoles.AddOrUpdate(p => p.Sid, roleMst);

            // Company administrator
            var companyAdminRole = roleManager.FindByName("CompanyAdministrator");
            if (companyAdminRole == null)
            {
                companyAdminRole = new ApplicationRole { Name = "CompanyAdministrator" };
                companyAdminRole.IsBuiltIn = true;
                roleManager.Create(companyAdminRole);
            }
            roleMst = new MstRole { Sid = companyAdminRole.Id, Name = companyAdminRole.Name };
            context.MstRoles.AddOrUpdate(p => p.Sid, roleMst);

            // Auditor
            var auditorRole = roleManager.FindByName("Auditor");
            if (auditorRole == null)
            {
                auditorRole = new ApplicationRole { Name = "Auditor" };
                auditorRole.IsBuiltIn = true;
                roleManager.Create(auditorRole);
            }
            roleMst = new MstRole { Sid = auditorRole.Id, Name = auditorRole.Name };
            context.MstRoles.AddOrUpdate(p => p.Sid, roleMst);

            // DataExtractor
            var dataExtractorRole = roleManager.FindByName("DataExtractor");
            if (dataExtractorRole == null)
            {
                dataExtractorRole = new ApplicationRole { Name = "DataExtractor" };
                dataExtractorRole.IsBuiltIn = true;
                roleManager.Create(dataExtractorRole);
            }
            roleMst = new MstRole { Sid = dataExtractorRole.Id, Name = dataExtractorRole.Name };
            context.MstRoles.AddOrUpdate(p => p.Sid, roleMst);

            // Admin user
            var adminUser = userManager.FindByName("admin");
            if (adminUser == null)
            {
                adminUser = new ApplicationUser { FullName = "Built in Administrator User", UserName = "admin" };
                adminUser.CreationDate = DateTime.Now;
                adminUser.IsBuiltIn = true;
                adminUser.RecordState = 1;
                // MstUser copies the Identity user's fields. Email is copied from adminUser, which
                // nothing here sets. IsFirstLogin is true for this user, while the System user
                // below is created with it false.
                var user = new MstUser
                {
                    FullName = adminUser.FullName,
                    UserName = adminUser.UserName,
                    Email = adminUser.Email,
                    RecordState = adminUser.RecordState,
                    IsBuiltIn = adminUser.IsBuiltIn,
                    IsFirstLogin = true,
                    PasswordResetDate = null
                };
                // Linking MstUser through the navigation property lets the single
                // userManager.Create call add the user, its MstUser row and the MstUserRole links
                // together as one graph.
                adminUser.MstUser = user;
                user.MstUserRoles = new List<MstUserRole>();
                // MstRoleSid holds Identity role Ids, the same values used as Sid in the MstRoles
                // rows upserted earlier in this method. Here it links the admin to the role named
                // User, which the variable adminRole holds.
                var role = new MstUserRole()
                {
                    MstRoleSid = adminRole.Id
                };
                user.MstUserRoles.Add(role);
                role = new MstUserRole()
                {
                    MstRoleSid = administratorRole.Id
                };
                user.MstUserRoles.Add(role);
                // The initial password is read from the AdminInitialPassword entry in the
                // application's appSettings and passed to the user manager together with the new
                // user.
                userManager.Create(adminUser, ConfigurationManager.AppSettings["AdminInitialPassword"]);
                // Identity role membership is granted by role name and matches the MstUserRole
                // links built above, User and SystemAdministrator. The call must follow Create,
                // because it looks the user up by adminUser.Id.
                userManager.AddToRoles(adminUser.Id, new string[] { "User", "SystemAdministrator" });
            }

            // System user
            var systemUser = userManager.FindByName("System");
            if (systemUser == null)
            {
                systemUser = new ApplicationUser { FullName = "System User for Automated Operations", UserName = "System" };
                systemUser.CreationDate = DateTime.Now;
                systemUser.IsBuiltIn = true;
                systemUser.RecordState = 1;
                var user = new MstUser
                {
                    FullName = systemUser.FullName,
                    UserName = systemUser.UserName,
                    Email = systemUser.Email,
                    RecordState = systemUser.RecordState,
                    IsBuiltIn = systemUser.IsBuiltIn,
                    IsFirstLogin = false,
                    PasswordResetDate = null
                };
                systemUser.MstUser = user;
                user.MstUserRoles = new List<MstUserRole>();
                var role = new MstUserRole()
                {
                    MstRoleSid = administratorRole.Id
                };
                user.MstUserRoles.Add(role);

                userManager.Create(systemUser, ConfigurationManager.AppSettings["SystemUserInitialPassword"]);
                userManager.AddToRoles(systemUser.Id, new string[] { "SystemAdministrator" });
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Ensures the two client application records exist. The desktop entry, when already
        /// present, is only patched: a zero AccessTokenLifeTime becomes 21600 and a different
        /// ApplicationType is set back to Desktop, while its secret, name and refresh lifetime are
        /// kept. The web entry is created once and is not changed by later runs.
        /// </summary>
        public void SeedClientApplications(MasterDbContext context)
        {
            // FirstOrDefault queries the database, so a row that was added to the context but not
            // yet saved would not be found here.
            var client = context.MstClientApplications.FirstOrDefault(p => p.Id == "nordetraClient");
            if (client == null)
            {
                client = new MstClientApplication()
                {
                    Id = "nordetraClient",
                    Secret = Hasher.GetHash("<desktop-client-secret>"),
                    Name = "Nordetra Client",
                    ApplicationType = (int)MstClientApplication.ApplicationTypes.Desktop,
                    Active = true,
                    RefreshTokenLifeTime = 54000,
                    AccessTokenLifeTime = 54000
                };
                context.MstClientApplications.Add(client);
            }
            else
            {
                // The existing row is tracked by the context, so these property changes are
                // written by the SaveChanges at the end without any Add or Update call.
                if (client.AccessTokenLifeTime == 0)
                {
                    client.AccessTokenLifeTime = 21600;
                }
                if (client.ApplicationType != (int) MstClientApplication.ApplicationTypes.Desktop)
                {
                    client.ApplicationType = (int)MstClientApplication.ApplicationTypes.Desktop;
                }
            }

            client = context.MstClientApplications.FirstOrDefault(p => p.Id == "nordetraThinClient");
            if (client == null)
            {
                client = new MstClientApplication()
                {
                    Id = "nordetraThinClient",
                    Secret = Hasher.GetHash("<thin-client-secret>"),
                    Name = "Nordetra Thin Client",
                    ApplicationType = (int)MstClientApplication.ApplicationTypes.Web,
                    Active = true,
                    RefreshTokenLifeTime = 480,
                    AccessTokenLifeTime = 15
                };
                context.MstClientApplications.Add(client);
            }
            context.SaveChanges();
        }


        /// <summary>
        /// Adds each system setting row whose Id is not yet stored. Each new row uses the enum
        /// member's name as Name and a default written as a string. A setting that is already
        /// present keeps whatever value it holds, so changes made after the first seed survive
        /// later runs. All new rows are written by one SaveChanges at the end.
        /// </summary>
        public void SeedSystemSettings(MasterDbContext context)
        {
            // The existence check is by Id, but the upsert below matches on Name. A row with this
            // Name under a different Id would be updated instead of a second row being added.
            // Copied into each new company database as its master identifier (MasterRepository.BeforeSaveCompany).
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.DatabaseIdentifier) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.DatabaseIdentifier,
                    Name = MstSystemSettingsEnum.DatabaseIdentifier.ToString(),
                    VariableValue = Guid.NewGuid().ToString()
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            // No licence is entered yet: the login counts no licences until an administrator stores a key.
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.LicenseKey) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.LicenseKey,
                    Name = MstSystemSettingsEnum.LicenseKey.ToString(),
                    VariableValue = null
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            // The password policy settings that the login and the user maintenance read; -1 turns the policy off,
            // 0 days never expires a password.
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.ShowPasswordPolicy) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.ShowPasswordPolicy,
                    Name = MstSystemSettingsEnum.ShowPasswordPolicy.ToString(),
                    VariableValue = "-1"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.PasswordLifeInDays) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.PasswordLifeInDays,
                    Name = MstSystemSettingsEnum.PasswordLifeInDays.ToString(),
                    VariableValue = "0"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.PasswordLength) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.PasswordLength,
                    Name = MstSystemSettingsEnum.PasswordLength.ToString(),
                    VariableValue = "8"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.MaxLoginTriesId) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.MaxLoginTriesId,
                    Name = MstSystemSettingsEnum.MaxLoginTriesId.ToString(),
                    VariableValue = "0"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }

            if (context.MstSystemSettings.FirstOrDefault(p =>p.Id == (long)MstSystemSettingsEnum.MasterDatbaseEncryptionKey) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.MasterDatbaseEncryptionKey,
                    Name =  MstSystemSettingsEnum.MasterDatbaseEncryptionKey.ToString(),
                    VariableValue = Guid.NewGuid().ToString()
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }

            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.TempFilesPath) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.TempFilesPath,
                    Name = MstSystemSettingsEnum.TempFilesPath.ToString(),
                    VariableValue = null
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }

            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.ExportFilesPath) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.ExportFilesPath,
                    Name = MstSystemSettingsEnum.ExportFilesPath.ToString(),
                    VariableValue = ""
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }

            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.RecordsToSkipInReportProcedure) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.RecordsToSkipInReportProcedure,
                    Name = MstSystemSettingsEnum.RecordsToSkipInReportProcedure.ToString(),
                    VariableValue = "-1"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.RecordsTakenInReportProcedure) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.RecordsTakenInReportProcedure,
                    Name = MstSystemSettingsEnum.RecordsTakenInReportProcedure.ToString(),
                    VariableValue = "0"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.ProductionVersionNumberRequired) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.ProductionVersionNumberRequired,
                    Name = MstSystemSettingsEnum.ProductionVersionNumberRequired.ToString(),
                    VariableValue = "6"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }
            if (context.MstSystemSettings.FirstOrDefault(p => p.Id == (long)MstSystemSettingsEnum.ProductionVersionValidationFrequency) == null)
            {
                var mstSystemSetting = new MstSystemSetting
                {
                    Id = (long)MstSystemSettingsEnum.ProductionVersionValidationFrequency,
                    Name = MstSystemSettingsEnum.ProductionVersionValidationFrequency.ToString(),
                    VariableValue = "1"
                };
                context.MstSystemSettings.AddOrUpdate(p => p.Name, mstSystemSetting);
            }

            // One save covers every setting added above. EF wraps SaveChanges in a transaction, so
            // if the save fails, none of this method's new rows are stored.
            context.SaveChanges();
        }



        /// <summary>
        /// Writes the fixed table of error texts keyed by numeric Id. AddOrUpdate matches on Id, so
        /// every seed overwrites the stored text with the literal here, and edits made directly in
        /// the database are lost on the next run. Rows whose Ids are not listed are left alone. The
        /// calls are not in Id order, with 7 and 14 placed later, which does not matter because
        /// each row is keyed by its Id. Ids 0 through 39 are each written once.
        /// </summary>
        private void SeedExceptionMessages(MasterDbContext context)
        {
            MstErrorMessage errorMessage = new MstErrorMessage() { Id = 0, ErrorMessage = "Operation failed because of insufficient privileges!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 1, ErrorMessage = "Move failed because target folder does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 2, ErrorMessage = "Invalid Operation, Looping not allowed!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 3, ErrorMessage = "Move failed because target folder does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 4, ErrorMessage = "Move failed because source file does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 5, ErrorMessage = "Copy failed because content does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 6, ErrorMessage = "Invalid Operation!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 8, ErrorMessage = "Invalid Operation, check if folder exists!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 9, ErrorMessage = "Invalid Operation, check if file exists!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 10, ErrorMessage = "Archive database does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);


            errorMessage = new MstErrorMessage() { Id = 11, ErrorMessage = "This folder can not be archived/deleted as it contains imported folder(s). Try archiving/deleting imported folders first!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 12, ErrorMessage = "Creation of folder failed because Folder Category does not exist or is inactive!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 13, ErrorMessage = "Creation of document failed because Document Class does not exist or is inactive!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 15, ErrorMessage = "Invalid Operation, Folder does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 16, ErrorMessage = "Restore failed because folder does not exist in deleted folders list!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 17, ErrorMessage = "Restore failed, destination folder does not exist or not LIVE!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 18, ErrorMessage = "Restore failed, folder name already exists. Click OK to save it at different location!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 19, ErrorMessage = "Restore failed, document does not exist in deleted documents list!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 20, ErrorMessage = "Restore failed, name of the document already exists in LIVE!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 7, ErrorMessage = "Folder creation failed because parent folder does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 21, ErrorMessage = "Refresh node to check if it's bookmarked!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 22, ErrorMessage = "Document does not exist in live!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 14, ErrorMessage = "Folder cannnot be bookmarked because it does not exist!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 23, ErrorMessage = "Folder creation failed because it already exists in live!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 24, ErrorMessage = "Copy failed because location is not valid!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 25, ErrorMessage = "Session has been terminated. Please re-login!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 26, ErrorMessage = "DocumentClass does not exist or is inactive!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 27, ErrorMessage = "FolderCategory does not exist or is inactive!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 28, ErrorMessage = "Document cannot be uploaded because of insufficient Privileges!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            // This text contains a {0} placeholder in the position of the document name, so
            // whoever shows it has to fill that slot, for example through string.Format with one
            // argument.
            errorMessage = new MstErrorMessage() { Id = 29, ErrorMessage = "Error accepting changes to the document \"{0}\" because lock on it has been released!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 30, ErrorMessage = "Lock cannot be released, someone else could be working on this document(s)!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);


            errorMessage = new MstErrorMessage() { Id = 31, ErrorMessage = "Supervisor already exists in this Task and hence cannot be overridden!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 32, ErrorMessage = "Operation failed because document is not live!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 33, ErrorMessage = "Participant already exists in this Task!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 34, ErrorMessage = "Participant does not exists in this Task!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 35, ErrorMessage = "Owner made supervisor cannot be revoked, kindly contact owner/admin of the task!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 36, ErrorMessage = "Participant does not exist as supervisor in this task!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 37, ErrorMessage = "Move failed because location is not valid!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 38, ErrorMessage = "Move failed because folder is linked!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);

            errorMessage = new MstErrorMessage() { Id = 39, ErrorMessage = "Unable to update document because it has already been modified!" };
            context.MstErrorMessages.AddOrUpdate(p => p.Id, errorMessage);
            // One save writes all forty upserts together.
            context.SaveChanges();
        }

        /// <summary>
        /// Builds the master list of external application windows folders from every company
        /// database, but only while that list is empty. Once any row exists, the method returns at
        /// once, so it works as a one-time copy.
        /// </summary>
        private void SeedExternalApplicationWindowsFolders(MasterDbContext context)
        {
            var windowsFolders = context.MstExtenalApplicationWindowsFolders.ToList();
            // Example: with companies A and B, where A yields 3 joined rows and B's query throws,
            // the 3 rows from A are saved. On the next seed the count is 3, so B is not read
            // again.
            if (windowsFolders.Count > 0) return;

            var companies = context.MstCompanies.ToList();
            foreach (var company in companies)
            {
                // A separate company context is created for each company and disposed at the end
                // of each loop pass. ChangeDatabase receives the company's Database value as
                // initialCatalog and the CompanyConnectionString entry name.
                using (var companyDbContext = new AppUow.Company.CompanyDbContext())
                {
                    companyDbContext.ChangeDatabase(
                      initialCatalog: company.Database,
                      userSid: "",
                      password: "",
                      configConnectionStringName: "CompanyConnectionString");
                    try
                    {
                        // The inner join yields one result per root folder that refers to a
                        // windows folder. A windows folder with no root folder contributes
                        // nothing, and one referenced by two root folders contributes two rows
                        // with the same path, one for each root folder's DatabaseQualifier.
                        // AsNoTracking keeps the company context from tracking rows that are only
                        // read.
                        var query = from x in companyDbContext.ComExternalApplicationWindowsFolders.AsNoTracking()
                            join y in companyDbContext.ComExternalApplicationRootFolders.AsNoTracking()
                                on x.Id equals y.ComExternalApplicationWindowsFolderId
                            select new
                            {
                                x.ComExternalApplicationCd,
                                y.DatabaseQualifier,
                                x.WindowsFolder
                            };

                        // The query executes here, during enumeration, so a database or table
                        // error for this company is raised inside the try. Rows added to the
                        // master context before such an error stay queued and are saved with the
                        // rest.
                        foreach (var queryItem in query)
                        {
                            var mstExtenalApplicationWindowsFolder = new MstExtenalApplicationWindowsFolder();
                            mstExtenalApplicationWindowsFolder.DatabaseQualifier = queryItem.DatabaseQualifier;
                            mstExtenalApplicationWindowsFolder.ExternalApplicationCd = queryItem.ComExternalApplicationCd;
                            mstExtenalApplicationWindowsFolder.WindowsFolder = queryItem.WindowsFolder;
                            context.MstExtenalApplicationWindowsFolders.Add(mstExtenalApplicationWindowsFolder);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }

            // Saves the rows from all companies at once. If no company produced any row, nothing
            // is written, and the next seed attempts the copy again.
            context.SaveChanges();
        }

        /// <summary>
        /// Entity Framework calls this after applying migrations. The steps run in this order, each
        /// saving before the next begins, so an exception in a later step leaves the rows from
        /// earlier steps stored. The closing SaveChanges writes only what might still be pending.
        /// </summary>
        protected override void Seed(MasterDbContext context)
        {
            //allow other methods to have their own changes saved
            SeedExceptionMessages(context);
            SeedSystemSettings(context);
            SeedClientApplications(context);
            SeedDefaultUsersAndRoles(context);
            SeedExternalApplicationWindowsFolders(context);
            // Every step above ends with its own save, so this call normally finds nothing left to
            // write.
            context.SaveChanges();
        }
    }
}
