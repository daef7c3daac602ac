/*
 * Supplies the explorer tree's data. Folders for one company come from RepositoryComFolder instead
 * of the local disk, and the company id is fixed at construction and passed to every repository
 * call. GetFiles always returns an empty array, so the tree shows folders only. The path-based
 * members read the local file system through DirectoryInfo and FileInfo.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;

namespace Nordetra.Views.Main.TreeViewHelpers
{
    public class FileSystemHelper : FileSystemDataProviderBase
    {
        private readonly long CompanyId;
        private readonly MstUser loggedInUser;

        public FileSystemHelper(long companyId, MstUser loggedInUser)
        {
            this.loggedInUser = loggedInUser;
            CompanyId = companyId;
        }

        public override async Task<ComFolder[]> GetRootFolders()
        {
            var comFolders = await RepositoryComFolder.GetSpecialFolderAsync(CompanyId, 1, "", ""); // Fetch the directories (only) asynchroneously

            // Reuses the result when it is already a list, to avoid enumerating the query twice.
            // The later ToList and ToArray still copy it, so the caller gets its own array.
            var pseudoComFolders = comFolders as IList<ComFolder> ?? comFolders.ToList();
            var lst = pseudoComFolders.ToList();

            return lst.ToArray();
        }

        public override async Task<ComFolder[]> GetNordetraFolder()
        {
            // This is the same query as GetRootFolders, so both methods return the same folders.
            var comFolders = await RepositoryComFolder.GetSpecialFolderAsync(CompanyId, 1, "", ""); // Fetch the directories (only) asynchroneously
            var pseudoComFolders = comFolders as IList<ComFolder> ?? comFolders.ToList();

            var lst = pseudoComFolders.ToList();

            return lst.ToArray();
        }

        public override string[] GetLogicalDrives()
        {
            return Directory.GetLogicalDrives();
        }

        public override async Task<ComFolder> GetFolder(long id)
        {
            var comFolder = await RepositoryComFolder.FetchFolder(CompanyId, id, "", "");
            return comFolder;
        }

        public override async Task<ComFolder[]> GetDirectories(ComFolder comFolder, long id, ObjectStatesEnum consolidatedObjectState, string groupOruserSid, string userType)
        {
            // The object-state enum is cast to int for the repository call. The other arguments
            // are passed through unchanged.
            var comFolders = await RepositoryComFolder.GetChildFolders(comFolder, CompanyId, id, (int) consolidatedObjectState, groupOruserSid, userType);
            return comFolders.ToArray();
        }

        public override string[] GetFiles(string path)
        {
            // Always empty, so no file nodes are produced.
            return new string[] { };
        }

        public override string GetDirectoryName(string path)
        {
            var dirInfo = new DirectoryInfo(path);
            // Name is the last path segment, for example "C:\Docs\Reports" gives "Reports"; the
            // disk is not read to get it.
            return dirInfo.Name;
        }

        public override string GetFileName(string path)
        {
            var fileInfo = new FileInfo(path);
            return fileInfo.Name;

        }

        public override string GetFileSize(string path)
        {
            // Length throws for a missing file. The byte count goes to the long overload, which
            // builds the returned string.
            var preSize = new FileInfo(path).Length;
            return GetFileSize(preSize);
        }



    }
}
