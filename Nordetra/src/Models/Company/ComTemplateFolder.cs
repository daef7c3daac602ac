/*
 * Holds one template folder as a Breeze.Sharp entity. It forms its own tree through
 * ParentFolderId, ParentFolder and SubFolders, apart from the ComFolder tree, and ComFolders holds
 * the cached folders that point at it. Every member is stored through GetValue and SetValue under
 * its own name.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// Client entity of the company service's ComTemplateFolder (same members as the server's).
    /// </summary>
    public class ComTemplateFolder : BaseEntity
    {
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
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

        /// <summary>
        /// This is null for a template folder at the top of its tree; ParentFolder holds the same
        /// link as an entity.
        /// </summary>
        public Int64? ParentFolderId
        {
            get { return GetValue<Int64?>(); }
            set { SetValue(value); }
        }

        public ComTemplateFolder ParentFolder
        {
            get { return GetValue<ComTemplateFolder>(); }
            set { SetValue(value); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Depth, IdPath and NamePath are stored, not computed from ParentFolder, so giving a
        /// template folder a new parent here leaves them unchanged.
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

        public String NamePath
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This is an Int32, not a Boolean, so it is compared as a number.
        /// </summary>
        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// These sets are get-only, so callers change their items, not the set itself.
        /// </summary>
        public NavigationSet<ComTemplateFolder> SubFolders
        {
            get { return GetValue<NavigationSet<ComTemplateFolder>>(); }
        }

        public NavigationSet<ComFolder> ComFolders
        {
            get { return GetValue<NavigationSet<ComFolder>>(); }
        }
    }
}
