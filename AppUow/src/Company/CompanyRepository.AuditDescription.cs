/*
 * Updates documents, reminders and folders for the current web user, and builds the audit and
 * task-history text for those changes. The document-class, folder-colour and delink methods follow
 * the same path: read the user from HttpContext, check that the folder allows content creation and
 * modification, change tracked entities, call AddAuditEntry with Context.Database, then save once.
 * The static description builders load an activity type's format string and replace placeholders
 * such as {actor}, {folder} or {value} with hyperlink tokens of the form
 * {…-hyperlink/kind/id/name}. A value holding a '?' is read as a folder name path and id path and
 * expands to one link per folder. AddTaskHistoryEntry builds plainer text and inserts it with raw
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using AppModel;
using AppModel.Archive;
using AppModel.Company;
using AppUow.Helpers;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using Microsoft.AspNet.Identity;

namespace AppUow.Company {
  public partial class CompanyRepository : EFContextProvider<CompanyDbContext> {
    /// <summary>
    /// Sets a document's class, the class and name attributes, and possibly its name. Returns
    /// silently, with no audit, when the user lacks modify rights on the document's folder.
    /// </summary>
    public void UpdateDocumentClass(ComDocument updateComDocument, long comDocumentClassId) {
      // HttpContext.Current is only set inside a request, so this method cannot run from
      // background code.
      var currentUserId = HttpContext.Current.User.Identity.GetUserId();
      var currentUserName = HttpContext.Current.User.Identity.GetUserName();
      // Read-only lookup; First throws if no class has this id, before any permission check or
      // change.
      var dClass = Context.ComDocumentClasses.AsNoTracking().First(p => p.Id == comDocumentClassId);
      var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, updateComDocument.ComFolderId,
        currentUserId);
      if (!allowedOperations.Contains((long) FolderOperationsEnum.ContentCreationAndModification)) return;
      var documentClassAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT CLASS");
      var documentNameAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT NAME");
      var documentExtensionAttribute = Context.ComAttributes.AsNoTracking().First(p => p.Name == "DOCUMENT EXTENSION");

      // Loaded with change tracking, so the Name and ComDocumentClassId assignments below are
      // saved by SaveChanges.
      var comDocument = Context.ComDocuments
        .Include("ComDocumentAttributes")
        .Where(p => p.Id == updateComDocument.Id).First();

      // The class attribute row must already exist, because First throws rather than creating it.
      // Folder colour, by contrast, adds a missing row.
      var attr = Context.ComDocumentAttributes.First(p =>
        p.ComDocumentId == comDocument.Id && p.ComAttribute.Id == documentClassAttribute.Id);
      attr.StringValue = GetCleanValue(dClass.Name);

      string newDocumentName = null;
      // A null or empty pattern keeps the document's current name. Any other pattern produces a
      // new name from the class and the loaded document.
      if ((dClass.FileNamingPattern != null) && (dClass.FileNamingPattern != "")) {
        newDocumentName = GetDocumentNameFromPattern(Context, dClass, comDocument);
      }
      else {
        newDocumentName = comDocument.Name;
      }

      var documentNameAttr = Context.ComDocumentAttributes.First(p =>
        p.ComDocumentId == comDocument.Id && p.ComAttribute.Id == documentNameAttribute.Id);
      
      // The attribute stores the GetCleanValue form, while the entity's Name stores the
      // GetCleanFileName form of the same name.
      documentNameAttr.StringValue = GetCleanValue(newDocumentName);
      comDocument.Name = GetCleanFileName(newDocumentName);

      comDocument.ComDocumentClassId = dClass.Id;

      // The audit records "Document Class" as the property and the class name as the value. The
      // document name passed is the caller's updateComDocument.Name, not the newly computed name.
      AddAuditEntry(Context.Database,
        ComActivityTypesEnum.UpdatedDocumentAttribute,
        currentUserId,
        currentUserName,
        null,
        null,
        null,
        null,
        null,
        null,
        updateComDocument.ComFolderId,
        null,
        null,
        null,
        ObjectTypesEnum.None,
        "Document Class",
        dClass.Name,
        null,
        updateComDocument.Id,
        updateComDocument.Name,
        null,
        null,
        null,
        null);
      Context.SaveChanges();
    }

    /// <summary>
    /// No permission check is made. Every field is overwritten, including with null, and First
    /// throws if the reminder id does not exist.
    /// </summary>
    public void UpdateReminder(long comReminderId, DateTimeOffset? eventStartDate, DateTimeOffset? eventEndDate,
      string memoText, DateTimeOffset? remindOn, bool isDismiss) {
      var reminder = Context.ComReminders.First(q => q.Id == comReminderId);
      reminder.MemoText = memoText;
      reminder.EventEndDate = eventEndDate;
      reminder.EventStartDate = eventStartDate;
      reminder.RemindOn = remindOn;
      reminder.IsDismissed = isDismiss;
      Context.SaveChanges();
    }

    /// <summary>
    /// Sets a folder's icon and stores the icon's base file name as the folder colour attribute.
    /// Returns silently on missing rights, a rejected folder kind, or a linked folder.
    /// </summary>
    public void UpdateFolderColor(ComFolder comFolder, long comIconId) {
      var currentUserId = HttpContext.Current.User.Identity.GetUserId();
      var currentUserName = HttpContext.Current.User.Identity.GetUserName();
      var icon = Context.ComIcons.AsNoTracking().First(p => p.Id == comIconId);
      var folderColor = Context.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER COLOUR");

      var attributes = new List<long> {folderColor.Id};
      var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comFolder.Id, currentUserId);
      if (!allowedOperations.Contains((long) FolderOperationsEnum.ContentCreationAndModification)) return;
      // The kind is read from the caller's comFolder object, not reloaded. Special, shared,
      // virtual-root and Nordetra folders are refused.
      if (!(comFolder.FolderKind != (long) FolderKindsEnum.Special &&
            comFolder.FolderKind != (long) FolderKindsEnum.SharedFolder &&
            comFolder.FolderKind != (long) FolderKindsEnum.VirtualRoot) ||
          comFolder.FolderKind == (long) FolderKindsEnum.Nordetra) {
        //Invalid folder kind
        return;
      }

      var folderLinkStatus =
        Context.ComAttributes.First(p => p.Name == "FOLDER LINK STATUS");
      var fAttr = Context.ComFolderAttributes.FirstOrDefault(q =>
        q.ComAttributeId == folderLinkStatus.Id && q.ComFolderId == comFolder.Id);
      // Only the exact string "Linked" blocks the change. A missing attribute row or any other
      // status lets it through.
      if (fAttr != null && fAttr.StringValue == "Linked") {
        //Invalid operation because it is a Linked folder
        return;
      }

      // The audit is written before the folder is reloaded and changed, and it records the full
      // icon ImageSource as the value.
      AddAuditEntry(Context.Database,
        ComActivityTypesEnum.UpdatedProperty,
        currentUserId,
        currentUserName,
        null,
        null,
        null,
        null,
        null,
        null,
        comFolder.Id,
        comFolder.Name,
        null,
        null,
        ObjectTypesEnum.None,
        "FOLDER COLOR",
        icon.ImageSource,
        null,
        null,
        null,
        null,
        null,
        null,
        null);
      //Update icon id
      var update = Context.ComFolders.Include("ComFolderAttributes")
        .Where(p =>
          p.Id == comFolder.Id).First();
      // A folder may have no colour attribute yet. In that case the else branch adds one instead
      // of updating it.
      var attr = Context.ComFolderAttributes.FirstOrDefault(p =>
        p.ComFolderId == comFolder.Id && p.ComAttribute.Id == folderColor.Id);

      // The colour is the text before the first dot, uppercased. For example "green.png" gives
      // "GREEN", and a name with no dot is used whole.
      if (attr != null) {
        //Update folder color
        attr.StringValue = Convert.ToString(icon.ImageSource.Split('.').GetValue(0)).ToUpper();
      }
      else {
        var attrFolderColor = new ComFolderAttribute {
          ComAttributeId = folderColor.Id,
          ComFolderId = comFolder.Id,
          StringValue = Convert.ToString(icon.ImageSource.Split('.').GetValue(0)).ToUpper()
        };
        Context.ComFolderAttributes.Add(attrFolderColor);
      }

      // The icon is set on the tracked entity loaded above, not on the comFolder parameter, so the
      // change reaches the database.
      update.ComIconId = comIconId;
      Context.SaveChanges();
    }

    /// <summary>
    /// Builds audit text from string ids. Unlike GetDescription, it caches activity types, and any
    /// object placeholder without an id and name is removed, not left in the text.
    /// </summary>
    public static string GetDescriptionForAudit(Database database, ComActivityTypesEnum activityTypeId, string actorUserSid, string actorName,
      string auditObjectUserSid, string auditObjectUserName,
      string auditObjectGroupId, string auditObjectGroupName, string auditObjectFolderRoleId,
      string auditObjectFolderRoleName,
      string auditObjectFolderId, string auditObjectFolderName, string auditObjectRoleId, string auditObjectRoleName,
      ObjectTypesEnum objecttype, string property, string value, long? auditObjectFolderId2, string auditObjectDocumentId, string auditObjectDocumentName,
      string auditObjectArchiveDatabaseId, string auditObjectArchiveDatabaseName, string value1) {
      // The cache is keyed by the activity id as an int. On a miss the row is queried once and
      // stored, and First throws if the id has no row.
      if (!ActivityTypeCache.TryGetValue((int)activityTypeId, out var type))
      {
        type = database.SqlQuery<ComActivityType>(@"select * from comactivitytype where id = @p0", (int)activityTypeId).First();
        ActivityTypeCache[(int)activityTypeId] = type;
      }
      var description = new StringBuilder(type.FormatString);

      // {actor} is always replaced. With sid "S1" and name "Ann" it becomes
      // {…-hyperlink/user/S1/Ann}, and null parts concatenate as empty.
      ReplacePlaceholder(description, "{actor}", "{veltevik-hyperlink/user/" + actorUserSid + "/" + actorName + "}");

      // #objecttype# becomes the enum member name in lower case. It is left untouched when the
      // type is None.
      if (objecttype != ObjectTypesEnum.None) ReplacePlaceholder(description, "#objecttype#", objecttype.ToString().ToLower());

      ReplaceIfNotNull(description, "{user}", "user", auditObjectUserSid, auditObjectUserName);
      ReplaceIfNotNull(description, "{role}", "role", auditObjectRoleId, auditObjectRoleName);
      ReplaceIfNotNull(description, "{group}", "group", auditObjectGroupId, auditObjectGroupName);
      ReplaceIfNotNull(description, "{folderrole}", "folderrole", auditObjectFolderRoleId, auditObjectFolderRoleName);
      ReplaceIfNotNull(description, "{folder}", "folder", auditObjectFolderId, auditObjectFolderName);
      ReplaceIfNotNull(description, "{document}", "document", auditObjectDocumentId, auditObjectDocumentName);
      ReplaceIfNotNull(description, "{archivedatabase}", "archivedatabase", auditObjectArchiveDatabaseId, auditObjectArchiveDatabaseName);

      // Favourite activities link to their own activity type id, with the fixed label Favourites.
      if (activityTypeId == ComActivityTypesEnum.CreatedFavourite ||
          activityTypeId == ComActivityTypesEnum.RemovedFavourite)
      {
        // In the interpolated string, doubled braces emit the literal { and } of the token.
        ReplacePlaceholder(description, "{activitytype}", $"{{veltevik-hyperlink/activitytype/{(int)activityTypeId}/Favourites}}");
      }

      if (property != null) ReplacePlaceholder(description, "{property}", property);

      // Both values are expanded as folder paths only when the first folder id is present; the
      // second folder id is not consulted.
      ReplaceFolderPath(description, "{value}", value, auditObjectFolderId);
      ReplaceFolderPath(description, "{value1}", value1, auditObjectFolderId);

      return description.ToString();
    }

    private static void ReplacePlaceholder(StringBuilder builder, string placeholder, string replacement)
    {
      builder.Replace(placeholder, replacement);
    }

    /// <summary>
    /// The id must be non-empty and the name non-null. An empty name still yields a link ending in
    /// "/}", while any other case deletes the placeholder.
    /// </summary>
    private static void ReplaceIfNotNull(StringBuilder builder, string placeholder, string type, string id, string name)
    {
      if (!string.IsNullOrEmpty(id) && name != null)
      {
        ReplacePlaceholder(builder, placeholder, "{veltevik-hyperlink/" + type + "/" + id + "/" + name + "}");
      }
      else
      {
        builder.Replace(placeholder, "");
      }
    }

    private static void ReplaceFolderPath(StringBuilder builder, string placeholder, string value, string folderId)
    {
      // Without a value or folder id, the placeholder becomes the value as-is, or empty when the
      // value is null.
      if (value != null && !string.IsNullOrEmpty(folderId))
      {
        // "Root\Sub\?1\7\" splits into "Root\Sub\" and "1\7\"; trimmed and split, these give names
        // Root, Sub and ids 1, 7.
        var tokens = value.Split('?');
        // A value with no '?' is inserted as plain text. Text after a second '?' is ignored.
        if (tokens.Length > 1)
        {
          var namePathTokens = tokens[0].TrimEnd('\\').Split('\\');
          var idPathTokens = tokens[1].TrimEnd('\\').Split('\\');
          var sb = new StringBuilder();

          for (var i = 0; i < namePathTokens.Length; i++)
          {
            // Names and ids are paired by index, so the id path needs at least as many segments as
            // the name path. Links are joined by single backslashes, with none after the last.
            sb.Append("{veltevik-hyperlink/folder/" + idPathTokens[i] + "/" + namePathTokens[i] + "}");

            if (i < namePathTokens.Length - 1)
            {
              sb.Append("\\");
            }
          }

          ReplacePlaceholder(builder, placeholder, sb.ToString());
        }
        else
        {
          ReplacePlaceholder(builder, placeholder, value);
        }
      }
      else
      {
        ReplacePlaceholder(builder, placeholder, value ?? "");
      }
    }

    /// <summary>
    /// Older variant with typed ids, no cache and no clearing of unused placeholders except
    /// {document}. Object placeholders whose id is null stay in the returned text.
    /// </summary>
    public static string GetDescription(Database database, ComActivityTypesEnum activityTypeId, string actorUserSid, string actorName,
      string auditObjectUserSid = null, string auditObjectUserName = null,
      long? auditObjectGroupId = null, string auditObjectGroupName = null, long? auditObjectFolderRoleId = null,
      string auditObjectFolderRoleName = null,
      long? auditObjectFolderId = null, string auditObjectFolderName = null, string auditObjectRoleId = null, string auditObjectRoleName = null,
      ObjectTypesEnum objecttype = ObjectTypesEnum.None, string property = null, string value = null, long? auditObjectFolderId2 = null, long? auditObjectDocumentId = null, string auditObjectDocumentName = null,
      long? auditObjectArchiveDatabaseId = null, string auditObjectArchiveDatabaseName = null, string value1 = null) {
      // Queries the activity type on every call; First throws if the id has no row.
      var type = database.SqlQuery<ComActivityType>(@"select * from comactivitytype where id = @p0", (int) activityTypeId)
        .First();

      var description = type.FormatString;

      if (objecttype != ObjectTypesEnum.None) {
        description = description.Replace("#objecttype#", objecttype.ToString().ToLower());
      }

      description = description.Replace("{actor}", "{veltevik-hyperlink/user/" + actorUserSid + "/" + actorName + "}");

      if (auditObjectUserSid != null) {
        description = description.Replace("{user}",
          "{veltevik-hyperlink/user/" + auditObjectUserSid + "/" + auditObjectUserName + "}");
      }

      if (auditObjectRoleId != null) {
        description = description.Replace("{role}",
          "{veltevik-hyperlink/role/" + auditObjectRoleId + "/" + auditObjectRoleName +
          "}");
      }

      if (auditObjectGroupId != null) {
        description = description.Replace("{group}",
          "{veltevik-hyperlink/group/" + auditObjectGroupId?.ToString() + "/" + auditObjectGroupName +
          "}");
      }

      if (auditObjectFolderRoleId != null) {
        description = description.Replace("{folderrole}",
          "{veltevik-hyperlink/folderrole/" + auditObjectFolderRoleId?.ToString() + "/" + auditObjectFolderRoleName + "}");
      }

      // A folder link needs both the id and the name. Otherwise {folder} is left unreplaced.
      if (auditObjectFolderId != null && auditObjectFolderName != null) {
        description = description.Replace("{folder}",
          "{veltevik-hyperlink/folder/" + auditObjectFolderId?.ToString() + "/" + auditObjectFolderName + "}");
      }

      // A null document id removes {document}, so documentless activities show no leftover token.
      if (auditObjectDocumentId != null) {
        description = description.Replace("{document}",
          "{veltevik-hyperlink/document/" + auditObjectDocumentId?.ToString() + "/" + auditObjectDocumentName + "}");
      }
      else if (auditObjectDocumentId == null) {
        description = description.Replace("{document}", "");
      }

      if (auditObjectArchiveDatabaseId != null) {
        description = description.Replace("{archivedatabase}",
          "{veltevik-hyperlink/archivedatabase/" + auditObjectArchiveDatabaseId?.ToString() + "/" +
          auditObjectArchiveDatabaseName + "}");
      }

      if (activityTypeId == ComActivityTypesEnum.CreatedFavourite ||
          activityTypeId == ComActivityTypesEnum.RemovedFavourite) {
        description = description.Replace("{activitytype}",
          "{veltevik-hyperlink/activitytype/" + ((int) activityTypeId).ToString() + "/Favourites}");
      }

      if (property != null) {
        description = description.Replace("{property}", property);
      }

      if (value != null) {
        // {value} is read as a folder path only when a folder id is given. Otherwise the raw value
        // is inserted.
        if (auditObjectFolderId != null) {
          var tokens = value.Split('?');
          if (tokens.Length > 1) {
            var folderDescHyperlinkValue = "";
            // The last character of each path is dropped whatever it is, so both paths are
            // expected to end with one backslash. An empty name path before '?' would throw here.
            var namePathTokens = tokens[0].Substring(0, tokens[0].Length - 1).Split('\\');
            var idPathTokens = tokens[1].Substring(0, tokens[1].Length - 1).Split('\\');

            for (var i = 0; i < namePathTokens.Count(); i++) {
              folderDescHyperlinkValue = folderDescHyperlinkValue + "{veltevik-hyperlink/folder/" + idPathTokens[i] + "/" +
                                         namePathTokens[i] + "}";
              if (i < (namePathTokens.Length - 1)) {
                folderDescHyperlinkValue += "\\";
              }
            }

            description = description.Replace("{value}", folderDescHyperlinkValue);
          }
          else {
            description = description.Replace("{value}", value);
          }
        }
        else {
          description = description.Replace("{value}", value);
        }
      }

      // {value1} is expanded as a path whenever it holds a '?', regardless of the folder id.
      if (value1 != null) {
        var tokens = value1.Split('?');
        if (tokens.Length > 1) {
          var folderDescHyperlinkValue1 = "";
          var namePathTokens = tokens[0].Substring(0, tokens[0].Length - 1).Split('\\');
          var idPathTokens = tokens[1].Substring(0, tokens[1].Length - 1).Split('\\');

          for (var i = 0; i < namePathTokens.Count(); i++) {
            folderDescHyperlinkValue1 = folderDescHyperlinkValue1 + "{veltevik-hyperlink/folder/" + idPathTokens[i] + "/" +
                                        namePathTokens[i] + "}";
            if (i < (namePathTokens.Length - 1)) {
              folderDescHyperlinkValue1 += "\\";
            }
          }

          description = description.Replace("{value1}", folderDescHyperlinkValue1);
        }
        else {
          description = description.Replace("{value1}", value1);
        }
      }

      return description;
    }

    /// <summary>
    /// Writes one task-history row with raw SQL. The actor appears as a plain name, not a
    /// hyperlink, and the row is independent of the Context's change tracking and SaveChanges.
    /// </summary>
    public static void AddTaskHistoryEntry(Database database, ComActivityTypesEnum activityTypeId, string actorUserSid,
      string actorName, long taskId, string value = null, string value1 = null) {
      try {
        var type = database.SqlQuery<ComActivityType>(@"select * from comactivitytype where id = @p0", (int) activityTypeId)
          .First();

        var description = type.FormatString;
        description = description.Replace("{actor}", actorName);

        if (value != null) {
          description = description.Replace("{value}", value);
        }

        if (value1 != null) {
          description = description.Replace("{value1}", value1);
        }

        // The entity only gathers the column values for the parameters and is never added to the
        // Context.
        var history = new ComTaskHistoryEntry {
          ComActivityTypeId = type.Id,
          ActorSid = actorUserSid,
          ComTaskId = taskId,
          Description = description,
          AuditDateTime = DateTimeOffset.UtcNow
        };

        var insert =
          @"insert into ComTaskHistoryEntry(ComActivityTypeId,ActorSid, ComTaskId, Description, AuditDateTime) values (@ComActivityTypeId, @ActorSid, @ComTaskId, @Description, @AuditDateTime)";
        database.ExecuteSqlCommand(insert,
          new SqlParameter("@ComActivityTypeId", history.ComActivityTypeId),
          new SqlParameter("@ActorSid", history.ActorSid),
          new SqlParameter("@ComTaskId", history.ComTaskId),
          new SqlParameter("@Description", history.Description),
          new SqlParameter("@AuditDateTime", history.AuditDateTime));
      }
      catch (Exception) {
        throw;
      }
    }

    /// <summary>
    /// Marks a linked folder as delinked and audits it. It does nothing, without an audit, when
    /// rights are missing or the status is not exactly "Linked".
    /// </summary>
    public void DelinkFolders(ComFolder comFolder) {
      var currentUserId = HttpContext.Current.User.Identity.GetUserId();
      var currentUserName = HttpContext.Current.User.Identity.GetUserName();
      var folderLinkStatus =
        Context.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER LINK STATUS");
     
      var attributes = new List<long> { folderLinkStatus.Id };

      var allowedOperations = ComFolderQueryHelper.GetAllowedOperations(Context, comFolder.Id, currentUserId);
      if (!allowedOperations.Contains((long) FolderOperationsEnum.ContentCreationAndModification)) return;

      var folderLinkStatusAttr =
        Context.ComAttributes.First(p => p.Name == "FOLDER LINK STATUS");
      // Tracked query, so changing StringValue below is persisted by SaveChanges.
      var folderAttr = Context.ComFolderAttributes.FirstOrDefault(q =>
        q.ComAttributeId == folderLinkStatusAttr.Id && q.ComFolderId == comFolder.Id);
      if (folderAttr != null && folderAttr.StringValue == "Linked") {
        // The value is the name path with any '?' removed, then '?', then the id path. This is the
        // format the description builders split into per-folder links, and stripping '?' keeps the
        // split point unique. The parent folder id goes in the second folder id slot.
        AddAuditEntry(Context.Database,
          ComActivityTypesEnum.DelinkedFolder,
          currentUserId,
          currentUserName,
          null,
          null,
          null,
          null,
          null,
          null,
          comFolder.Id,
          null,
          null,
          null,
          ObjectTypesEnum.None,
          null,
          comFolder.NamePath.Replace("?", "") + '?' + comFolder.IdPath,
          comFolder.ParentFolderId,
          null,
          null,
          null,
          null,
          null,
          null
        );

        folderAttr.StringValue = "Delinked";
        Context.SaveChanges();
      }
    }
  }
}
