/*
 * Breeze entity for a folder category. It holds a string key to an external application, an
 * optional icon, and built-in, manual-selection, active and usage flags. Three read-only sets list
 * the attribute links, folders and template folders that reference the category. All scalar values
 * go through the BaseEntity value store.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComFolderCategory : BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string ComExternalApplicationCd
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public ComExternalApplication ComExternalApplication
        {
            get { return GetValue<ComExternalApplication>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Nullable, so a category may have no icon. A null key leaves ComIcon unresolved.
        /// </summary>
        public long? ComIconId
        {
            get { return GetValue<long?>(); }
            set { SetValue(value); }
        }
        public ComIcon ComIcon
        {
            get { return GetValue<ComIcon>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Separate flags, each defaulting to false when unset. The class does not relate them to
        /// each other.
        /// </summary>
        public bool IsBuiltIn
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsAvailableForManualSelection
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsActive
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public byte[] AutoTimeStamp
        {
            get { return GetValue<byte[]>(); }
            set { SetValue(value); }
        }
        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Stored field, not derived from ComFolders or ComTemplateFolders.
        /// </summary>
        public bool IsUsed
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Per-category attribute links, the folder-side counterpart of
        /// ComDocumentClass.ComDocumentClassAttributes.
        /// </summary>
        public NavigationSet<ComFolderCategoryAttribute> ComFolderCategoryAttributes
        {
            get { return GetValue<NavigationSet<ComFolderCategoryAttribute>>(); }
        }
        public NavigationSet<ComFolder> ComFolders
        {
            get { return GetValue<NavigationSet<ComFolder>>(); }
        }
        /// <summary>
        /// Template folders and ordinary folders are kept in separate sets, each filled from its
        /// own foreign key back to the category.
        /// </summary>
        public NavigationSet<ComTemplateFolder> ComTemplateFolders
        {
            get { return GetValue<NavigationSet<ComTemplateFolder>>(); }
        }
    }
    
}
