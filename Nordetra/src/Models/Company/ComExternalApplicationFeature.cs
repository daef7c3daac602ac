/*
 * Breeze entity for one named feature of an external application, with an enabled flag. The
 * application is referenced by a string key plus a navigation property.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComExternalApplicationFeature : BaseEntity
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
        /// <summary>
        /// String key paired with ComExternalApplication. Null leaves the navigation unresolved.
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
        /// Defaults to false, so a newly created feature starts disabled unless it is set.
        /// </summary>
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
