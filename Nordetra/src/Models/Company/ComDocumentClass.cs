/*
 * Breeze entity for a document class. It holds naming, modification, lifespan and status settings,
 * a string key to an external application, and two read-only sets. One set lists the attributes
 * linked to the class through ComDocumentClassAttribute. The other lists the documents whose
 * ComDocumentClassId points here. All scalar values go through the BaseEntity value store.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComDocumentClass: BaseEntity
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
        /// Stored as a raw string; nothing in this class parses or checks the pattern.
        /// </summary>
        public string FileNamingPattern
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Int code whose meaning is set elsewhere. Unset, it reads as 0.
        /// </summary>
        public int ActionOnModification
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public bool IsBuiltIn
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsActive
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsAvailableForManualSelection
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Long value with no unit given in this class. Unset, it reads as 0.
        /// </summary>
        public long LifeSpan
        {
            get { return GetValue<long>(); }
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
        /// Stored field, not computed from ComDocuments. It can differ from whether that set is
        /// empty.
        /// </summary>
        public bool IsUsed
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Link rows carrying per-class flags such as mandatory or multi-valued. Breeze fills the
        /// set from each row's ComDocumentClassId.
        /// </summary>
        public NavigationSet<ComDocumentClassAttribute> ComDocumentClassAttributes
        {
            get { return GetValue<NavigationSet<ComDocumentClassAttribute>>(); }
        }
        public NavigationSet<ComDocument> ComDocuments
        {
            get { return GetValue<NavigationSet<ComDocument>>(); }
        }
    }
    
}
