/*
 * Serves as the server-side save and query endpoint for the master database through a Breeze EF6
 * context provider, and keeps each company database in step with it. For each saved entity,
 * BeforeSaveEntity turns a ToBeDeleted flag into a delete and sends the entity to a per-type
 * handler. The handler validates the change, updates ASP.NET Identity users and roles, and replays
 * the change as raw SQL in each company database. It does this by repointing the shared connection
 * at each company database and then pointing it back. After the master rows are written,
 * AfterSaveEntities returns real user keys, copies user edits into each company and seeds the
 * database of each added company. A company's database is created in BeforeSaveCompany and filled
 * in AfterSaveEntities, so both must run within one save, in that order.
 */
using AppModel;
using AppModel.Company;
using AppModel.Master;
using AppUow.Company;
using AppUow.Helpers;
using AppUow.Properties;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Web;
using EntityState = Breeze.ContextProvider.EntityState;

namespace AppUow.Master
{
    /// <summary>
    /// Context is the master DbContext supplied by EFContextProvider. The handlers below share it
    /// and its one connection, and they point that connection at company databases in turn.
    /// </summary>
    public class MasterRepository : EFContextProvider<MasterDbContext>
    {
        /// <summary>
        /// Classifies the current request's user by a fixed precedence: built-in first, then
        /// inactive (RecordState 0), then SystemAdministrator, then CompanyAdministrator, and User
        /// otherwise. For example, a built-in user who also holds SystemAdministrator still yields
        /// BuiltIn. An active user holding both administrator roles yields SystemAdministrator.
        /// </summary>
        public UserKindsEnum GetLoggedInUser_UserKind()
        {
            // Get the logged in user in a way that works
            string userSid = HttpContext.Current.User.Identity.GetUserId();
            // The Identity user id from the request is matched against MstUser.Sid. First throws
            // when no row matches.
            MstUser user = MstUsers.First(p => p.Sid == userSid);
            if (user == null)
            {
                throw new Exception("You have to be logged in proceed!!");
            }

            if (user.IsBuiltIn)
            {
                return UserKindsEnum.BuiltIn;
            }
            else if (user.RecordState == 0)
            {
                return UserKindsEnum.InActive;
            }

            // Role membership is read from the master MstUserRoles table by role name, not from
            // the Identity role store. The filter needs RecordState to be exactly 1, so a user
            // whose state is neither 0 nor 1 skips both role checks and falls through to User.
            var systemAdministratorRole = MstUserRoles.FirstOrDefault(p => p.MstUser.RecordState == 1 && p.MstUser.Sid == user.Sid
                                        && p.MstRole.Name == UserKindsEnum.SystemAdministrator.ToString());
            if (systemAdministratorRole != null)
            {
                return UserKindsEnum.SystemAdministrator;
            }

            var companyAdministratorRole = MstUserRoles.FirstOrDefault(p => p.MstUser.RecordState == 1 && p.MstUser.Sid == user.Sid
                                        && p.MstRole.Name == UserKindsEnum.CompanyAdministrator.ToString());
            if (companyAdministratorRole != null)
            {
                return UserKindsEnum.CompanyAdministrator;
            }

            return UserKindsEnum.User;
        }

        /// <summary>
        /// Breeze calls this once with the entities that BeforeSaveEntity accepted. The map is
        /// returned unchanged, so no entity is added or dropped at this stage.
        /// </summary>
        protected override Dictionary<Type, List<EntityInfo>> BeforeSaveEntities(Dictionary<Type, List<EntityInfo>> saveMap)
        {
            // Get User from Session
            string loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();

            return saveMap;
        }

        /// <summary>
        /// Runs for each entity in the client's save bundle before the master write. Returning
        /// false leaves the entity out of the save, and an exception aborts the whole save.
        /// Entities of any type other than the five handled below are refused with an exception.
        /// </summary>
        protected override bool BeforeSaveEntity(EntityInfo entityInfo)
        {
            // Get the logged in user in a way that works
            string loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();
            var entity = entityInfo.Entity;

            // ToBeDeleted is populated for the entity and the operation is generic for all entities, so we do it here
            var toBeDeleted = (int)entity.GetType().GetProperty("ToBeDeleted").GetValue(entityInfo.Entity);
            // ToBeDeleted is read by reflection, so each entity type saved here must expose an int
            // property with that name; otherwise GetProperty yields null and the call throws. A
            // value of 1 turns an add or update into a delete before the per-type handler sees the
            // state.
            if (toBeDeleted == 1)
            {
                entityInfo.EntityState = EntityState.Deleted;
            }
            
            // The type checks choose the handler, and each handler receives the EntityState as
            // already adjusted above.
            if (entity is MstCompany)
            {
                return BeforeSaveCompany(entity as MstCompany, entityInfo, loggedInUserSid);
            }
            else if (entity is MstUser)
            {
                return BeforeSaveUser(entity as MstUser, entityInfo);
            }
            else if (entity is MstGroup)
            {
                return BeforeSaveGroup(entity as MstGroup, entityInfo);
            }
            else if (entity is MstUserRole)
            {
                return BeforeSaveUserRole(entity as MstUserRole, entityInfo);
            }
            else if(entity is MstSystemSetting)
            {
                return BeforeSaveMstSystemSetting(entity as MstSystemSetting, entityInfo);
            }
            else
            {
                throw new InvalidOperationException("Cannot save entity of unknown type");
            }
        }

        /// <summary>
        /// Runs after the master changes are written, so new users and new company rows already
        /// exist in the master database. The caller's id and name are read once here for all audit
        /// entries below.
        /// </summary>
        protected override void AfterSaveEntities(Dictionary<Type, List<EntityInfo>> saveMap, List<KeyMapping> keyMappings)
        {
            // Get the logged in user in a way that works
            string loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();
            string loggedInUserName = HttpContext.Current.User.Identity.GetUserName();

            if (saveMap.TryGetValue(typeof(MstUser), out List<EntityInfo> list))
            {
                // The company list is loaded once, without tracking, and reused for each modified
                // user.
                List<MstCompany> companies = Context.MstCompanies.AsNoTracking().ToList();
                foreach (EntityInfo info in list)
                {
                    var user = (MstUser)info.Entity;

                    // For an added user, the real key is the Identity id that BeforeSaveUser
                    // copied into Sid, and the mapping hands it back to the client.
                    if (info.EntityState == EntityState.Added)
                    {
                        keyMappings.Add(new KeyMapping()
                        {
                            EntityTypeName = info.Entity.GetType().FullName,
                            RealValue = user.Sid,
                            TempValue = "-na-" // No longer required
                        });
                    }

                    // A modified user is pushed to each company: audit entries record each changed
                    // field, then comuser is updated. The current database name is saved first so
                    // the shared connection can be pointed back after the loop. Each
                    // ChangeDatabase call makes the SQL below run against that company's tables.
                    if (info.EntityState == EntityState.Modified)
                    {
                        // This is to save the user in the company DB if the Email and FullName are modified 
                        var CurrentDatabase = Context.Database.Connection.Database;
                        foreach (MstCompany company in companies)
                        {
                            Context.Database.Connection.ChangeDatabase(company.Database);

                            // OriginalValuesMap holds the prior values of the properties the
                            // client changed. A field is audited only when its old value differs
                            // from the new one, and the entry records the new value.
                            if (info.OriginalValuesMap != null && info.OriginalValuesMap.ContainsKey("Email") && (string)info.OriginalValuesMap["Email"] != user.Email)
                            {
                                CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.UpdatedProperty, loggedInUserSid, loggedInUserName, user.Sid, user.UserName,
                                    null, null, null, null, null, null, null, null, ObjectTypesEnum.User, "Email", user.Email);
                            }
                            if (info.OriginalValuesMap != null && info.OriginalValuesMap.ContainsKey("FullName") && (string)info.OriginalValuesMap["FullName"] != user.FullName)
                            {

                                CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.UpdatedProperty, loggedInUserSid, loggedInUserName, user.Sid, user.UserName,
                                        null, null, null, null, null, null, null, null, ObjectTypesEnum.User, "FullName", user.FullName);
                            }
                            // A RecordState change is audited by its new value: 0 logs an
                            // inactivation and 1 logs an activation. Any other new value writes no
                            // audit entry. The two blocks repeat the same change test and differ
                            // only in the target value.
                            if (info.OriginalValuesMap != null && info.OriginalValuesMap.ContainsKey("RecordState") && !(Convert.ToInt32(
                                    info.OriginalValuesMap["RecordState"]) == user.RecordState))
                            {
                                if (user.RecordState == 0)
                                {
                                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.InActivatedUser, loggedInUserSid, loggedInUserName, user.Sid, user.UserName);
                                }
                            }
                            if (info.OriginalValuesMap != null && info.OriginalValuesMap.ContainsKey("RecordState") && !(Convert.ToInt32(
                                     info.OriginalValuesMap["RecordState"]) == user.RecordState))
                            {
                                if (user.RecordState == 1)
                                {
                                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.ActivatedUser, loggedInUserSid, loggedInUserName, user.Sid, user.UserName);
                                }
                            }

                            string sqlCommand;
                            // With a null Email only FullName is written, so the company copy
                            // keeps its previous Email.
                            if (user.Email != null)
                            {
                                sqlCommand = "update comuser set FullName = @FullName, Email = @Email where (Sid = @Sid)";
                                Context.Database.ExecuteSqlCommand(sqlCommand,
                                    new SqlParameter("@Sid", user.Sid), new SqlParameter("@FullName", user.FullName), new SqlParameter("@Email", user.Email));
                            }
                            else
                            {
                                sqlCommand = "update comuser set FullName = @FullName where (Sid = @Sid)";
                                Context.Database.ExecuteSqlCommand(sqlCommand,
                                    new SqlParameter("@Sid", user.Sid), new SqlParameter("@FullName", user.FullName));
                            }
                        }

                        // Points the shared connection back at the master database, so the company
                        // section below and anything after this method work against the master
                        // again.
                        Context.Database.Connection.ChangeDatabase(CurrentDatabase);


                    }
                }
            }

            // Only added companies are seeded here. Their database itself was created earlier, in
            // BeforeSaveCompany.
            if (saveMap.TryGetValue(typeof(MstCompany), out list))
            {
                foreach (EntityInfo info in list)
                {
                    // Process only added companies here
                    if (info.EntityState == EntityState.Added)
                    {
                        MstCompany company = info.Entity as MstCompany;
                        Context.SaveChanges(); // To make sure we get a MstCompany.Id 

                        var systemUser = Context.MstUsers.First(p => p.UserName == "System");
                        // Master users are loaded together with their role links, so each copy's
                        // RecordState can be derived from its roles.
                        var mstUsers = Context.MstUsers.Include("MstUserRoles").ToList();
                        var mstGroups = Context.MstGroups.ToList();
                        var mstRoles = Context.MstRoles.ToList();
                        var mstUserRoles = Context.MstUserRoles.ToList();

                        // Create the database for the new company
                        // The context outlives the transaction and keeps its connection open until the commit,
                        // which runs on that connection.
                        using (var compContext = new CompanyDbContext())
                        {
                            // RequiresNew gives the seeding its own transaction, apart from any
                            // ambient one. If an exception leaves the block before Complete,
                            // disposing the scope rolls back everything written inside it.
                            using (var transaction = new TransactionScope(TransactionScopeOption.RequiresNew))
                            {
                                // Points the new context at the company's database by name under
                                // the CompanyConnectionString settings. This must come before
                                // Initialize and Open so that both act on that database.
                                compContext.ChangeDatabase(company.Database, "", "", "", false, "CompanyConnectionString", false);
                                // The context's first use migrates the configured company database; that runs before the
                                // connection opens, so the scope never holds two connections.
                                compContext.Database.Initialize(false);
                                compContext.Database.Connection.Open();

                                // Create system user
                                foreach (var user in mstUsers)
                                {
                                    ComUser newUser;
                                    // Only non-built-in users are copied. RecordState is 1 for
                                    // users holding SystemAdministrator and 0 otherwise, so a
                                    // plain User starts inactive in the new company while a system
                                    // administrator is active at once.
                                    if (!user.IsBuiltIn) // Second System user uses the same Sid of the first so u just ignore
                                    {
                                        newUser = new ComUser
                                        {
                                            Sid = user.Sid,
                                            UserName = user.UserName,
                                            FullName = user.FullName,
                                            IsBuiltIn = user.IsBuiltIn,
                                            Email = user.Email,
                                            RecordState = user.MstUserRoles.Any(p => p.MstRole.Name == UserKindsEnum.SystemAdministrator.ToString()) ? (byte)1 : (byte)0
                                        };
                                        compContext.ComUsers.Add(newUser);
                                    }

                                    compContext.SaveChanges(); // To get the MstUser added so we can use it with userroles

                                    // This Linq Query is to keep the ComUser.Id in the linq syntax context
                                    var newUserId = compContext.ComUsers.First(p => p.UserName == "System");
                                }

                                // Create system groups in the company
                                foreach (var group in mstGroups)
                                {
                                    // Groups are copied by name only and start with RecordState 0,
                                    // whatever their state in the master.
                                    ComGroup newCompGroup = new ComGroup
                                    {
                                        Name = group.Name,
                                        RecordState = 0
                                    };
                                    compContext.ComGroups.Add(newCompGroup);
                                }

                                // Create system roles
                                foreach (var role in mstRoles)
                                {
                                    ComRole compRole = new ComRole
                                    {
                                        Sid = role.Sid,
                                        Name = role.Name
                                    };
                                    // AddOrUpdate matches on Name. A role already present in the
                                    // migrated database under the same name is updated, and any
                                    // other role is added.
                                    compContext.ComRoles.AddOrUpdate(p => p.Name, compRole);
                                }
                                // User-role links are copied as they are, by Sid, so they depend
                                // on the user and role Sids in the company matching those of the
                                // master.
                                foreach (var userRole in mstUserRoles)
                                {
                                    ComUserRole compUserRole = new ComUserRole
                                    {
                                        ComUserSid = userRole.MstUserSid,
                                        ComRoleSid = userRole.MstRoleSid
                                    };
                                    compContext.ComUserRoles.Add(compUserRole);
                                }

                                // Each system administrator gets one folder-role row with folder 1
                                // and folder role 4. BeforeSaveUserRole inserts the same pair when
                                // an administrator role is granted.
                                foreach (var user in mstUsers)
                                {
                                    var systemAdminRole = user.MstUserRoles.FirstOrDefault(p => p.MstRole.Name == UserKindsEnum.SystemAdministrator.ToString());
                                    if (systemAdminRole != null)
                                    {
                                        var userFolderRole = new ComUserFolderRole()
                                        {
                                            ComUserSid = user.Sid,
                                            ComFolderId = 1,
                                            ComFolderRoleId = 4
                                        };
                                        compContext.ComUserFolderRoles.Add(userFolderRole);
                                    }
                                }

                                // One CreatedArchiveDatabase entry is written per new company,
                                // credited to the user who made the save.
                                CompanyRepository.AddAuditEntry(compContext.Database, ComActivityTypesEnum.CreatedArchiveDatabase, loggedInUserSid, loggedInUserName);

                                // Writes the groups, roles, links and folder roles added above in
                                // one call inside the scope.
                                compContext.SaveChanges();

                                // Now the system is loaded with data any static data should be mapped by its Sid
                                if (company.Name.StartsWith("Sample Veltevik Company"))
                                {
                                    // For a company whose name begins with the sample prefix, a
                                    // script from the project resources is run as one batch. Every
                                    // carriage return and line feed is deleted, not replaced, so
                                    // statements in the script must not depend on line breaks to
                                    // separate them. CommandTimeout 0 removes the time limit for
                                    // this command.
                                    string sqlCommand = Properties.Resources.sampledata;
                                    sqlCommand = sqlCommand.Replace("\n", "");
                                    sqlCommand = sqlCommand.Replace("\r", "");

                                    compContext.Database.CommandTimeout = 0;
                                    compContext.Database.ExecuteSqlCommand(sqlCommand);
                                }
                                // Complete marks the scope to commit when it is disposed. The
                                // company context is disposed after that, as the note above
                                // requires.
                                transaction.Complete();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For an added company, creates its SQL database by name before the master row is saved.
        /// It then copies the value of the master setting with Id 1 into the company setting with
        /// Id 4. Other states pass straight through, and the method always returns true, so only an
        /// exception keeps a company out of the save.
        /// </summary>
        private bool BeforeSaveCompany(MstCompany company, EntityInfo info, string userSid)
        {
            if (info.EntityState == EntityState.Added)
            {
                var systemDatabase = company.Database;

                MstSystemSetting systemSystemSetting = Context.MstSystemSettings.First(p => p.Id == 1);

                // Suppress runs the database creation and the settings update outside any ambient
                // transaction, so they commit on their own.
                using (var transaction = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (var context = new CompanyDbContext())
                    {
                        // Create SQL DB
                        context.CreateDatabase(systemDatabase, "", "", "", false, "CompanyConnectionString");

                        // Update SystemSetting
                        var compSystemSetting = context.ComSystemSettings.First(p => p.Id == 4);
                        compSystemSetting.VariableValue = systemSystemSetting.VariableValue;
                        context.SaveChanges();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks only the setting with Id 3 and accepts every other setting unchanged. The stored
        /// value is decrypted with this machine's signature and a slice of it is parsed as an
        /// integer. The method returns false, dropping the entity from the save, when the value
        /// cannot be decrypted or sliced or when the parsed number is 0. An empty or null value
        /// keeps the default "0" and so also returns false.
        /// </summary>
        private bool BeforeSaveMstSystemSetting(MstSystemSetting mstSystemSetting, EntityInfo info)
        {
            var loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();
            var loggedInUserName = HttpContext.Current.User.Identity.GetUserName();

            try
            {
                string computerSignature = ComputerSignature.Value();

                //Get the MaxUsers stored in database
                string MaxUsersString = "0";
                if (mstSystemSetting.Id != 3)
                {
                    return true;
                }

                if ((mstSystemSetting.VariableValue != null) && (mstSystemSetting.VariableValue != ""))
                {
                    try
                    {
                        string extracted = ComputerSignature.Decrypt(mstSystemSetting.VariableValue, computerSignature);
                        // The slice starts at character 12, and its length is the decrypted length
                        // minus the signature length. For example, a 30-character result with a
                        // 24-character signature yields the 6 characters at offsets 12 through 17.
                        // A slice that runs past the end throws and is caught below.
                        MaxUsersString = extracted.Substring(12, extracted.Length - computerSignature.Length);
                        string extractedReal = extracted.Substring(0, 12) + extracted.Substring(12 + MaxUsersString.Length);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                // int.Parse throws on a slice that is not a whole number. That exception reaches
                // the outer catch and is rethrown, so the whole save fails instead of the method
                // returning false.
                int MaxUsers = int.Parse(MaxUsersString);
                if (MaxUsers == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Hashes the new plain-text password with the UserManager's hasher and passes the hash to
        /// a UserStore. The method is declared async void, so BeforeSaveUser carries on without
        /// waiting for the store call to finish.
        /// </summary>
        private async void ResetPassword(MstUser user)
        {
            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(
                                    new UserStore<ApplicationUser>(Context));

            var appuser = userManager.FindById(user.Sid);

            var hashedNewPassword = userManager.PasswordHasher.HashPassword(user.Password);
            UserStore<ApplicationUser> store = new UserStore<ApplicationUser>();
            await store.SetPasswordHashAsync(appuser, hashedNewPassword);
        }



        /// <summary>
        /// Keeps role grants consistent across the Identity store, the master MstUserRoles and each
        /// company's comuserrole. On an add, the grant is recorded in Identity, conflicting roles
        /// are removed, and the grant is copied to each company with an audit entry. On a delete,
        /// the grant is revoked in Identity and in each company. Modified links pass through
        /// unchanged, and the method always returns true.
        /// </summary>
        private bool BeforeSaveUserRole(MstUserRole userRole, EntityInfo info)
        {
            // Get the logged in user in a way that works
            var loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();
            var loggedInUserName = HttpContext.Current.User.Identity.GetUserName();

            if (info.EntityState == EntityState.Added)
            {
                RoleManager<ApplicationRole> roleManager = new RoleManager<ApplicationRole>(
                                    new RoleStore<ApplicationRole>(Context));
                UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(
                                        new UserStore<ApplicationUser>(Context));

                // Get Domain info in the master
                ApplicationRole role = roleManager.FindById(userRole.MstRoleSid);
                // FindById returns null for an unknown Sid, and reading role.Name then throws,
                // which aborts the save.
                ApplicationUser user = userManager.FindById(userRole.MstUserSid);
                userManager.AddToRoles(userRole.MstUserSid, role.Name);

                // Manage Extreme roles
                // Rule 1: Adding the SystemAdministrator role removes any CompanyAdministrator, Auditor and DataExtractor role
                if (role.Name == UserKindsEnum.SystemAdministrator.ToString())
                {
                    // Removals from MstUserRoles are tracked on the provider's context, not saved
                    // here. The matching Identity role is removed separately through userManager,
                    // so each conflicting role is checked in both stores.
                    var myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                        && p.MstRole.Name == UserKindsEnum.CompanyAdministrator.ToString());

                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.CompanyAdministrator.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.CompanyAdministrator.ToString());
                    }

                    myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                    && p.MstRole.Name == UserKindsEnum.Auditor.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.Auditor.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.Auditor.ToString());
                    }

                    myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                        && p.MstRole.Name == UserKindsEnum.DataExtractor.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.DataExtractor.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.DataExtractor.ToString());
                    }
                }

                // Rule 2: Adding the CompanyAdministrator role removes any SystemAdministrator, Auditor and DataExtractor role
                if (role.Name == UserKindsEnum.CompanyAdministrator.ToString())
                {
                    var myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                        && p.MstRole.Name == UserKindsEnum.SystemAdministrator.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.SystemAdministrator.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.SystemAdministrator.ToString());
                    }

                    myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                            && p.MstRole.Name == UserKindsEnum.Auditor.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.Auditor.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.Auditor.ToString());
                    }

                    myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                        && p.MstRole.Name == UserKindsEnum.DataExtractor.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.DataExtractor.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.DataExtractor.ToString());
                    }
                }

                // Rule 3: Adding the Auditor role removes any CompanyAdministrator and SystemAdministrator role
                if (role.Name == UserKindsEnum.Auditor.ToString())
                {
                    // Auditor and DataExtractor do not remove each other, so a user can hold both.
                    // For example, granting Auditor to a DataExtractor keeps DataExtractor.
                    var myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                        && p.MstRole.Name == UserKindsEnum.CompanyAdministrator.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.CompanyAdministrator.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.CompanyAdministrator.ToString());
                    }

                    myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                        && p.MstRole.Name == UserKindsEnum.SystemAdministrator.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.SystemAdministrator.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.SystemAdministrator.ToString());
                    }
                }

                // Rule 4: Adding the DataExtractor role removes any CompanyAdministrator and SystemAdministrator role
                if (role.Name == UserKindsEnum.DataExtractor.ToString())
                {
                    var myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                        && p.MstRole.Name == UserKindsEnum.CompanyAdministrator.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.CompanyAdministrator.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.CompanyAdministrator.ToString());
                    }

                    myRole = Context.MstUserRoles.FirstOrDefault(p => p.MstUserSid == userRole.MstUserSid
                                        && p.MstRole.Name == UserKindsEnum.SystemAdministrator.ToString());
                    if (myRole != null)
                    {
                        Context.MstUserRoles.Remove(myRole);
                    }

                    if (userManager.IsInRole(userRole.MstUserSid, UserKindsEnum.SystemAdministrator.ToString()))
                    {
                        userManager.RemoveFromRole(userRole.MstUserSid, UserKindsEnum.SystemAdministrator.ToString());
                    }
                    
                }

                // If company context update company's database
                var companies = Context.MstCompanies.AsNoTracking().ToList();
                // Remembered so the connection can be pointed back at the master after the company
                // loop.
                var currentDatabase = Context.Database.Connection.Database;
                // The four role Sids are looked up by name once, before the loop. First throws if
                // any of these roles is missing from MstRoles, even when the granted role is
                // another one.
                var systemRoleId = Context.MstRoles.Where(p => p.Name == UserKindsEnum.SystemAdministrator.ToString()).Select(p => p.Sid).First();
                var companyRoleId = Context.MstRoles.Where(p => p.Name == UserKindsEnum.CompanyAdministrator.ToString()).Select(p => p.Sid).First();
                var auditorRoleId = Context.MstRoles.Where(p => p.Name == UserKindsEnum.Auditor.ToString()).Select(p => p.Sid).First();
                var extractorRoleId = Context.MstRoles.Where(p => p.Name == UserKindsEnum.DataExtractor.ToString()).Select(p => p.Sid).First();

                foreach (MstCompany company in companies)
                {
                    // Each pass repoints the shared connection, so the raw SQL below runs against
                    // that company's tables.
                    Context.Database.Connection.ChangeDatabase(company.Database);

                    // System, company, auditor, extractor roles are treated in manager extreme w any other role in system
                    if (role.Name == UserKindsEnum.SystemAdministrator.ToString())
                    {
                        // One parameterised delete is reused for each conflicting role. When the
                        // user never held that role in this company, the delete affects zero rows.
                        var sqlCommand = "delete comuserrole where " +
                                        "((ComUserSid = @ComUserSid) and (ComRoleSid = @ComRoleSid))";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", companyRoleId)); // Company will be removed if found

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", auditorRoleId)); // Auditor will be removed if found

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", extractorRoleId)); // Extractor will be removed if found

                        // Granting SystemAdministrator makes the user active in each company,
                        // matching how seeding activates system administrators.
                        sqlCommand = "update comuser set RecordState = @RecordState where " +
                                        "(Sid = @ComUserSid)";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@RecordState", 1),
                            new SqlParameter("@ComUserSid", userRole.MstUserSid)); // Make user available

                        // The user's folder policies are deleted before the insert below, so they
                        // are replaced by the super folder role rather than added to.
                        sqlCommand = "delete comuserfolderrole where " +
                                "(ComUserSid = @ComUserSid)";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid)); // Delet user policy if any

                        sqlCommand = "insert into comuserfolderrole " +
                                    "(ComUserSid, ComFolderId, ComFolderRoleId) " +
                                    "values (@ComUserSid, @ComFolderId, @ComFolderRoleId)";
                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", user.Id),
                            new SqlParameter("@ComFolderId", 1),
                            new SqlParameter("@ComFolderRoleId", 4L)); // Use the super folder role
                    }

                    // CompanyAdministrator clears the same conflicting roles and folder policies,
                    // but leaves comuser RecordState as it is.
                    if (role.Name == UserKindsEnum.CompanyAdministrator.ToString())
                    {
                        var sqlCommand = "delete comuserrole where " +
                                        "((ComUserSid = @ComUserSid) and (ComRoleSid = @ComRoleSid))";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", systemRoleId)); // System will be removed if found

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", auditorRoleId)); // Auditor will be removed if found

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", extractorRoleId)); // Extractor will be removed if found

                        sqlCommand = "delete comuserfolderrole where " +
                                "(ComUserSid = @ComUserSid)";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid)); // Delet user policy if any

                        // item only carries the folder-role values into the SQL parameters below;
                        // it is never added to a context.
                        ComUserFolderRole item = new ComUserFolderRole()
                        {
                            ComUserSid = user.Id,
                            ComFolderId = 1,
                            ComFolderRoleId = 4
                        };

                        sqlCommand = "insert into comuserfolderrole " +
                                    "(ComUserSid, ComFolderId, ComFolderRoleId) " +
                                    "values (@ComUserSid, @ComFolderId, @ComFolderRoleId)";
                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", item.ComUserSid),
                            new SqlParameter("@ComFolderId", item.ComFolderId),
                            new SqlParameter("@ComFolderRoleId", item.ComFolderRoleId)); // Use the super folder role
                    }

                    // Auditor and DataExtractor grants only drop the two administrator roles in
                    // the company, and existing folder policies stay as they are.
                    if (role.Name == UserKindsEnum.Auditor.ToString())
                    {
                        var sqlCommand = "delete comuserrole where " +
                                        "((ComUserSid = @ComUserSid) and (ComRoleSid = @ComRoleSid))";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", systemRoleId)); // System will be removed if found

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", companyRoleId)); // Company will be removed if found
                    }

                    if (role.Name == UserKindsEnum.DataExtractor.ToString())
                    {
                        var sqlCommand = "delete comuserrole where " +
                                        "((ComUserSid = @ComUserSid) and (ComRoleSid = @ComRoleSid))";

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", systemRoleId)); // System will be removed if found

                        Context.Database.ExecuteSqlCommand(sqlCommand,
                            new SqlParameter("@ComUserSid", userRole.MstUserSid),
                            new SqlParameter("@ComRoleSid", companyRoleId)); // Company will be removed if found
                    }

                    // Runs for every granted role, including roles outside the four handled above,
                    // after any conflicting rows are gone.
                    var cSqlCommand = "insert into ComUserRole " +
                                        "(ComUserSid, ComRoleSid) " +
                                        "values (@ComUserSid, @ComRoleSid)";

                    Context.Database.ExecuteSqlCommand(cSqlCommand,
                        new SqlParameter("@ComUserSid", userRole.MstUserSid),
                        new SqlParameter("@ComRoleSid", userRole.MstRoleSid));

                    // One GrantedRoleToTheUser entry is written per company database.
                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.GrantedRoleToTheUser, loggedInUserSid, loggedInUserName,
                        user.Id, user.UserName, null, null, null, null, null, null,
                        role.Id, role.Name);
                }
                Context.Database.Connection.ChangeDatabase(currentDatabase);
            }

            // A deleted link is revoked in Identity and in each company. Unlike an add, no other
            // roles and no folder policies are touched.
            if (info.EntityState == EntityState.Deleted)
            {
                RoleManager<ApplicationRole> roleManager = new RoleManager<ApplicationRole>(
                                    new RoleStore<ApplicationRole>(Context));
                UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(
                                    new UserStore<ApplicationUser>(Context));

                // Get Domain info in the master
                ApplicationRole role = roleManager.FindById(userRole.MstRoleSid);
                ApplicationUser user = userManager.FindById(userRole.MstUserSid);
                userManager.RemoveFromRole(userRole.MstUserSid, role.Name);

                // If company context update company's database
                var companies = Context.MstCompanies.AsNoTracking().ToList();
                var currentDatabase = Context.Database.Connection.Database;

                foreach (MstCompany company in companies)
                {
                    Context.Database.Connection.ChangeDatabase(company.Database);

                    var sqlCommand = "delete comuserrole where " +
                                        "((ComUserSid = @ComUserSid) and (ComRoleSid = @ComRoleSid))";

                    Context.Database.ExecuteSqlCommand(sqlCommand,
                        new SqlParameter("@ComUserSid", userRole.MstUserSid),
                        new SqlParameter("@ComRoleSid", userRole.MstRoleSid));

                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.RevokedRoleFromTheUser, loggedInUserSid, loggedInUserName,
                        user.Id, user.UserName, null, null, null, null, null, null, role.Id, role.Name);
                }
                Context.Database.Connection.ChangeDatabase(currentDatabase);
            }

            return true;
        }

        /// <summary>
        /// Validates user saves and carries them through. A modified user keeps its UserName, a
        /// RecordState change goes to the Identity user, and a password set for someone other than
        /// the caller is checked and reset. An added user is created in Identity with the User
        /// role, takes its Identity id as Sid, and is inserted inactive into each company. The
        /// method always returns true, and rule violations throw instead.
        /// </summary>
        private bool BeforeSaveUser(MstUser user, EntityInfo info)
        {
            MstUser systemUser = Context.MstUsers.AsNoTracking().First(p => p.IsBuiltIn == true && p.UserName == "System");

            // Get the logged in user in a way that works
            string loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();
            string loggedInUserName = HttpContext.Current.User.Identity.GetUserName();

            if (info.EntityState == EntityState.Modified)
            {
                // Reads the stored row without tracking so it can be compared with the incoming
                // values. FirstOrDefault returns null for an unknown Sid, and the property access
                // below then throws.
                var originalUser = Context.MstUsers.AsNoTracking().FirstOrDefault(p => p.Sid == user.Sid);

                if (user.UserName != originalUser.UserName)
                {
                    throw new System.Exception("Modification to UserName is not allowed");
                }

                // Update the record state in the application user to prevent log in by inactive users
                // This needs to be before reseting the password
                if (user.RecordState != originalUser.RecordState)
                {
                    // Get Domain info in the master
                    ApplicationUser appUser = Context.ApplicationUsers.First(p => p.Id == user.Sid);
                    // The Identity user's RecordState is saved at once through
                    // Context.SaveChanges, separately from the Breeze save of the MstUser row.
                    appUser.RecordState = user.RecordState;
                    Context.SaveChanges();

                    // Remove login record if inactive
                    if (user.RecordState == 0)
                    {
                        // Only the first session found for the user is removed, and the removal is
                        // tracked here, not saved.
                        var session = Context.MstSessions.FirstOrDefault(p => p.MstUserSid == user.Sid);
                        if (session != null)
                        {
                            Context.MstSessions.Remove(session);
                        }
                    }
                }

                // The password is only reset for a user other than the logged in one
                if (user.Password != null && loggedInUserSid != user.Sid)
                {
                    // Read the password policy settings
                    string passwordStr = Context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.ShowPasswordPolicy.ToString()).VariableValue;

                    // The password settings are read by name, and a missing setting makes First
                    // throw.
                    string MaxLoginTriesStr = Context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.MaxLoginTriesId.ToString()).VariableValue;
                    string PasswordLengthStr = Context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.PasswordLength.ToString()).VariableValue;

                    int MaxLoginTries = Convert.ToInt32(MaxLoginTriesStr);
                    int PasswordLength = Convert.ToInt32(PasswordLengthStr);

                    // IsFirstLogin is set on the MstUser being saved, so it is stored with the
                    // Breeze save of this row.
                    user.IsFirstLogin = true;

                    // The full policy applies unless ShowPasswordPolicy holds "-1". When it does,
                    // a reset password is not checked at all, not even for length.
                    if (passwordStr != "-1")
                    {
                        // The lookaheads require a lowercase letter, an uppercase letter, a digit
                        // and a character that is none of these, with at least PasswordLength
                        // characters in total. With PasswordLength 8, Abcdef1! matches. abcdef1!
                        // fails for lack of an uppercase letter, and Ab1! fails on length.
                        string patternsStr = "^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d)(?=.*[^\\da-zA-Z]).{" + PasswordLength + ",}$";

                        Regex pattern = new Regex(patternsStr);
                        if (!pattern.IsMatch(user.Password))
                        {
                            throw new System.Exception("password_policy");
                        }
                    }

                    // The reset is started before the audit loop, and the audit entries are
                    // written whether or not the asynchronous hash update has finished.
                    ResetPassword(user);

                    var companies = Context.MstCompanies.AsNoTracking().ToList();
                    var currentDatabase = Context.Database.Connection.Database;
                    // One ResetPasswordOfTheUser entry is written per company, with that company
                    // selected on the shared connection.
                    foreach (MstCompany company in companies)
                    {
                        Context.Database.Connection.ChangeDatabase(company.Database);
                        CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.ResetPasswordOfTheUser, loggedInUserSid, loggedInUserName,
                            user.Sid, user.UserName);
                    }
                    Context.Database.Connection.ChangeDatabase(currentDatabase);
                }
            }

            // A new user's password only has to meet the minimum length: with PasswordLength 8, a
            // 7-character password is refused. The character rules above apply only to resets.
            if (info.EntityState == EntityState.Added)
            {
                // Read the minimum password length
                string MaxLoginTriesStr = Context.MstSystemSettings.First(p => p.Name == MstSystemSettingsEnum.PasswordLength.ToString()).VariableValue;

                int PasswordLength = Convert.ToInt32(MaxLoginTriesStr);

                if (user.Password.Length < PasswordLength)
                {
                    throw new System.Exception("password_policy");
                }

                user.PasswordResetDate = null;

                // Create a new user and persist it to the master DB
                ApplicationUser master = new ApplicationUser { FullName = user.FullName };
                // The Identity user copies the MstUser fields but is always marked not built in.
                // CreationDate uses server local time.
                master.UserName = user.UserName;
                master.Email = user.Email;
                master.CreationDate = DateTime.Now;
                master.IsBuiltIn = false;
                master.RecordState = user.RecordState;

                ApplicationUser master2 = master;

                UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(
                                        new UserStore<ApplicationUser>(Context));

                // Create hashes the password and stores the Identity user. Its generated Id
                // becomes the key shared by the Identity user, the MstUser row and each company's
                // comuser row. If there are errors, the first message aborts the save.
                IdentityResult result = userManager.Create(master2, user.Password);
                if(result.Errors.Any())
                {
                    throw new Exception(result.Errors.First());
                }

                result = userManager.AddToRoles(master.Id, UserKindsEnum.User.ToString());
                if (result.Errors.Any())
                {
                    throw new Exception(result.Errors.First());
                }

                // Sid must be set before the role link and the company inserts below, which all
                // key on it.
                user.Sid = master.Id;
                IdentityRole defaultRole = Context.Roles.First(p => p.Name == UserKindsEnum.User.ToString());
                // The link carries no user Sid of its own; it is attached through the navigation
                // collection, so it goes with the user row.
                MstUserRole mstUserRole = new MstUserRole() { MstRoleSid = defaultRole.Id };
                user.MstUserRoles = new List<MstUserRole>() { mstUserRole };

                // If company context update company's database
                var companies = Context.MstCompanies.AsNoTracking().ToList();
                var currentDatabase = Context.Database.Connection.Database;
                foreach (MstCompany company in companies)
                {
                    Context.Database.Connection.ChangeDatabase(company.Database);
                    // Each company receives a comuser row with RecordState 0, whatever the master
                    // RecordState is. Email is left out of the insert when it is null.
                    if (user.Email != null)
                    {
                        var sqlCommand = "insert into comuser " +
                                            "(Sid, UserName, FullName, IsBuiltIn, Email, RecordState) " +
                                            "values (@Sid, @UserName, @FullName, @IsBuiltIn, @Email, @RecordState)";

                        int recordState = 0;
                        Context.Database.ExecuteSqlCommand(sqlCommand,
                        new SqlParameter("@Sid", user.Sid),
                        new SqlParameter("@UserName", user.UserName),
                        new SqlParameter("@FullName", user.FullName),
                        new SqlParameter("@IsBuiltIn", user.IsBuiltIn),
                        new SqlParameter("@Email", user.Email),
                        new SqlParameter("@RecordState", recordState)); // User is inactive until it's role is defined
                    }
                    else
                    {
                        var sqlCommand = "insert into comuser " +
                                            "(Sid, UserName, FullName, IsBuiltIn, RecordState) " +
                                            "values (@Sid, @UserName, @FullName, @IsBuiltIn, @RecordState)";

                        int recordState = 0;
                        Context.Database.ExecuteSqlCommand(sqlCommand,
                        new SqlParameter("@Sid", user.Sid),
                        new SqlParameter("@UserName", user.UserName),
                        new SqlParameter("@FullName", user.FullName),
                        new SqlParameter("@IsBuiltIn", user.IsBuiltIn),
                        new SqlParameter("@RecordState", recordState)); // User is inactive until it's role is defined
                    }

                    // Audit entries record the creation and the first Email and FullName as
                    // property updates, in each company, before the role row is inserted.
                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedUser, loggedInUserSid, loggedInUserName,
                        user.Sid, user.UserName);

                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.UpdatedProperty, loggedInUserSid, loggedInUserName, user.Sid, user.UserName,
                                        null, null, null, null, null, null, null, null, ObjectTypesEnum.User, "Email", user.Email);
                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.UpdatedProperty, loggedInUserSid, loggedInUserName, user.Sid, user.UserName,
                                        null, null, null, null, null, null, null, null, ObjectTypesEnum.User, "FullName", user.FullName);

                    // Each company also gets the default User role link, matching the master link
                    // built above.
                    var sqlCommand2 = "insert into comuserrole " +
                                        "(ComUserSid, ComRoleSid) " +
                                        "values (@ComUserSid, @ComRoleSid)";

                    Context.Database.ExecuteSqlCommand(sqlCommand2,
                        new SqlParameter("@ComUserSid", user.Sid),
                        new SqlParameter("@ComRoleSid", defaultRole.Id));

                    if (defaultRole.Name != UserKindsEnum.User.ToString())
                    {
                        CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.GrantedRoleToTheUser, loggedInUserSid, loggedInUserName,
                        user.Sid, user.UserName, null, null, null, null, null, null,
                        defaultRole.Id, defaultRole.Name);
                    }
                }
                Context.Database.Connection.ChangeDatabase(currentDatabase);

            }

            return true;
        }

        /// <summary>
        /// A group's name cannot change once created, and an added group is inserted into each
        /// company and audited there. Modified groups with an unchanged name, and all other states,
        /// pass through. The method always returns true.
        /// </summary>
        private bool BeforeSaveGroup(MstGroup group, EntityInfo info)
        {
            // Get the logged in user in a way that works
            string loggedInUserSid = HttpContext.Current.User.Identity.GetUserId();
            string loggedInUserName = HttpContext.Current.User.Identity.GetUserName();

            if (info.EntityState == EntityState.Modified)
            {
                // FirstOrDefault returns null for an unknown Id, and the name comparison then
                // throws.
                var originalGroup = Context.MstGroups.AsNoTracking().FirstOrDefault(p => p.Id == group.Id);

                if (group.Name != originalGroup.Name)
                {
                    throw new System.Exception("Modification to GroupName is not allowed");
                }
            }

            if (info.EntityState == EntityState.Added)
            {
                // If company context update company's database
                List<MstCompany> companies = Context.MstCompanies.AsNoTracking().ToList();
                string currentDatabase = Context.Database.Connection.Database;

                foreach (MstCompany company in companies)
                {
                    Context.Database.Connection.ChangeDatabase(company.Database);

                    string sqlCommand = "insert into comgroup "
                            + "(Name, RecordState) values (@Name, @RecordState)";

                    // New company groups start with RecordState 0, as they do in seeding.
                    int recordState = 0;
                    Context.Database.ExecuteSqlCommand(sqlCommand,
                        new SqlParameter("@Name", group.Name),
                        new SqlParameter("@RecordState", recordState));

                    // The new row's id is read back by name, and the cast to bigint lets
                    // SqlQuery<long> map it. If several groups share the name, the first row the
                    // query returns is used; no match gives 0.
                    sqlCommand = "select cast(id as bigint) from comgroup where Name = @Name";
                    long recordId = Context.Database.SqlQuery<long>(sqlCommand,
                        new SqlParameter("@Name", group.Name)).FirstOrDefault();

                    // The audit entry names the group by its company id and name. The user fields
                    // are null because the audited object is a group.
                    CompanyRepository.AddAuditEntry(Context.Database, ComActivityTypesEnum.CreatedGroup, loggedInUserSid, loggedInUserName,
                        null, null, recordId, group.Name);
                }
                Context.Database.Connection.ChangeDatabase(currentDatabase);
            }

            return true;
        }

        /// <summary>
        /// Each property returns the context's set as IQueryable, so filters and paging from a
        /// caller are built into the SQL instead of being applied in memory.
        /// </summary>
        public IQueryable<MstErrorMessage> MstErrorMessages => Context.MstErrorMessages;
        public IQueryable<ApplicationUser> ApplicationUsers => Context.ApplicationUsers;
        public IQueryable<MstCompany> MstCompanies => Context.MstCompanies;
        public IQueryable<MstNativeWindowsFolder> MstNativeWindowsFolders => Context.MstNativeWindowsFolders;
        public IQueryable<MstUser> MstUsers => Context.MstUsers;
        public IQueryable<MstClientApplication> MstClientApplications => Context.MstClientApplications;
        public IQueryable<MstSystemSetting> MstSystemSettings => Context.MstSystemSettings;
        public IQueryable<MstRole> MstRoles => Context.MstRoles;
        public IQueryable<MstGroup> MstGroups => Context.MstGroups;
        public IQueryable<MstUserRole> MstUserRoles => Context.MstUserRoles;
        public IQueryable<MstSession> MstSessions => Context.MstSessions;
    }
}
