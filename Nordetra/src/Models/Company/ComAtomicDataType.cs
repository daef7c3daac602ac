/*
 * Breeze entity for one atomic data type. Its Id, Name, AutoTimeStamp and ToBeDeleted values are
 * read and written through the BaseEntity value store, so Breeze change-tracks them. It also
 * exposes the ComAttribute entities that refer back to it.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComAtomicDataType: BaseEntity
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
        /// Getter only: Breeze fills this set from each ComAttribute whose ComAtomicDataTypeId or
        /// navigation points here.
        /// </summary>
        public NavigationSet<ComAttribute> ComAttributes
        {
            get { return GetValue<NavigationSet<ComAttribute>>(); }
        }
    }
    
}
