using System.Threading.Tasks;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;

namespace Nordetra.Views.Main.TreeViewHelpers
{
    /// <summary>
    /// What a folder tree reads: the root folders, one folder, the subfolders of a folder, and
    /// the names and sizes of local paths.
    /// </summary>
    public abstract class FileSystemDataProviderBase
    {
        public abstract Task<ComFolder[]> GetRootFolders();
        public abstract Task<ComFolder[]> GetNordetraFolder();
        public abstract string[] GetLogicalDrives();
        public abstract Task<ComFolder> GetFolder(long id);
        public abstract Task<ComFolder[]> GetDirectories(ComFolder comFolder, long id, ObjectStatesEnum consolidatedObjectState, string groupOruserSid, string userType);
        public abstract string[] GetFiles(string path);
        public abstract string GetDirectoryName(string path);
        public abstract string GetFileName(string path);
        public abstract string GetFileSize(string path);

        /// <summary>A byte count as text, such as "1.5 KB".</summary>
        protected string GetFileSize(long size)
        {
            return size.ToPrettySize(2);
        }
    }
}
