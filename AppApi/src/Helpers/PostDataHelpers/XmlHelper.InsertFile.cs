using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;

namespace AppApi.Helpers.PostDataHelpers
{
  public static partial class XmlHelper
  {
    /// <summary>
    /// Finds a folder made by hand (not yet mapped to an external entity) that an incoming entity can take
    /// over. It must be live, not an entity folder, and lie exactly <paramref name="level"/> levels below
    /// <paramref name="folderId"/> (1: a child, 2: a grandchild below the letter folders). Its name is
    /// compared with <paramref name="identifier"/> by <paramref name="matchRule"/>: 0 equal, -1 the name
    /// starts with it ("^" in the expression), 1 the name ends with it ("*"). The oldest match wins.
    /// </summary>
    public static ComFolder GetUnmappedComFolder(CompanyDbContext companyDbContext, long folderId, string identifier,
      int level, int matchRule)
    {
      if (string.IsNullOrEmpty(identifier))
        return null;

      var startFolder = companyDbContext.ComFolders.AsNoTracking().FirstOrDefault(p => p.Id == folderId);
      if (startFolder == null)
        return null;

      var depth = startFolder.Depth + level;
      var entityKind = (int)FolderKindsEnum.Entity;

      var folders = companyDbContext.ComFolderLines.AsNoTracking()
        .Where(p => p.ParentFolderId == folderId && p.ChildFolderId != folderId)
        .Join(companyDbContext.ComFolders.AsNoTracking(), x => x.ChildFolderId, y => y.Id, (x, y) => y)
        .Join(companyDbContext.ComFoldersLive.AsNoTracking(), x => x.Id, y => y.Id, (x, y) => x)
        .Where(p => p.Depth == depth && p.FolderKind != entityKind);

      if (matchRule < 0)
        folders = folders.Where(p => p.Name.StartsWith(identifier));
      else if (matchRule > 0)
        folders = folders.Where(p => p.Name.EndsWith(identifier));
      else
        folders = folders.Where(p => p.Name == identifier);

      return folders.OrderBy(p => p.Id).FirstOrDefault();
    }

    /// <summary>
    /// Files a document named by an XML chunk. The expression is a set of '\'-separated segments: the
    /// first ones lead to the folder ("$Attribute" finds an entity folder by that attribute's value, a
    /// segment with '#' is processed like a folder segment of the helper's own hierarchy, and a plain
    /// segment names an existing live child folder); the last one is
    /// "fileName#documentClass[#description[#entityTypeList]]". The file is read from the watched folder
    /// the chunk came from, unless its name is a full path. The attributes of the chunk whose names start
    /// with an entity type of the list are stored on the document.
    /// </summary>
    public static ComDocument InsertFile(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext,
      DataTable attributeTable, string databaseQualifier, string expression,
      Func<XmlChunkModel, CompanyDbContext, DataTable, string, string, string> getAttributeValueByName,
      Func<XmlChunkModel, CompanyDbContext, DataTable, string, ComFolder, string, long?, ComFolder> processExpression,
      Func<CompanyDbContext, long, string, ComFolder> getChildComFolder,
      Action<XmlChunkModel, CompanyDbContext, DataTable, string, ComDocument, string, string> addAttributeValueDocument)
    {
      var segments = expression.Split('\\');

      ComFolder folder = null;
      for (var i = 0; i < segments.Length - 1; i++)
      {
        var segment = segments[i];
        if (segment.StartsWith("$") || segment.IndexOf("#", StringComparison.Ordinal) > -1)
        {
          folder = processExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, segment, null);
        }
        else
        {
          if (folder == null)
            throw new Exception("Missing parent folder for: " + segment);

          var folderName = GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, segment, getAttributeValueByName);
          folderName = CompanyRepository.GetCleanValue(folderName);
          folder = getChildComFolder(companyDbContext, folder.Id, folderName);
        }

        if (folder == null)
          throw new Exception("Specified Folder does not exist: " + segment);
      }

      if (folder == null)
        throw new Exception("Missing folder in the document expression.");

      var fileParts = segments[segments.Length - 1].Split('#');

      var fileName = GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, fileParts[0], getAttributeValueByName);
      if (string.IsNullOrWhiteSpace(fileName))
        throw new Exception("Missing value of File Name.");

      var documentClassName = fileParts.Length > 1 ? fileParts[1] : null;

      string description = null;
      if (fileParts.Length > 2)
        description = CompanyRepository.GetCleanValue(GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, fileParts[2], getAttributeValueByName));

      var windowsFolder = companyDbContext.ComExternalApplicationWindowsFolders.AsNoTracking()
        .FirstOrDefault(p => p.Id == xmlChunkModel.ComExternalApplicationWindowsFolderId);
      var filePath = GetFilePath(windowsFolder?.WindowsFolder, fileName);

      var comDocument = AddDocument(companyDbContext, folder, filePath, null, documentClassName, description);

      if (fileParts.Length > 3 && !string.IsNullOrEmpty(fileParts[3]) && attributeTable != null)
      {
        var entityTypes = fileParts[3].Split(',').Select(p => p.TrimStart('~')).Where(p => p != "").ToList();
        var attributeNames = attributeTable.Rows.Cast<DataRow>()
          .Where(p => !p.IsNull("id"))
          .Select(p => p["id"].ToString())
          .Where(p => entityTypes.Any(e => p.StartsWith(e, StringComparison.Ordinal)))
          .Distinct()
          .ToList();
        var known = companyDbContext.ComAttributes.AsNoTracking().Where(p => attributeNames.Contains(p.Name)).Select(p => p.Name).ToList();

        foreach (var attributeName in attributeNames.Where(p => known.Contains(p)))
        {
          addAttributeValueDocument(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comDocument, attributeName, null);
        }

        companyDbContext.SaveChanges();
      }

      return comDocument;
    }

    /// <summary>
    /// The full path of a file named in a chunk: a relative name is taken from the watched folder. A missing file is
    /// answered with the message on which the monitoring service keeps the record back until its file arrives.
    /// </summary>
    public static string GetFilePath(string windowsFolder, string fileName)
    {
      var filePath = fileName.Trim();
      if (!Path.IsPathRooted(filePath) && !string.IsNullOrEmpty(windowsFolder))
        filePath = Path.Combine(windowsFolder, filePath);

      if (!File.Exists(filePath))
        throw new FileNotFoundException("Specified File in XML does not exist.", fileName);

      return filePath;
    }

    /// <summary>
    /// Stores the file as a document of the folder, as the System user. A live document of the same name
    /// gets the file as its next version; otherwise a new document with version 1 is made.
    /// </summary>
    public static ComDocument AddDocument(CompanyDbContext companyDbContext, ComFolder folder, string filePath,
      string documentName, string documentClassName, string description)
    {
      var sysUser = companyDbContext.ComUsers.AsNoTracking().First(p => p.UserName == "System");
      var fileInfo = new FileInfo(filePath);
      var content = File.ReadAllBytes(filePath);
      var now = DateTimeOffset.UtcNow;

      documentName = CompanyRepository.GetCleanFileName(string.IsNullOrEmpty(documentName) ? fileInfo.Name : documentName);

      var comDocument = companyDbContext.ComDocuments.FirstOrDefault(p => p.ComFolderId == folder.Id && p.Name == documentName);
      if (comDocument != null && !companyDbContext.ComDocumentsLive.Any(p => p.Id == comDocument.Id))
      {
        // The name is taken by a deleted or archived document, so the new one gets a dated name.
        documentName = Path.GetFileNameWithoutExtension(documentName) + " - " + now.ToString("yyyyMMddHHmmssfff") + fileInfo.Extension;
        comDocument = null;
      }

      long documentVersion;
      if (comDocument == null)
      {
        var documentClass = companyDbContext.ComDocumentClasses.AsNoTracking().FirstOrDefault(p => p.Name == documentClassName)
          ?? companyDbContext.ComDocumentClasses.AsNoTracking().First(p => p.Name == "Unclassified");

        var extension = fileInfo.Extension;
        var comDocumentExtension = companyDbContext.ComDocumentExtensions.FirstOrDefault(p => p.Name == extension);
        if (comDocumentExtension == null)
        {
          comDocumentExtension = new ComDocumentExtension { Name = extension };
          companyDbContext.ComDocumentExtensions.Add(comDocumentExtension);
          companyDbContext.SaveChanges();
        }

        comDocument = new ComDocument
        {
          ComFolderId = folder.Id,
          Name = documentName,
          ComDocumentClassId = documentClass.Id,
          ComDocumentExtensionId = comDocumentExtension.Id,
          ObjectState = (int)ObjectStatesEnum.Live,
          CreatedDatetime = now,
          UploadedBy = sysUser.UserName,
          UploadedDatetime = now,
          DocumentSize = fileInfo.Length
        };
        companyDbContext.ComDocuments.Add(comDocument);
        companyDbContext.SaveChanges();

        companyDbContext.ComSimpleDocuments.Add(new ComSimpleDocument { Id = comDocument.Id });
        companyDbContext.ComDocumentsLive.Add(new ComDocumentLive { Id = comDocument.Id });
        companyDbContext.SaveChanges();

        CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.CreatedDocument,
          sysUser.Sid, sysUser.UserName,
          null, null, null, null, null, null,
          folder.Id, folder.Name, null, null, ObjectTypesEnum.Document,
          null, folder.NamePath + '?' + folder.IdPath, null, comDocument.Id, comDocument.Name, null, null, null, null);

        documentVersion = 1;
      }
      else
      {
        var documentId = comDocument.Id;
        documentVersion = (companyDbContext.ComDocumentVersions.Where(p => p.ComDocumentId == documentId)
          .Max(p => (long?)p.DocumentVersion) ?? 0) + 1;

        CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.ModifiedDocumentContent,
          sysUser.Sid, sysUser.UserName,
          null, null, null, null, null, null,
          folder.Id, folder.Name, null, null, ObjectTypesEnum.Document,
          null, folder.NamePath + '?' + folder.IdPath, null, comDocument.Id, comDocument.Name, null, null, null, null);
      }

      // The built-in DOCUMENT attributes and the columns that mirror them (size, dates, uploader).
      DataHelper.AddComDocumentDefaultAttributes(companyDbContext, comDocument, description, null, fileInfo.Length,
        new DateTimeOffset(fileInfo.CreationTimeUtc), new DateTimeOffset(fileInfo.LastWriteTimeUtc),
        sysUser.Sid, sysUser.UserName, new List<string>(), new List<string>(), false);

      var comDocumentVersion = new ComDocumentVersion
      {
        ComDocumentId = comDocument.Id,
        DocumentVersion = documentVersion,
        CreatedByComUserSid = sysUser.Sid,
        CreationDateTime = now
      };
      companyDbContext.ComDocumentVersions.Add(comDocumentVersion);
      companyDbContext.SaveChanges();

      companyDbContext.ComDocumentVersionBlobs.Add(new ComDocumentVersionBlob
      {
        Id = comDocumentVersion.Id,
        DocumentContent = content,
        DocumentPreview = new byte[0]
      });
      companyDbContext.SaveChanges();

      return comDocument;
    }
  }
}
