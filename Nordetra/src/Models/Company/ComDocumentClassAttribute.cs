/*
 * Breeze link entity joining one document class to one attribute. It carries flags that set how
 * that attribute behaves within the class. Both keys are non-nullable, and each is paired with a
 * navigation property that Breeze keeps in step.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComDocumentClassAttribute : BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The pair ComDocumentClassId plus ComAttributeId identifies the link. This class itself
        /// does not prevent duplicate pairs.
        /// </summary>
        public long ComDocumentClassId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public ComDocumentClass ComDocumentClass
        {
            get { return GetValue<ComDocumentClass>(); }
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
        /// Independent booleans, each defaulting to false when unset. No combination is checked
        /// here.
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
