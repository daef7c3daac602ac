/*
 * Breeze link entity joining a folder category to an attribute. It carries the same flags as
 * ComDocumentClassAttribute, plus an Expression string and an IsEnabled flag. Both keys are
 * non-nullable longs with paired navigation properties.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComFolderCategoryAttribute : BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The category and attribute keys together identify the link; nothing here rejects a
        /// repeated pair.
        /// </summary>
        public long ComFolderCategoryId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComFolderCategory ComFolderCategory
        {
            get { return GetValue<ComFolderCategory>(); }
            set { SetValue(value); }
        }
        public long ComAttributeId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComAttribute ComAttribute
        {
            get { return GetValue<ComAttribute>(); }
            set { SetValue(value); }
        }
        public bool IsBuiltIn
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Booleans default to false when unset, so a new link starts optional, single-valued, not
        /// auto-managed and disabled.
        /// </summary>
        public bool IsMandatory
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsMultiValued
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsValueAutoManaged
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Raw string with no parsing or checks in this class. It is null until set.
        /// </summary>
        public string Expression
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public bool IsEnabled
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
    }
    
}
