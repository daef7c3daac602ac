/*
 * Writes one audit record to the comauditentry table. It loads the activity type's format string,
 * fills that string's placeholders with hyperlink tokens or plain names built from the supplied
 * ids and names, and then inserts the row with parameterised SQL. The method is static and works
 * only through the Database it is given, so it shares no repository state. Every step runs in
 * order within the one call.
 */
using AppModel.Company;
using System.Linq;
using Breeze.ContextProvider.EF6;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Management;
using Z.EntityFramework.Extensions;
using AppModel;

namespace AppUow.Company
{
    public partial class CompanyRepository : EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Each placeholder is filled only when its argument is present, and any placeholder not
        /// handled stays in the text as written. A link token has the form
        /// {veltevik-hyperlink/kind/id/name}. A null name becomes an empty string in the token, so
        /// user sid "s1" with no name gives {veltevik-hyperlink/user/s1/}.
        /// </summary>
        public static void AddAuditEntry(System.Data.Entity.Database database, ComActivityTypesEnum activityTypeId, string actorUserSid, string actorName, string auditObjectUserSid = null,
            string auditObjectUserName = null, long? auditObjectGroupId = null, string auditObjectGroupName = null,
            long? auditObjectFolderRoleId = null, string auditObjectFolderRoleName = null,
            long? auditObjectFolderId = null, string auditObjectFolderName = null,
            string auditObjectRoleId = null, string auditObjectRoleName = null, ObjectTypesEnum objecttype = ObjectTypesEnum.None, string property = null, string value = null, long? auditObjectFolderId2 = null, long? auditObjectDocumentId = null, string auditObjectDocumentName = null,
            long? auditObjectArchiveDatabaseId = null, string auditObjectArchiveDatabaseName = null, string value1 = null, long? auditObjectFolderId3 = null)
        {
            // The enum's integer value is the key looked up in comactivitytype, passed as a
            // parameter rather than joined into the SQL text.
            var comActivityTypes = database.SqlQuery<ComActivityType>("select * from comactivitytype where id = @p0", (int)activityTypeId);
            // First throws when no row has that id, so an unknown activity type stops the method
            // before anything is inserted.
            var comActivityType = comActivityTypes.First();
            var description = comActivityType.FormatString;
            // With ObjectTypesEnum.None the #objecttype# marker is left in the description;
            // otherwise it becomes the enum member's name in lower case.
            if (objecttype != ObjectTypesEnum.None)
                description = description.Replace("#objecttype#", objecttype.ToString().ToLower());
            // The actor link is always built, even when the sid or name is null.
            description = description.Replace("{actor}", "{veltevik-hyperlink/user/" + actorUserSid + "/" + actorName + "}");
            if (auditObjectUserSid != null)
                description = description.Replace("{user}", "{veltevik-hyperlink/user/" + auditObjectUserSid + "/" + auditObjectUserName + "}");
            if (auditObjectRoleId != null)
                description = description.Replace("{role}", "{veltevik-hyperlink/role/" + auditObjectRoleId + "/" + auditObjectRoleName + "}");
            if (auditObjectGroupId.HasValue)
                description = description.Replace("{group}", "{veltevik-hyperlink/group/" + auditObjectGroupId.Value.ToString() + "/" + auditObjectGroupName + "}");
            if (auditObjectFolderRoleId.HasValue)
                description = description.Replace("{folderrole}", "{veltevik-hyperlink/folderrole/" + auditObjectFolderRoleId.Value.ToString() + "/" + auditObjectFolderRoleName + "}");

            // The folder has three cases. An id and a name give a link, and no id gives the plain
            // name or an empty string. An id without a name matches neither branch, so {folder} is
            // left untouched.
            if (auditObjectFolderId.HasValue && auditObjectFolderName != null)
                description = description.Replace("{folder}", "{veltevik-hyperlink/folder/" + auditObjectFolderId.Value.ToString() + "/" + auditObjectFolderName + "}");
            else
            if (auditObjectFolderId == null)
            {
                if (auditObjectFolderName != null)
                    description = description.Replace("{folder}", auditObjectFolderName);
                else
                    description = description.Replace("{folder}", "");
            }

            // Unlike the folder case, any document id gives a link, even with a null name. With no
            // id the placeholder becomes the plain name or is removed.
            if (auditObjectDocumentId.HasValue)
                description = description.Replace("{document}", "{veltevik-hyperlink/document/" + auditObjectDocumentId.Value.ToString() + "/" + auditObjectDocumentName + "}");
            else
            if (auditObjectDocumentId == null)
            {
                if (auditObjectDocumentName != null)
                    description = description.Replace("{document}", auditObjectDocumentName);
                else
                    description = description.Replace("{document}", "");
            }

            // Without an archive database id, {archivedatabase} stays in the text unchanged.
            if (auditObjectArchiveDatabaseId.HasValue)
                description = description.Replace("{archivedatabase}", "{veltevik-hyperlink/archivedatabase/" + auditObjectArchiveDatabaseId.Value.ToString() + "/" + auditObjectArchiveDatabaseName + "}");
            // Only the two favourite activity types get an activity type link, using the enum's
            // integer value and the fixed label Favourites.
            if (activityTypeId == ComActivityTypesEnum.CreatedFavourite || activityTypeId == ComActivityTypesEnum.RemovedFavourite)
                description = description.Replace("{activitytype}", "{veltevik-hyperlink/activitytype/" + ((int)activityTypeId).ToString() + "/Favourites}");

            // The property text goes in verbatim, with no link wrapping.
            if (property != null)
                description = description.Replace("{property}", property);
            if (value != null)
            {
                // The value is taken as two '?'-separated halves, folder names then folder ids,
                // each ending in one trailing character that is dropped. For example "A\B\?1\2\"
                // gives "{veltevik-hyperlink/folder/1/A}\{veltevik-hyperlink/folder/2/B}". The id half must
                // hold at least as many segments as the name half, and neither half may be empty,
                // or Substring or the index throws.
                if (auditObjectFolderId.HasValue)
                {
                    // Only the first two '?'-separated parts are read, and any further parts are
                    // ignored.
                    string[] arr = value.Split('?');
                    // A value with no '?' cannot be split into names and ids, so the raw text is
                    // inserted instead.
                    if (arr.Length > 1)
                    {
                        string l = "";
                        string[] tokensA = arr[0].Substring(0, arr[0].Length - 1).Split('\\');
                        string[] tokensB = arr[1].Substring(0, arr[1].Length - 1).Split('\\');
                        // The loop length comes from the name half, so extra ids in the id half
                        // are ignored. For "A\?1\2\" the result is just
                        // {veltevik-hyperlink/folder/1/A}.
                        for (int i = 0; i < tokensA.Count(); i++)
                        {
                            l += "{veltevik-hyperlink/folder/" + tokensB[i] + "/" + tokensA[i] + "}";
                            if (i < tokensA.Length - 1)
                                l += @"\";
                        }
                        description = description.Replace("{value}", l);
                    }
                    else
                        description = description.Replace("{value}", value);
                }
                else
                    description = description.Replace("{value}", value);
            }

            // value1 is parsed the same way as value, but it does not depend on
            // auditObjectFolderId being set.
            if (value1 != null)
            {
                // Splitting on '?' gives names in the first part and ids in the second, each
                // ending in a character that is dropped.
                string[] arr = value1.Split('?');
                if (arr.Length > 1)
                {
                    string l = "";
                    string[] tokensA = arr[0].Substring(0, arr[0].Length - 1).Split('\\');
                    string[] tokensB = arr[1].Substring(0, arr[1].Length - 1).Split('\\');
                    for (int i = 0; i < tokensA.Count(); i++)
                    {
                        l += "{veltevik-hyperlink/folder/" + tokensB[i] + "/" + tokensA[i] + "}";
                        if (i < tokensA.Length - 1)
                            l += @"\";
                    }
                    description = description.Replace("{value1}", l);
                }
                else
                    description = description.Replace("{value1}", value1);
            }

            // The folder id is cleared only after the description is built. For this activity type
            // the text can still hold a folder link while the stored AuditObjectFolderId is NULL.
            if (activityTypeId == ComActivityTypesEnum.AddRemoveHideFolder)
                auditObjectFolderId = null;




            // This object only gathers the values for the SQL parameters. It is never added to a
            // context, so the insert below is the only write. The timestamp is taken in UTC at
            // this point.
            var comAuditEntry = new ComAuditEntry
            {
                ComActivityTypeId = comActivityType.Id,
                ActorSid = actorUserSid,
                AuditObjectUserSid = auditObjectUserSid,
                AuditObjectRoleSid = auditObjectRoleId,
                AuditObjectGroupId = auditObjectGroupId,
                AuditObjectFolderRoleId = auditObjectFolderRoleId,
                AuditObjectFolderId = auditObjectFolderId,
                Description = description,
                AuditDateTime = DateTimeOffset.UtcNow,
                AuditObjectFolderId2 = auditObjectFolderId2,
                AuditObjectFolderId3=auditObjectFolderId3,
                AuditObjectDocumentId = auditObjectDocumentId,
                AuditObjectArchiveDatabaseId=auditObjectArchiveDatabaseId
            };
            // The column list and the values list must stay in the same order, and each named
            // parameter must match a SqlParameter passed below.
            var query = "insert into comauditentry (ComActivityTypeId, ActorSid, AuditObjectUserSid, AuditObjectRoleSid, AuditObjectGroupId, AuditObjectFolderRoleId, AuditObjectFolderId, Description, AuditDateTime,AuditObjectFolderId2,AuditObjectFolderId3,AuditObjectDocumentId,AuditObjectArchiveDatabaseId) values (@ComActivityTypeId, @ActorSid, @AuditObjectUserSid, @AuditObjectRoleSid, @AuditObjectGroupId, @AuditObjectFolderRoleId, @AuditObjectFolderId, @Description, @AuditDateTime,@AuditObjectFolderId2,@AuditObjectFolderId3,@AuditObjectDocumentId,@AuditObjectArchiveDatabaseId)";
            // Each nullable value is turned into DBNull.Value, because a SqlParameter whose value
            // is null is treated as not supplied. ActorSid and Description are passed without this
            // conversion, so callers are expected to give a non-null actor sid.
            database.ExecuteSqlCommand(query, new SqlParameter("@ComActivityTypeId", comAuditEntry.ComActivityTypeId), new SqlParameter("@ActorSid", comAuditEntry.ActorSid), new SqlParameter("@AuditObjectUserSid", comAuditEntry.AuditObjectUserSid ?? (object)DBNull.Value), new SqlParameter("@AuditObjectRoleSid", comAuditEntry.AuditObjectRoleSid ?? (object)DBNull.Value), new SqlParameter("@AuditObjectGroupId", comAuditEntry.AuditObjectGroupId ?? (object)DBNull.Value), new SqlParameter("@AuditObjectFolderRoleId", comAuditEntry.AuditObjectFolderRoleId ?? (object)DBNull.Value), new SqlParameter("@AuditObjectFolderId", comAuditEntry.AuditObjectFolderId ?? (object)DBNull.Value), new SqlParameter("@Description", comAuditEntry.Description), new SqlParameter("@AuditDateTime", comAuditEntry.AuditDateTime), new SqlParameter("@AuditObjectFolderId2", comAuditEntry.AuditObjectFolderId2 ?? (object)DBNull.Value), new SqlParameter("@AuditObjectFolderId3", comAuditEntry.AuditObjectFolderId3 ?? (object)DBNull.Value), new SqlParameter("@AuditObjectDocumentId", comAuditEntry.AuditObjectDocumentId ?? (object)DBNull.Value), new SqlParameter("@AuditObjectArchiveDatabaseId", comAuditEntry.AuditObjectArchiveDatabaseId ?? (object)DBNull.Value));
        }




    }
}
