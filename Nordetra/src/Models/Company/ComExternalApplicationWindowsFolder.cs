/*
 * Breeze entity mapping an external application to a Windows folder path, with an active flag. It
 * also exposes a read-only set of the root folder entities that reference this mapping.
 */
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;

namespace Nordetra.Models.Company
{
    public class ComExternalApplicationWindowsFolder : BaseEntity
    {
        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The path is stored as a plain string; nothing here validates or normalizes it.
        /// </summary>
        public string WindowsFolder
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public bool IsActive
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// DataAnnotations [Required] declares this string key mandatory. Of the
        /// ComExternalApplicationCd keys in these files, it is the only one marked this way.
        /// </summary>
        [Required]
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
        /// Breeze fills this set from the root folder rows that point back to this entity.
        /// </summary>
        public NavigationSet<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders
        {
            get { return GetValue<NavigationSet<ComExternalApplicationRootFolder>>(); }
        } 
    }
    
}
