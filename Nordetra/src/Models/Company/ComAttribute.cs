/*
 * Breeze entity describing one attribute that documents, folders and their classes or categories
 * can carry. Scalar values and foreign keys go through the BaseEntity value store. Each key sits
 * next to a navigation property that Breeze keeps in step with it. Four read-only navigation sets
 * list the link and value rows that reference this attribute.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComAttribute : BaseEntity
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
        public bool IsBuiltIn
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Nullable, so a missing kind is stored as null and stays distinct from 0.
        /// </summary>
        public int? ApplicableObjectKind
        {
            get { return GetValue<int?>(); }
            set { SetValue(value); }
        }
        public bool IsAvailableForManualAddition
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// String key paired with the ComExternalApplication navigation below. Setting either one
        /// through Breeze updates the other when both entities are attached to the same manager.
        /// </summary>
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
        /// Non-nullable long, so every attribute row carries a data type key. Unset, it reads as 0.
        /// </summary>
        public long ComAtomicDataTypeId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComAtomicDataType ComAtomicDataType
        {
            get { return GetValue<ComAtomicDataType>(); }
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
        /// Class-level links to this attribute. The document-level values are in
        /// ComDocumentAttributes below.
        /// </summary>
        public NavigationSet<ComDocumentClassAttribute> ComDocumentClassAttributes
        {
            get { return GetValue<NavigationSet<ComDocumentClassAttribute>>(); }
        }
        public NavigationSet<ComDocumentAttribute> ComDocumentAttributes
        {
            get { return GetValue<NavigationSet<ComDocumentAttribute>>(); }
        }
        /// <summary>
        /// Folder-side sets mirror the document-side ones: category links first, then per-folder
        /// values.
        /// </summary>
        public NavigationSet<ComFolderCategoryAttribute> ComFolderCategoryAttributes
        {
            get { return GetValue<NavigationSet<ComFolderCategoryAttribute>>(); }
        }
        public NavigationSet<ComFolderAttribute> ComFolderAttributes
        {
            get { return GetValue<NavigationSet<ComFolderAttribute>>(); }
        } 
    }
}
