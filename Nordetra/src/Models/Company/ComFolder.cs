/*
 * Holds one folder of the company tree as a Breeze.Sharp entity. Scalar ids sit beside the
 * navigation properties they pair with, and child collections are get-only sets filled from the
 * entity cache. Every member except IsFullyLoaded is stored through GetValue and SetValue.
 * IsFullyLoaded is a plain auto-property, so setting it changes none of the entity's tracked
 * values.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComFolder (same members as the server's).
    /// </summary>
    public class ComFolder : BaseEntity
    {
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This is nullable, so a folder can have no parent. ComFolderCategoryId and ComIconId are
        /// plain Int64 values and read 0 until they are set.
        /// </summary>
        public Int64? ParentFolderId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Int32 FolderKind
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public Int64 ComFolderCategoryId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComFolderCategory ComFolderCategory
        {
            get { return GetValue<ComFolderCategory>(); }
            set { SetValue(value); }
        }

        public Int64 ComIconId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public ComIcon ComIcon
        {
            get { return GetValue<ComIcon>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This is a string key, unlike the Int64 ids of the other references, and it pairs with
        /// the ComExternalApplication navigation below.
        /// </summary>
        public String ComExternalApplicationCd
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public ComExternalApplication ComExternalApplication
        {
            get { return GetValue<ComExternalApplication>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This is nullable, so a folder need not be based on a template folder.
        /// </summary>
        public Int64? ComTemplateFolderId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public ComTemplateFolder ComTemplateFolder
        {
            get { return GetValue<ComTemplateFolder>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Depth, IdPath and NamePath are stored values, not worked out from ParentFolderId in this
        /// class, so changing the parent here leaves them as they were.
        /// </summary>
        public Int32 Depth
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public String IdPath
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Int32 ObjectState
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// HasFolders, HasNotes and HasReminders are stored flags, not computed from SubFolders,
        /// ComNotes or ComReminders. A flag can therefore be true while its set is still empty in
        /// the cache.
        /// </summary>
        public Boolean HasFolders
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Boolean HasNotes
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Boolean HasReminders
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Holds the allowed-operations list as one string, using the ids the operation enums name,
        /// such as ComUserFolderAssignmentsEnum.Read = 1 and ComPermissionEnum.Edit = 2.
        /// ComPermissionEnum.AddItems and ComFolderOperationTypesEnum.CreateTask are also 2, so a
        /// test for id 2 matches all three at once.
        /// </summary>
        public String AllowedOperations
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Boolean HasPermissionOnSelfOrChild
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Boolean AreChildFoldersLoaded
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Collection navigations have no setter: the set instance belongs to the entity, and
        /// callers add or remove items rather than assign a new set.
        /// </summary>
        public NavigationSet<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders
        {
            get { return GetValue<NavigationSet<ComExternalApplicationRootFolder>>(); }
        }

        public NavigationSet<ComDocument> ComDocuments
        {
            get { return GetValue<NavigationSet<ComDocument>>(); }
        }

        public NavigationSet<ComFolderAttribute> ComFolderAttributes
        {
            get { return GetValue<NavigationSet<ComFolderAttribute>>(); }
        }

        public NavigationSet<ComFolder> SubFolders
        {
            get { return GetValue<NavigationSet<ComFolder>>(); }
        }

        public NavigationSet<ComNote> ComNotes
        {
            get { return GetValue<NavigationSet<ComNote>>(); }
        }

        public NavigationSet<ComUserFolderRole> ComUserFolderRoles
        {
            get { return GetValue<NavigationSet<ComUserFolderRole>>(); }
        }

        public NavigationSet<ComGroupFolderRole> ComGroupFolderRoles
        {
            get { return GetValue<NavigationSet<ComGroupFolderRole>>(); }
        }

        public NavigationSet<ComFavourite> ComFavourites
        {
            get { return GetValue<NavigationSet<ComFavourite>>(); }
        }

        /// <summary>
        /// ComFolderLive, ComFolderArchived and ComFolderDeleted are single related entities, not
        /// sets, so a folder links to at most one of each. Any of them reads null when no matching
        /// entity is in the cache.
        /// </summary>
        public ComFolderLive ComFolderLive
        {
            get { return GetValue<ComFolderLive>(); }
            set { SetValue(value); }
        }

        public ComFolderArchived ComFolderArchived
        {
            get { return GetValue<ComFolderArchived>(); }
            set { SetValue(value); }
        }

        public ComFolderDeleted ComFolderDeleted
        {
            get { return GetValue<ComFolderDeleted>(); }
            set { SetValue(value); }
        }

        public NavigationSet<ComReminder> ComReminders
        {
            get { return GetValue<NavigationSet<ComReminder>>(); }
        }

        /// <summary>
        /// These are two sets of the same ComFolderLine type that differ only in which association
        /// the metadata ties to each name, so the names must match that metadata exactly.
        /// </summary>
        public NavigationSet<ComFolderLine> ComParentFolderLines
        {
            get { return GetValue<NavigationSet<ComFolderLine>>(); }
        }

        public NavigationSet<ComFolderLine> ComChildFolderLines
        {
            get { return GetValue<NavigationSet<ComFolderLine>>(); }
        }

        public String CreatedBy
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public DateTimeOffset? CreatedDatetime
        {
            get { return GetValue<DateTimeOffset?>(); }
            set { SetValue(value); }
        }

        public String NamePath
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>Set by the client once the folder's children and attributes are fetched.</summary>
        public Boolean IsFullyLoaded { get; set; }
    }
}
