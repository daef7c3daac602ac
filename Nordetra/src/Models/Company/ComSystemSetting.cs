/*
 * Breeze entity holding one named system setting. The value is kept as a string, with an
 * AutoTimeStamp alongside it.
 */
using Breeze.Sharp;

namespace Nordetra.Models.Company
{
    public class ComSystemSetting : BaseEntity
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
        /// Always stored as text, so callers convert it to other types themselves.
        /// </summary>
        public string VariableValue
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        } 
        public byte[] AutoTimeStamp
        {
            get { return GetValue<byte[]>(); }
            set { SetValue(value); }
        }
    }
    
}
