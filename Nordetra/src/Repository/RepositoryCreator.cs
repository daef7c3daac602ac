/*
 * Builds new, not-yet-saved Breeze entities and registers each with the right EntityManager:
 * master-level rows through GetMaster() and company rows through GetCompany(companyId). Every
 * factory follows the same steps: it looks up the EntityType in the manager's metadata, calls
 * CreateEntity, fills in defaults and the keys passed in, gives AutoTimeStamp a fresh four-byte
 * array, calls AddEntity and returns the entity. Nothing is saved here, so the caller must save
 * the manager that now holds the entity. NewComFolder and NewComDocument also look up rows by name
 * through RepositoryLocal, and NewComDocument calls NewComDocumentAttribute and
 * NewComTaskParticipant so that a task document arrives together with its child rows.
 */
using System;
using Breeze.Sharp;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;

namespace Nordetra.Repository {
    /// <summary>
    /// Stateless holder of static factories; the managers it writes into come from
    /// App.EntityManagerProvider, so entities created for the same company share one manager and
    /// are saved together.
    /// </summary>
    class RepositoryCreator {

        /// <summary>
        /// Links a master user to a master role by their string keys; neither key is checked
        /// against existing rows here.
        /// </summary>
        public static MstUserRole NewUserRole(string userId, string roleId) {
            EntityManager em = App.EntityManagerProvider.GetMaster();
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(MstUserRole));
            var entity = entityType.CreateEntity() as MstUserRole;
            // Every factory assigns a new array before AddEntity, so the property is never null
            // when the entity enters the manager.
            entity.AutoTimeStamp = new byte[4];
            entity.MstUserSid = userId;
            entity.MstRoleSid = roleId;
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Company-scoped counterpart of NewUserRole: the row goes into the manager for companyId,
        /// not the master one.
        /// </summary>
        public static ComUserGroup NewComUserGroup(long companyId, string userId, long comGroupId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComUserGroup));
            var entity = entityType.CreateEntity() as ComUserGroup;
            entity.AutoTimeStamp = new byte[4];
            entity.ComUserSid = userId;
            entity.ComGroupId = comGroupId;
            em.AddEntity(entity);
            return entity;
        }


        /// <summary>
        /// The company is created in the master manager, unlike the Com* rows, which are placed per
        /// company.
        /// </summary>
        public static MstCompany NewCompany() {
            EntityManager em = App.EntityManagerProvider.GetMaster();
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(MstCompany));
            var entity = entityType.CreateEntity() as MstCompany;
            entity.AutoTimeStamp = new byte[4];
            // New companies start as RecordState.CurrentRecord; NewUser and NewComArchiveDatabase
            // set the same state.
            entity.RecordState = RecordState.CurrentRecord;
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// StringValue starts null, so the folder attribute exists with no value until the caller
        /// sets one.
        /// </summary>
        public static ComFolderAttribute NewComFolderAttribute(long companyId, long comFolderId, long comAttributeId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComFolderAttribute));
            var entity = entityType.CreateEntity() as ComFolderAttribute;
            entity.StringValue = null;
            entity.ComAttributeId = comAttributeId;
            entity.ComFolderId = comFolderId;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }



        /// <summary>
        /// Email starts null and Sid is fixed to "-na-", so every new user holds that same Sid
        /// until the caller overwrites it.
        /// </summary>
        public static MstUser NewUser() {
            EntityManager em = App.EntityManagerProvider.GetMaster();
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(MstUser));
            var entity = entityType.CreateEntity() as MstUser;
            entity.Email = null;
            entity.AutoTimeStamp = new byte[4];
            entity.RecordState = RecordState.CurrentRecord;
            entity.Sid = "-na-";
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Only the timestamp is set; all other group fields keep the defaults that CreateEntity
        /// gives them.
        /// </summary>
        public static MstGroup NewGroup() {
            EntityManager em = App.EntityManagerProvider.GetMaster();
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(MstGroup));
            var entity = entityType.CreateEntity() as MstGroup;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }


        /// <summary>
        /// Chooses the folder's category, kind and icon from the parent's depth. With
        /// parentFolderId 0 or less, the category stays 1 and FolderKind and ComIconId are left at
        /// their defaults. Otherwise depth 0 gives a Site (icon 13), depth 1 gives a Cabinet (icon
        /// 14), and any deeper level gives an ordinary Folder in "Unclassified" (icon 1).
        /// </summary>
        public static ComFolder NewComFolder(long companyId, long parentFolderId, int parentDepth) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComFolder));
            var entity = entityType.CreateEntity() as ComFolder;
            // ObjectState is a model property set to New here and in NewComDocument; it is
            // separate from Breeze's own entity state.
            entity.ObjectState = ObjectState.New;
            entity.ComFolderCategoryId = 1;
            entity.ComExternalApplicationCd = null;
            entity.ParentFolderId = parentFolderId;
            entity.AllowedOperations = null;

            // Only a positive parent id triggers the category lookups; a root folder never queries
            // RepositoryLocal.
            if (parentFolderId > 0) {
                // parentDepth is the depth of the parent, so a parent at depth 0 makes the new
                // folder a Site one level below it.
                if (parentDepth == 0) {
                    // Create Site
                    ComFolderCategory cat = RepositoryLocal.GetComFolderCategory_ByName(companyId, "Site");
                    entity.ComFolderCategoryId = cat.Id;
                    entity.FolderKind = (int)FolderKindsEnum.Site;
                    entity.ComIconId = 13;
                } else if (parentDepth == 1) {
                    // Create Cabinet
                    ComFolderCategory cat = RepositoryLocal.GetComFolderCategory_ByName(companyId, "Cabinet");
                    entity.ComFolderCategoryId = cat.Id;
                    entity.FolderKind = (int)FolderKindsEnum.Cabinet;
                    entity.ComIconId = 14;
                } else {
                    // Each named category must exist in the company, because cat.Id is read
                    // straight from the lookup result.
                    ComFolderCategory cat = RepositoryLocal.GetComFolderCategory_ByName(companyId,"Unclassified");
                    entity.ComFolderCategoryId = cat.Id;
                    entity.FolderKind = (int)FolderKindsEnum.Folder;
                    entity.ComIconId = 1;
                }
            }

            // IdPath and NamePath get starting values (a new GUID string and "-"), so both are
            // non-empty before the caller builds the real paths.
            var newGuid = Guid.NewGuid();
            entity.IdPath = newGuid.ToString();
            entity.NamePath = "-";
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Participants start in TaskParticipantStatus.New as non-owners; NewComDocument switches
        /// IsOwner to true for the owner it creates.
        /// </summary>
        public static ComTaskParticipant NewComTaskParticipant(long companyId, long comDocumentId, string userSid) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComTaskParticipant));
            var entity = entityType.CreateEntity() as ComTaskParticipant;
            entity.ComDocumentId = comDocumentId;
            entity.ComUserSid = userSid;
            // Status is stored as the integer value of the enum, so the column holds a number, not
            // the enum name.
            entity.Status = (int)TaskParticipantStatus.New;
            entity.IsOwner = false;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Creates an empty task note tied to a document; memos are added separately through
        /// NewComTaskNoteMemo with the note's id.
        /// </summary>
        public static ComTaskNote NewComTaskNote(long companyId,long comDocumentId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComTaskNote));
            var entity = entityType.CreateEntity() as ComTaskNote;
            entity.ComDocumentId = comDocumentId;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Records the author's Sid and stamps CreatedDateTime with the local time and its offset
        /// at the moment of creation.
        /// </summary>
        public static ComTaskNoteMemo NewComTaskNoteMemo(long companyId, long comTaskNoteId, string memoText, string userSid) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComTaskNoteMemo));
            var entity = entityType.CreateEntity() as ComTaskNoteMemo;
            entity.ComTaskNoteId = comTaskNoteId;
            entity.MemoText = memoText;
            entity.CreatedByComUserSid = userSid;
            entity.CreatedDateTime = DateTimeOffset.Now;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }


        /// <summary>
        /// Creates a document in a folder. For DocumentKindsEnum.TaskDocument it also sets the
        /// ".html" extension and name, creates ten built-in attribute rows and adds the owner as a
        /// task participant. For any other kind only the base fields are set.
        /// </summary>
        public static ComDocument NewComDocument(long companyId, long comFolderId, DocumentKindsEnum documentKind, string ownerSid) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComDocument));
            var entity = entityType.CreateEntity() as ComDocument;
            entity.ObjectState = ObjectState.New;
            entity.DocumentKind = (int)documentKind;
            entity.ComFolderId = comFolderId;
            entity.AutoTimeStamp = new byte[4];
            // AddEntity runs before entity.Id is read below, so the attribute and participant rows
            // take whatever key the manager holds for the document once it has been added.
            em.AddEntity(entity);
            // The extension and every attribute are looked up by name and their Id is read
            // directly, so all of them must exist in the company for a task document to be
            // created.
            if (documentKind == DocumentKindsEnum.TaskDocument) {
                ComDocumentExtension ext = RepositoryLocal.GetComDocumentExtension_ByName(companyId, ".html");
                entity.ComDocumentExtensionId = ext.Id;
                entity.Name = ".html";
                
                // DOCUMENT DESCRIPTION gets a row with no value; the next rows set Task as the
                // class name, the creation and upload dates to now, the kind to Private and the
                // priority to Normal, each stored as an enum name through ToString().
                ComAttribute attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId,"DOCUMENT DESCRIPTION");
                ComDocumentAttribute attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId,"DOCUMENT CLASS");
                 attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.StringValue = Nordetra.Models.ActionOnModificationEnum.Task.ToString();
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "DOCUMENT CREATION DATE");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.DateTimeValue = DateTimeOffset.Now;
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "DOCUMENT UPLOAD DATE");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.DateTimeValue = DateTimeOffset.Now;
                // TASK START DATE is set from DateTime.Now, while the creation and upload dates
                // above use DateTimeOffset.Now.
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "TASK START DATE");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.DateTimeValue = DateTime.Now;
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "TASK KIND");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.StringValue = TaskKindsEnum.Private.ToString();
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "TASK PRIORITY");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.StringValue = TaskPrioritiesEnum.Normal.ToString();
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "TASK DUE DATE");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                // Due date is the last tick of today: at 14:30 local time, Date gives 00:00 today,
                // AddDays(1) gives 00:00 tomorrow, and AddTicks(-1) gives 23:59:59.9999999 today.
                attrb.DateTimeValue = DateTime.Now.Date.AddDays(1).AddTicks(-1);
                // TASK COMPLETION DATE gets a row with no value; TASK STATUS then starts as Open.
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "TASK COMPLETION DATE");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrbBuiltIn = RepositoryLocal.GetComAttribute_ByName(companyId, "TASK STATUS");
                attrb = NewComDocumentAttribute(companyId, entity.Id, attrbBuiltIn.Id);
                attrb.StringValue = TaskStatusEnum.Open.ToString();

                // Add Owner
                ComTaskParticipant tp = NewComTaskParticipant(companyId, entity.Id, ownerSid);
                // Overrides the IsOwner = false default from NewComTaskParticipant; IsSupervisor
                // is set explicitly to false.
                tp.IsOwner = true;
                tp.IsSupervisor = false;
            }
            return entity;
        }

        /// <summary>
        /// The parent id is nullable, so a null value makes a top-level template folder. The icon
        /// is always 1, and the paths start as a new GUID and "-", as in NewComFolder.
        /// </summary>
        public static ComTemplateFolder NewComTemplateFolder(long companyId, long comFolderCategoryId, long? parentFolderId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComTemplateFolder));
            var entity = entityType.CreateEntity() as ComTemplateFolder;
            entity.ComFolderCategoryId = comFolderCategoryId;
            entity.ComIconId = 1;
            entity.ParentFolderId = parentFolderId;
            var newGuid = Guid.NewGuid();
            entity.IdPath = newGuid.ToString();
            entity.NamePath = "-";
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// New document classes are active, not built in, open to manual selection and have a
        /// LifeSpan of 0, with Name and FileNamingPattern still null for the caller to fill in.
        /// </summary>
        public static ComDocumentClass NewComDocumentClass(long companyId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComDocumentClass));
            var entity = entityType.CreateEntity() as ComDocumentClass;
            entity.Name = null;
            entity.FileNamingPattern = null;
            entity.ComExternalApplicationCd = null;
            entity.IsActive = true;
            entity.LifeSpan = 0;
            entity.IsBuiltIn = false;
            entity.IsAvailableForManualSelection = true;
            // ActionOnModification is stored as the integer of ActionOnModificationEnum.New.
            entity.ActionOnModification = (int)Nordetra.Models.ActionOnModificationEnum.New;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Same defaults as NewComDocumentClass apart from the lifespan and modification fields,
        /// which this type does not set.
        /// </summary>
        public static ComFolderCategory NewComFolderCategory(long companyId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComFolderCategory));
            var entity = entityType.CreateEntity() as ComFolderCategory;
            entity.ComExternalApplicationCd = null;
            entity.Name = null;
            entity.IsActive = true;
            entity.IsBuiltIn = false;
            entity.IsAvailableForManualSelection = true;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Binds an attribute to a document class with the caller's multi-valued and mandatory
        /// flags; IsBuiltIn and IsValueAutoManaged are both forced to false.
        /// </summary>
        public static ComDocumentClassAttribute NewComDoucmentClassAttribute(long companyId, long comDocumentClassId, long comAttributeId, bool isMultiValued, bool isMandatory) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComDocumentClassAttribute));
            var entity = entityType.CreateEntity() as ComDocumentClassAttribute;
            entity.AutoTimeStamp = new byte[4];
            entity.ComAttributeId = comAttributeId;
            entity.ComDocumentClassId = comDocumentClassId;
            entity.IsMultiValued = isMultiValued;
            entity.IsMandatory = isMandatory;
            entity.IsBuiltIn = false;
            entity.IsValueAutoManaged = false;
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Folder-category version of NewComDoucmentClassAttribute with the same flags.
        /// </summary>
        public static ComFolderCategoryAttribute NewComFolderCategoryAttribute(long companyId, long comFolderCategoryId, long comAttributeId, bool isMultiValued, bool isMandatory) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComFolderCategoryAttribute));
            var entity = entityType.CreateEntity() as ComFolderCategoryAttribute;
            entity.AutoTimeStamp = new byte[4];
            entity.ComAttributeId = comAttributeId;
            entity.ComFolderCategoryId = comFolderCategoryId;
            entity.IsMultiValued = isMultiValued;
            entity.IsMandatory = isMandatory;
            entity.IsBuiltIn = false;
            entity.IsValueAutoManaged = false;

            // The extra fields start with no Expression and IsEnabled true.
            entity.Expression = null;
            entity.IsEnabled = true;
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// User-defined attributes start as not built in and open to manual addition;
        /// comAtomicDataTypeId selects the value type.
        /// </summary>
        public static ComAttribute NewComAttribute(long companyId, string attributeName, long comAtomicDataTypeId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComAttribute));
            var entity = entityType.CreateEntity() as ComAttribute;
            entity.ComExternalApplicationCd = null;
            entity.AutoTimeStamp = new byte[4];
            entity.Name = attributeName;
            entity.ComAtomicDataTypeId = comAtomicDataTypeId;
            entity.IsBuiltIn = false;
            entity.IsAvailableForManualAddition = true;
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Links the class through the ComDocumentClass navigation property, not a key, so the row
        /// follows that class object in the manager.
        /// </summary>
        public static ComDocumentClassAttribute NewDocumentClassAttributes (long companyId, ComDocumentClass comDocumentClass, string comTaskTemplateTodoItemName) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComDocumentClassAttribute));
            var entity = entityType.CreateEntity() as ComDocumentClassAttribute;
            entity.ComDocumentClass = comDocumentClass;
            entity.ComAttribute = null;
            // The attribute key is set to 1 while the ComAttribute navigation is null.
            entity.ComAttributeId = Convert.ToInt64(1);
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Shared by NewComDocument for each built-in task attribute; the row starts with no value,
        /// and the caller sets StringValue or DateTimeValue on the returned entity.
        /// </summary>
        public static ComDocumentAttribute NewComDocumentAttribute(long companyId, long comDocumentId, long comAttributeId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComDocumentAttribute));
            var entity = entityType.CreateEntity() as ComDocumentAttribute;
            entity.ComAttributeId = comAttributeId;
            entity.ComDocumentId = comDocumentId;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// MemoText starts as an empty string rather than null.
        /// </summary>
        public static ComNote NewComNote(long companyId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComNote));
            var entity = entityType.CreateEntity() as ComNote;
            entity.MemoText = "";
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Database starts null, and the row is marked as the current record like new companies and
        /// users.
        /// </summary>
        public static ComArchiveDatabase NewComArchiveDatabase(long companyId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComArchiveDatabase));
            var entity = entityType.CreateEntity() as ComArchiveDatabase;
            entity.Database = null;
            entity.AutoTimeStamp = new byte[4];
            entity.RecordState = RecordState.CurrentRecord;
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Sets both the ComFolderId key and the ComFolder navigation from separate arguments, so
        /// they agree only when comFolder is the folder whose Id is folderId.
        /// </summary>
        public static ComFavourite NewComFolderBookmark(long companyId, long folderId, ComFolder comFolder) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComFavourite));
            var entity = entityType.CreateEntity() as ComFavourite;
            entity.ComFolderId = folderId;
            entity.ComFolder = comFolder;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Either the document id or the folder id may be null, which lets a reminder point at a
        /// document, a folder or both.
        /// </summary>
        public static ComReminder NewComReminder(long companyId, long? comDocumentId, string ownerSid, long? comFolderId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComReminder));
            var entity = entityType.CreateEntity() as ComReminder;
            entity.ComDocumentId = comDocumentId;
            entity.ComFolderId = comFolderId;
            entity.ComUserSid = ownerSid;
            // RemindOn starts at the creation moment in UTC and keeps that value unless the caller
            // changes it.
            entity.RemindOn = DateTimeOffset.UtcNow;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Same targets as NewComReminder but with no time field; participants are added one by one
        /// through NewComNotificationParticipant using the notification's id.
        /// </summary>
        public static ComNotification NewComNotification(long companyId, long? comDocumentId, string ownerSid, long? comFolderId) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComNotification));
            var entity = entityType.CreateEntity() as ComNotification;
            entity.ComDocumentId = comDocumentId;
            entity.ComFolderId = comFolderId;
            entity.ComUserSid = ownerSid;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

        /// <summary>
        /// Adds one recipient Sid to an existing notification; calling it twice with the same Sid
        /// creates two rows.
        /// </summary>
        public static ComNotificationParticipant NewComNotificationParticipant(long companyId, long comNotificationId,string userSid) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComNotificationParticipant));
            var entity = entityType.CreateEntity() as ComNotificationParticipant;
            entity.ComNotificationId = comNotificationId;
            entity.ComUserSid = userSid;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }


        /// <summary>
        /// Creates a settings row for one company user, with every field except the Sid and
        /// timestamp left at its default.
        /// </summary>
        public static ComUserSetting NewComUserSetting(long companyId, string comUserSid) {
            EntityManager em = App.EntityManagerProvider.GetCompany(companyId);
            EntityType entityType = em.MetadataStore.GetEntityType(typeof(ComUserSetting));
            var entity = entityType.CreateEntity() as ComUserSetting;
            entity.ComUserSid = comUserSid;
            entity.AutoTimeStamp = new byte[4];
            em.AddEntity(entity);
            return entity;
        }

    }
}
