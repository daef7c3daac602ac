using System;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Transactions;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Master;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Import from a native Windows folder ("NA"). Each chunk is one file record of the folder's listing:
    /// <code>
    /// &lt;file&gt;
    ///   &lt;destination&gt;&lt;targetdb&gt;CompanyDatabase&lt;/targetdb&gt;&lt;folder&gt;Clients\Acme&lt;/folder&gt;&lt;/destination&gt;
    ///   &lt;name&gt;scan.pdf&lt;/name&gt;
    ///   &lt;description&gt;...&lt;/description&gt;
    ///   &lt;documentclass&gt;Unclassified&lt;/documentclass&gt;
    /// &lt;/file&gt;
    /// </code>
    /// targetdb picks the company (read by PostDataController). folder is the path below the company's site
    /// folder; missing folders are made. name is the file in the watched folder (or a full path);
    /// description and documentclass are optional.
    /// </summary>
    public static class NaHelper
    {
        private static string GetValue(DataTable table, string columnName)
        {
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(columnName) || table.Rows[0].IsNull(columnName))
                return null;

            var value = table.Rows[0][columnName].ToString().Trim();
            return value == "" ? null : value;
        }

        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            var stringReader = new StringReader(xmlChunkModel.XmlChunk);
            var dataSet = new DataSet();
            dataSet.ReadXml(stringReader);

            var fileTable = dataSet.Tables["file"];
            var destinationTable = dataSet.Tables["destination"];

            var fileName = GetValue(fileTable, "name");
            if (fileName == null)
                throw new Exception("Missing value of File Name.");

            // The watched folder is read from the master database outside the company transaction.
            string windowsFolder;
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (var masterDbContext = new MasterDbContext())
            {
                windowsFolder = masterDbContext.MstNativeWindowsFolders.AsNoTracking()
                    .Where(p => p.Id == xmlChunkModel.ComExternalApplicationWindowsFolderId)
                    .Select(p => p.WindowsFolder)
                    .FirstOrDefault();
            }

            var filePath = XmlHelper.GetFilePath(windowsFolder, fileName);

            var folder = companyDbContext.ComFolders.AsNoTracking().First(p => p.FolderKind == (int)FolderKindsEnum.Site);

            var folderPath = GetValue(destinationTable, "folder") ?? "";
            var parts = folderPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count > 0 && string.Equals(parts[0].Trim(), folder.Name, StringComparison.OrdinalIgnoreCase))
                parts.RemoveAt(0);

            foreach (var part in parts)
            {
                var folderName = CompanyRepository.GetCleanValue(part);
                if (folderName == "")
                    continue;

                var parentId = folder.Id;
                var child = (from x in companyDbContext.ComFolders.AsNoTracking()
                             join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                             where x.ParentFolderId == parentId && x.Name == folderName
                             select x).FirstOrDefault();

                folder = child ?? XmlHelper.CreateFolder(xmlChunkModel, null, null, companyDbContext, folder, folderName,
                    null, "Unclassified", (int)FolderKindsEnum.Folder, (int)IconsEnum.Yellow, "NotApplicable");
            }

            XmlHelper.AddDocument(companyDbContext, folder, filePath, null, GetValue(fileTable, "documentclass"), GetValue(fileTable, "description"));
        }
    }
}
