/*
 * Turns one XML chunk that describes an external-application entity into folder and attribute
 * changes in the company database. ProcessXmlChunk reads the chunk into "application", "entity"
 * and "attribute" tables and checks the database qualifier through GetDatabaseQualifier. It then
 * either loads a folder-hierarchy expression from ComExternalApplicationFeatures or, when a client
 * is deleted, archives that client's folder. SynchronizeFolderHierarchy splits the expression on
 * backslashes, anchors at a root folder and a first-letter group folder, and passes each segment
 * to ProcessExpression. ProcessExpression finds, maps, creates or relocates the child folder and
 * calls SynchronizeFolder, which writes attribute values and saves. GetAttributeValue_ByName is
 * the shared value lookup; it also goes to XmlHelper.GetValueFromExpression as a callback, and
 * every lookup rewrites the attribute table's DefaultView.RowFilter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Xml;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Z.EntityFramework.Plus;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Holds no state of its own: the model, the context, the attribute table and the qualifier are
    /// passed down explicitly on every call.
    /// </summary>
    public static class WbHelper
    {
        /// <summary>
        /// Returns the "database" column of the first application row unchanged, after confirming
        /// that the "WB" external application row exists and is enabled; applicationTable must be
        /// non-null and have at least one row.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            // The database value is checked before the application row, so a chunk without a
            // database reports that error even if support is disabled.
            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw new Exception("Missing value of Application Database.");
            }
            string externalDatabase = applicationTable.Rows[0]["database"].ToString();

            // Read-only lookup, so the row is not tracked and no later SaveChanges touches it.
            ComExternalApplication comExternalApplication = companyDbContext.ComExternalApplications.AsNoTracking()
                .FirstOrDefault(p => p.Cd == "WB");
            if (comExternalApplication == null)
            {
                throw new Exception("Unknown Application Id: WB");
            }
            if (!comExternalApplication.IsEnabled)
            {
                throw new Exception("Support for Application: WB is not enabled.");
            }
            return externalDatabase;
        }

        /// <summary>
        /// Resolves an attribute name to its text value. A leading "?" marks the name optional. Two
        /// names are computed rather than read, and every other name is looked up by the "id"
        /// column of the attribute table, returning its "value" column. A missing or empty value
        /// returns "" when the name is optional and throws otherwise, so callers never get null
        /// back.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            // Example: "?WB-ClientName" sets isOptional and continues with "WB-ClientName";
            // without the prefix, a missing value throws at the end.
            bool isOptional = attributeName.StartsWith("?");
            if (isOptional)
            {
                attributeName = attributeName.Substring(1);
            }
            // ExternalDatabase comes from the qualifier passed in, not from the table, so the
            // optional flag does not matter for it.
            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier;
            }
            else if (attributeName == "WB-ClientUniqueHandle")
            {
                // The recursive call has no "?" prefix, so a missing WB-ClientUniqueID throws
                // inside it, even when the handle itself was requested as optional.
                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable,
                   databaseQualifier, "WB-ClientUniqueID");
                if (string.IsNullOrEmpty(attributeValue))
                {
                    throw new Exception("Missing value for WB-ClientUniqueHandle.");
                }
                // Example: ID "123", windows folder 5 and qualifier "DB1" give "123-VELTEVIK-5-DB1";
                // the same client therefore gets distinct handles per folder and database.
                string calculatedUniqueHandle = attributeValue + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return calculatedUniqueHandle;
            }
            else
            {
                string nullCheckedStringValue = null;
                // The filter is stored on the table's shared DefaultView and stays in place after
                // the call; each lookup overwrites it, so code reading that view must not expect
                // an earlier filter to survive.
                attributeTable.DefaultView.RowFilter = "id = '" + attributeName + "'";
                // If several rows share the id, the first row in the view is used.
                if (attributeTable.DefaultView.Count > 0)
                {
                    // Convert.ToString turns DBNull into an empty string, so a present row with no
                    // value is treated the same as an empty value.
                    string stringValue = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        nullCheckedStringValue = "";
                    }
                    else
                    {
                        nullCheckedStringValue = stringValue;
                    }
                }
                else
                {
                    // WB-ClientCode falls back to a WB-ClientNewCode row when no WB-ClientCode row
                    // exists. attributeName is reassigned, so an error below names
                    // WB-ClientNewCode.
                    if (attributeName == "WB-ClientCode")
                    {
                        attributeName = "WB-ClientNewCode";
                        attributeTable.DefaultView.RowFilter = "id = '" + attributeName + "'";
                        if (attributeTable.DefaultView.Count > 0)
                        {
                            string stringValue = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                            if (string.IsNullOrEmpty(stringValue))
                            {
                                nullCheckedStringValue = "";
                            }
                            else
                            {
                                nullCheckedStringValue = stringValue;
                            }
                        }
                        else
                        {
                            nullCheckedStringValue = "";
                        }
                    }
                    else
                    {
                        nullCheckedStringValue = "";
                    }
                }
                // Example: with no WB-ClientName row, "WB-ClientName" throws "Missing value for
                // WB-ClientName", while "?WB-ClientName" returns "".
                if (!isOptional && string.IsNullOrEmpty(nullCheckedStringValue))
                {
                    throw new Exception($"Missing value for {attributeName}");
                }
                return nullCheckedStringValue;
            }
        }

        /// <summary>
        /// Finds a child folder by parent id and exact name, limited to folders that also appear in
        /// ComFoldersLive through the join; returns null when none match, and an arbitrary first
        /// match when several do.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            IQueryable<ComFolder> lv =
               (from x in companyDbContext.ComFolders.AsNoTracking().Where(p => p.ParentFolderId == parentFolderId && p.Name == attributeValue)
                join y in companyDbContext.ComFoldersLive.AsNoTracking()
                    on x.Id equals y.Id
                select x);

            ComFolder comFolder = lv.FirstOrDefault();
            return comFolder;
        }

        /// <summary>
        /// Single-valued write: keeps at most one row per folder and attribute, replacing its
        /// value, or adds the row when none exists. ComAttributes.First throws if the attribute
        /// name is not defined. Nothing is saved here; SynchronizeFolder calls SaveChanges after
        /// all updates.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            ComAttribute comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            // This query is tracked, so the new StringValue assigned below is picked up by the
            // caller's SaveChanges.
            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);
            string attributeValue = "";
            // The "?" prefix makes a missing attribute store "" instead of throwing, except for
            // WB-ClientUniqueHandle, whose inner ID lookup is not optional.
            attributeValue = WbHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            // The stored value is the cleaned form, and it is the same form that AddAttributeValue
            // compares against.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);
            if (comFolderAttribute == null)
            {
                comFolderAttribute = new ComFolderAttribute();
                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                comFolderAttribute.StringValue = attributeValue;
                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                comFolderAttribute.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// Multi-valued write: looks for an existing row with exactly the incoming value and adds a
        /// new row only when none matches, so earlier values for the same attribute are kept.
        /// Example: a folder holding WB-ClaimNumber "A1" that receives "B2" ends with rows "A1" and
        /// "B2"; receiving "A1" again adds nothing.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            ComAttribute comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            string attributeValue = "";
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);
            // The comparison uses the value after cleaning, and rows whose StringValue is null
            // never match, so such rows stay and a new row is added beside them.
            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p =>
                p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);
            if (comFolderAttribute == null)
            {
                comFolderAttribute = new ComFolderAttribute();
                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                comFolderAttribute.StringValue = attributeValue;
                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                // Reached only when the found row already equals attributeValue, so the assignment
                // leaves the data the same.
                comFolderAttribute.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// Writes the attributes for each entry of a comma-separated entity type list onto
        /// comFolder, then saves once. A "~" prefix chooses UpdateAttributeValue (replace) instead
        /// of AddAttributeValue (accumulate). Example: "~WB-Client,WB-Claim" replaces the five
        /// client attributes and adds the three claim numbers. Names that match no branch are
        /// ignored.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList, string folderIdentifierAttributeName)
        {
            string[] entityType = entityTypeList.Split(',');
            foreach (string entityTypeI in entityType)
            {
                string entityTypeIName = entityTypeI;
                // Example: "~WB-Policy" gives entityTypeIName "WB-Policy" with
                // entityTypeIIsOptional true.
                bool entityTypeIIsOptional = entityTypeIName.StartsWith("~");
                if (entityTypeIIsOptional)
                {
                    entityTypeIName = entityTypeIName.Substring(1);
                }
                // Each name owns a fixed list of attribute names written in this order; adding an
                // attribute to an entity type means adding a call here and a matching
                // ComAttributes row.
                if (entityTypeIName == "WB-Client")
                {
                    if (entityTypeIIsOptional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "ExternalDatabase", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-ClientUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-ClientCode", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-ClientName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-ClientServicer", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-ClientUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-ClientCode", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-ClientName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-ClientServicer", null);
                    }
                }
                if (entityTypeIName == "WB-Claim")
                {
                    if (entityTypeIIsOptional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-ClaimNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-AltClaimNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-UWClaimNumber", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-ClaimNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-AltClaimNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-UWClaimNumber", null);
                    }
                }
                if (entityTypeIName == "WB-PolicyClass")
                {
                    if (entityTypeIIsOptional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-PolicyClass", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-PolicyClassDescription", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-PolicyClass", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-PolicyClassDescription", null);
                    }
                }
                if (entityTypeIName == "WB-Policy")
                {
                    // Read without "?", so a missing policy number throws before anything for this
                    // entry is written.
                    string attributeValue = WbHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "WB-PolicyNumber");
                    // A placeholder number ("t/b/a" or "tba", in any case) is not stored, and
                    // later list entries are skipped as well.
                    if (attributeValue.ToLower() == "t/b/a" || attributeValue.ToLower() == "tba")
                    {
                        // Saving before the early return keeps the attribute changes queued by
                        // earlier list entries.
                        companyDbContext.SaveChanges();
                        return;
                    }
                    if (entityTypeIIsOptional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                         "WB-PolicyNumber", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "WB-PolicyNumber", null);
                    }
                }
            }
            // The single save point for every attribute write queued by the calls above.
            companyDbContext.SaveChanges();
            return;
        }

        /// <summary>
        /// Resolves one folder segment to a folder under parentFolder and returns it for the next
        /// segment, or returns null for a placeholder policy number. A "$name" segment only looks
        /// up an existing entity folder. Any other segment is split on '#': [0] the name
        /// expression, where a leading '!' gives model state "Delinked"; [1] the icon; [2] the
        /// category; [3] the identifier attribute; [4] the identifier expression, with a '^' or '*'
        /// prefix; [5] the entity type list for SynchronizeFolder; and optionally [6] a dedicated
        /// folder name and [7] its icon.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {
            ComFolder childComFolder = null;
            if (folderExpression.StartsWith("$"))
            {
                // Example: "$WB-ClientUniqueHandle" looks up the folder carrying that computed
                // handle and throws if none exists; no folder is created on this path.
                string attributeExpression = folderExpression.Substring(1);
                string attributeValue = WbHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, attributeExpression);
                ComFolder childComFolder2 = XmlHelper.GetEntityFolder(companyDbContext, null, attributeExpression, attributeValue);
                if (childComFolder2 == null)
                {
                    throw new Exception("Specified Client Folder does not exist.");
                }
                return childComFolder2;
            }

            string[] path = folderExpression.Split('#');
            string folderCategoryAndName = path[0];
            string modelState = "Linked";
            if (folderCategoryAndName.StartsWith("!"))
            {
                folderCategoryAndName = folderCategoryAndName.Substring(1);
                modelState = "Delinked";
            }
            // The name expression is evaluated through XmlHelper with GetAttributeValue_ByName as
            // the value source, then cleaned the same way attribute values are.
            string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderCategoryAndName, WbHelper.GetAttributeValue_ByName);
            folderName = CompanyRepository.GetCleanValue(folderName);
            string folderIconName = path[1];
            // An icon name that does not parse leaves the enum's default value instead of
            // throwing.
            Enum.TryParse<IconsEnum>(folderIconName, out IconsEnum wbFolderIconEnumValue);
            string folderCategoryName = path[2];
            string folderIdentifierAttributeName = path[3];
            // The match rule is 0 by default, -1 with a '^' prefix and 1 with a '*' prefix; the
            // prefix is stripped before the identifier expression is evaluated, and the rule is
            // passed to GetUnmappedComFolder.
            int folderMatchRule = 0;
            string folderIdentifier = path[4];
            if (folderIdentifier.StartsWith("^"))
            {
                folderMatchRule = -1;
                folderIdentifier = folderIdentifier.Substring(1);
            }
            else
            {
                bool mustMatch = folderIdentifier.StartsWith("*");
                if (mustMatch)
                {
                    folderMatchRule = 1;
                    folderIdentifier = folderIdentifier.Substring(1);
                }
            }
            // This value is used for the placeholder check and the unmapped-folder search; the
            // mapped-folder lookup below reads the attribute named in field [3] directly instead.
            string folderIdentifierAttributeValue = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifier, WbHelper.GetAttributeValue_ByName);
            folderIdentifierAttributeValue = CompanyRepository.GetCleanValue(folderIdentifierAttributeValue);
            // "FOLDER NAME" matches an existing folder by its evaluated name under the parent; any
            // other identifier matches by attribute value, with client folders searched without a
            // parent id and all other folders under the parent.
            if (folderIdentifierAttributeName == "FOLDER NAME")
            {
                childComFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, folderIdentifierAttributeName, folderName);
            }
            else
            {
                if (folderCategoryName == "WB-Client")
                {
                    string folderAttributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                    childComFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, folderAttributeValue);
                }
                else
                {
                    string folderAttributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                    childComFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, folderIdentifierAttributeName, folderAttributeValue);
                }
            }
            // No mapped folder exists yet: the code tries to find an unmapped folder to adopt, and
            // otherwise creates one.
            if (childComFolder == null)
            {
                if (folderCategoryName == "WB-Policy")
                {
                    // A placeholder policy number returns null, which makes
                    // SynchronizeFolderHierarchy stop without processing later segments.
                    if (folderIdentifierAttributeValue.ToLower() == "t/b/a" || folderIdentifierAttributeValue.ToLower() == "tba")
                    {
                        return null;
                    }
                }
                if (folderCategoryName == "WB-Client")
                {
                    // Client folders are searched under the root folder chosen by
                    // SynchronizeFolderHierarchy, so pushFolderId must have a value here; other
                    // categories are searched under their parent. The third argument differs: 2
                    // for clients, 1 for others.
                    childComFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, folderIdentifierAttributeValue, 2, folderMatchRule);
                }
                else
                {
                    childComFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, folderIdentifierAttributeValue, 1, folderMatchRule);
                }
                // Three outcomes follow: a client gets the wider search and then a create, an
                // in-place map or a relocation; another category with no match is created; another
                // category with a match is mapped in place.
                if (childComFolder == null || folderCategoryName == "WB-Client")
                {
                    if (folderCategoryName == "WB-Client")
                    {
                        if (childComFolder == null)
                        {
                            // The search widens to every root folder registered for the same
                            // windows folder and qualifier, whatever its SubQualifier; the first
                            // root in list order that yields a folder wins.
                            List<ComExternalApplicationRootFolder> combWindowRootFolders = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier).ToList();
                            for (int j = 0; j < combWindowRootFolders.Count; j++)
                            {
                                childComFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, combWindowRootFolders[j].ComFolderId, folderIdentifierAttributeValue, 2, folderMatchRule);
                                if (childComFolder != null)
                                {
                                    break;
                                }
                            }
                        }
                        // Creates the client folder under the current parent with folder kind 7,
                        // the segment's icon and its model state.
                        if (childComFolder == null)
                            childComFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "WB", folderCategoryName, 7, (int)wbFolderIconEnumValue, modelState);
                        else
                        {
                            // With fewer than seven '#' fields the found folder is adopted where
                            // it is; with seven or more it is moved under a new client folder,
                            // inside a dedicated child folder named by field [6].
                            if(path.Length < 7)
                            {
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, childComFolder, folderName, "WB", folderCategoryName, modelState, true);
                            }
                            else 
                            { 
                                // Rename existing folder out of the way and create a new Client folder with the WB Handle as name
                                // Move the oldly existing handled folder under a folder name specified in the expression - dedicated Client folders.
                                var existingFolderToBeMoved = childComFolder;
                                // The existing folder's category name is read before any change,
                                // so it keeps that category when it is mapped again under the
                                // dedicated folder.
                                string folderCategoryName2 = companyDbContext.ComFolderCategories.AsNoTracking().First(p => p.Id == existingFolderToBeMoved.ComFolderCategoryId).Name;
                                ComFolder tmpFolder = childComFolder; string tmpOldName = null;
                                string tmpOldFolderNamePath = null; string tmpOldFolderIdPath = null;
                                int len1 = 0; int len2 = 0;

                                if (tmpFolder != null)
                                {
                                    // Attaching makes the context track this instance, so the name
                                    // and path edits below are written by SaveChanges.
                                    companyDbContext.ComFolders.Attach(tmpFolder);
                                    // The old name and both paths are kept for restoring the name
                                    // and for the audit descriptions written later.
                                    tmpOldName = tmpFolder.Name;
                                    tmpOldFolderNamePath = tmpFolder.NamePath;
                                    tmpOldFolderIdPath = tmpFolder.IdPath;
                                    // A GUID name makes sure the existing folder's name does not
                                    // match while the new client folder is created; the old name
                                    // is restored further down.
                                    tmpFolder.Name = Guid.NewGuid().ToString();
                                    string parentFolderNamePath = companyDbContext.ComFolders.AsNoTracking().First(p => p.Id == tmpFolder.ParentFolderId).NamePath;
                                    // len2 is the old NamePath length and marks the prefix to cut
                                    // from each descendant. Example: old "\Root\A\Acme\" has
                                    // length 13, so descendant "\Root\A\Acme\Sub\" keeps "Sub\".
                                    len2 = tmpFolder.NamePath.Length;
                                    len1 = tmpFolder.IdPath.Length;
                                    // Rebuilds the folder's own NamePath from its parent's path
                                    // and the temporary name, ending in a backslash like the other
                                    // paths.
                                    tmpFolder.NamePath = parentFolderNamePath + tmpFolder.Name + @"\";
                                    // ComFolderLines links the folder to its descendants; the self
                                    // row is excluded so the folder's own path is not rewritten
                                    // twice.
                                    var lv = from f in companyDbContext.ComFolders
                                             join Xlc in companyDbContext.ComFolderLines
                                                   on f.Id equals Xlc.ChildFolderId
                                             where Xlc.ParentFolderId == tmpFolder.Id && Xlc.ChildFolderId != tmpFolder.Id
                                             select f;
                                    // The batch Update runs as a set-based statement in the
                                    // database when it is called, outside the change tracker. Each
                                    // descendant gets the new prefix plus its old suffix, using
                                    // the tmpFolder path and len2 values current at this point.
                                    lv.Update(x => new ComFolder() { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });
                                    // Writes the tracked rename of the folder itself, after its
                                    // descendants were rewritten.
                                    companyDbContext.SaveChanges();
                                }

                                // The new client folder takes the segment's original name, kind 7
                                // and icon, under the current parent.
                                childComFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "WB", folderCategoryName, 7, (int)wbFolderIconEnumValue, modelState);
                                // The dedicated folder's icon is "Gray" unless an eighth field
                                // names another one.
                                string clientDedicatedFolderIconName = "Gray";
                                if (path.Length > 7)
                                {
                                    clientDedicatedFolderIconName = path[7];
                                }
                                Enum.TryParse<IconsEnum>(clientDedicatedFolderIconName, out IconsEnum clientDedicatedFolderIconEnumValue);
                                // The dedicated folder is created under the new client folder with
                                // the name from field [6], category "Unclassified" and kind 4.
                                var manualClientDedicatedFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, childComFolder, path[6], "WB", "Unclassified", 4, (int)clientDedicatedFolderIconEnumValue, modelState);
                                // Maps the existing folder under the dedicated folder with its own
                                // name and earlier category; tmpFolder is set in this branch, so
                                // the last argument is false.
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, manualClientDedicatedFolder, existingFolderToBeMoved, existingFolderToBeMoved.Name, "WB", folderCategoryName2, modelState, tmpFolder == null);
                                // Now reorganize the VELTEVIK handle folder as a child of the newly created WB-Client folder
                                if (path.Length > 6)
                                {
                                    // The moved folder takes kind 4, the same kind as the
                                    // dedicated folder it now sits in; the change is saved with
                                    // the restore below.
                                    existingFolderToBeMoved.FolderKind = 4;
                                }

                                if (tmpFolder != null)
                                {
                                    // The lengths are taken again from the tracked instance as it
                                    // stands now, so the prefix cut below matches the paths
                                    // written by the earlier batch update.
                                    len2 = tmpFolder.NamePath.Length;
                                    len1 = tmpFolder.IdPath.Length;
                                    tmpFolder.Name = tmpOldName;
                                    // The parent path is read from the ParentFolderId the tracked
                                    // instance holds at this point, so the restored NamePath
                                    // follows the folder's current parent.
                                    string parentFolderNamePath = companyDbContext.ComFolders.AsNoTracking().First(p => p.Id == tmpFolder.ParentFolderId).NamePath;
                                    tmpFolder.NamePath = parentFolderNamePath + tmpFolder.Name + @"\";
                                    var lv = from f in companyDbContext.ComFolders
                                             join Xlc in companyDbContext.ComFolderLines
                                                   on f.Id equals Xlc.ChildFolderId
                                             where Xlc.ParentFolderId == tmpFolder.Id && Xlc.ChildFolderId != tmpFolder.Id
                                             select f;
                                    // Rewrites the descendants again, swapping the temporary
                                    // prefix for the restored one, in the same way as the first
                                    // batch update.
                                    lv.Update(x => new ComFolder() { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });
                                    companyDbContext.SaveChanges();
                                    // A user named "System" must exist; First throws otherwise,
                                    // after the path changes have already been saved.
                                    ComUser systemUser = companyDbContext.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                                    // One audit entry for the moved folder, with old and new
                                    // locations each written as "NamePath?IdPath"; the old pair
                                    // was captured before the temporary rename.
                                    CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName,
                                       null, null, null, null, null, null, tmpFolder.Id, null,
                                       null, null, 0, null, tmpOldFolderNamePath + '?' + tmpOldFolderIdPath, tmpFolder.ParentFolderId, null, null,
                                       null, null, tmpFolder.NamePath + '?' + tmpFolder.IdPath, childComFolder.ParentFolderId);
                                    // Audit all folders that was under the moved folder.

                                    var ifrr = from Xlc in companyDbContext.ComFolders
                                               join Wlc in companyDbContext.ComFolderLines
                                                     on Xlc.Id equals Wlc.ChildFolderId
                                               where Wlc.ParentFolderId == tmpFolder.Id && Wlc.ChildFolderId != tmpFolder.Id
                                               select Xlc;
                                    // Descendants are loaded after the path rewrite, so their
                                    // NamePath and IdPath already hold the new location.
                                    List<ComFolder> quer = ifrr.ToList();
                                    // Each descendant's old path is rebuilt by replacing the
                                    // folder's current prefix with the saved old one. Example: new
                                    // "\Root\C\Acme\Sub\" with prefix "\Root\C\Acme\" and old
                                    // prefix "\Root\A\Acme\" gives "\Root\A\Acme\Sub\"; the IdPath
                                    // is rebuilt the same way. The Select is lazy and runs while
                                    // the bulk insert enumerates it.
                                    IEnumerable<ComAuditEntry> rr = quer.Select(x =>
                                    {
                                        var xxx = new ComAuditEntry { ActorSid = systemUser.Sid, AuditDateTime = DateTimeOffset.UtcNow, ComActivityTypeId = (long)ComActivityTypesEnum.FolderLocationChanged, AuditObjectFolderId = x.Id, AuditObjectFolderId2 = x.ParentFolderId };
                                        xxx.Description = CompanyRepository.GetDescription(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName,
                                            null, null, null, null, null, null, x.Id, null,
                                            null, null, 0, null, tmpOldFolderNamePath
                                            + x.NamePath.Substring(tmpFolder.NamePath.Length) + '?' + tmpOldFolderIdPath + x.IdPath.Substring(tmpFolder.IdPath.Length), x.ParentFolderId, null, null,
                                            null, null, x.NamePath + '?' + x.IdPath);
                                        return xxx;
                                    });

                                    // Inserts all descendant audit rows in one bulk operation
                                    // instead of adding them one by one to the context.
                                    companyDbContext.BulkInsert(rr);
                                    companyDbContext.SaveChanges();
                                }

                            }
                        }
                    }
                    else
                        childComFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "WB", folderCategoryName, 7, (int)wbFolderIconEnumValue, modelState);
                }
                else
                {
                    // A non-client folder found by the unmapped search is adopted in place under
                    // the current parent.
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, childComFolder, folderName, "WB", folderCategoryName, modelState, true);
                }
                // New or adopted folders always get their attributes from field [5]; this requires
                // at least six '#' fields.
                SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, childComFolder, path[5], folderIdentifierAttributeName);
            }
            else
            {
                // An existing mapped folder is updated, and its attributes are synchronized only
                // when UpdateEntityFolder returns true.
                if (XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, childComFolder, folderName))
                {
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, childComFolder, path[5], folderIdentifierAttributeName);
                }
            }
            // The returned folder becomes the parent for the next segment in
            // SynchronizeFolderHierarchy.
            return childComFolder;
        }

        /// <summary>
        /// Walks a backslash-separated expression from the top down, keeping the current folder as
        /// the parent for each segment. Unless the first segment starts with "$", it is anchored at
        /// a root folder and a first-letter group folder and then processed like any other folder
        /// segment. Later segments without '#' are entity type lists applied to the current folder
        /// without moving down. A null result from ProcessExpression ends the walk.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression)
        {
            //Expression format example
            //WB-Client#Windows\B83A5CB1*WB-Client*WB-ClientUniqueHandle#EntityType\Custodian#WBF*WB-Client*ExternalDatabase#EntityType\SUB BROKER REF#SBR#WB-Client*WB-ClientServicer#EntityType\Provider#Provider#WB-Client*Provider
            //WB-Policy#Windows\34534562*WB-Policy*WB-PolicyNumber#WB-Client\Broker

            ComFolder currentComFolder = null;
            // Set only when the first segment is not a "$" segment; ProcessExpression relies on it
            // for client folder searches.
            ComFolder pushFolder = null;

            string[] paths = expression.Split('\\');
            int pathIndex = 0;
            while (pathIndex < paths.Length)
            {
                string path = paths[pathIndex];
                if (pathIndex == 0)
                {
                    if (!path.StartsWith("$"))
                    {
                        ComExternalApplicationRootFolder rootFolder = null;
                        // Optional read, so a chunk without a servicer falls through to the root
                        // folder that has no SubQualifier.
                        string servicer = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?WB-ClientServicer");
                        if (!string.IsNullOrEmpty(servicer))
                        {
                            // A root folder registered for this servicer takes precedence over the
                            // general root folder of the same windows folder and qualifier.
                            rootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().FirstOrDefault(p =>
                                p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == servicer && p.DatabaseQualifier == databaseQualifier);
                        }
                        if (rootFolder == null)
                        {
                            rootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().FirstOrDefault(p =>
                                p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == null && p.DatabaseQualifier == databaseQualifier);
                        }
                        if (rootFolder == null)
                        {
                            throw new Exception("Unknown External Database: " + databaseQualifier);
                        }

                        // The root folder must also be present in ComFoldersLive; a root folder
                        // registered but not live throws.
                        IQueryable<ComFolder> cv =
                            (from x in companyDbContext.ComFolders.AsNoTracking()
                             join y in companyDbContext.ComFoldersLive.AsNoTracking()
                                on x.Id equals y.Id
                             where x.Id == rootFolder.ComFolderId
                             select x);
                        pushFolder = cv.FirstOrDefault();
                        if (pushFolder == null)
                        {
                            throw new Exception("ExternalApplicationRootFolder missing.");
                        }
                        currentComFolder = pushFolder;

                        string[] path2 = path.Split('#');
                        string folderCategoryAndName = path2[0];
                        // Evaluates the first segment's name expression; its first character names
                        // the group folder. Example: "Acme Ltd" gives group folder "A". An empty
                        // name makes Substring(0, 1) throw.
                        string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderCategoryAndName, WbHelper.GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);
                        IQueryable<ComFolder> fv =
                            (from x in companyDbContext.ComFolders.AsNoTracking()
                             join y in companyDbContext.ComFoldersLive.AsNoTracking()
                                on x.Id equals y.Id
                             where x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1)
                             select x);
                        ComFolder comFolder = fv.FirstOrDefault();
                        if (comFolder != null)
                        {
                            currentComFolder = comFolder;
                        }
                        else
                        {
                            // The group folder is created with no application code, category
                            // "Unclassified", kind 8, the EntityGroupHead icon and model state
                            // "NotApplicable".
                            currentComFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, currentComFolder, folderName.Substring(0, 1), null, "Unclassified", 8, (int)IconsEnum.EntityGroupHead, "NotApplicable");
                        }
                    }
                }
                else
                {
                    // A later segment without '#' is an entity type list such as "~WB-Client"; it
                    // writes attributes onto the current folder and keeps that folder as the
                    // parent.
                    if (path.IndexOf("#") == -1)
                    {
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, currentComFolder, path, null);
                        pathIndex++;
                        continue;
                    }
                }
                // The first segment reaches here too, after the group folder is resolved, so the
                // group folder becomes its parent.
                currentComFolder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, currentComFolder, path, pushFolder?.Id);
                // A null folder comes from a placeholder policy number; the remaining segments are
                // not processed.
                if (currentComFolder == null)
                    return;

                pathIndex++;
            }
            return;
        }

        /// <summary>
        /// Entry point for one chunk. It parses the XML, validates the application and entity rows,
        /// and dispatches on entity type and action. Each ComExternalApplicationFeatures lookup
        /// uses First, so a missing feature row throws, while an empty expression quietly does
        /// nothing.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            StringReader xmlChunkStringReader = new StringReader(xmlChunkModel.XmlChunk);
            DataSet xmlChunkDataSet = new DataSet();
            // Prohibiting DTDs makes a DOCTYPE in the chunk throw while reading, and a null
            // resolver means no external resources are loaded.
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader xmlChunkXmlReader = XmlReader.Create(xmlChunkStringReader, xmlReaderSettings))
            {
                // ReadXml infers tables from element names, so an element that is absent leaves
                // the matching Tables[...] entry null.
                xmlChunkDataSet.ReadXml(xmlChunkXmlReader);
            }

            DataTable appTable = xmlChunkDataSet.Tables["application"];
            DataTable entityTable = xmlChunkDataSet.Tables["entity"];
            DataTable attributeTable = xmlChunkDataSet.Tables["attribute"];

            // The qualifier is validated before the entity checks, so application errors are
            // reported first.
            string databaseQualifier = WbHelper.GetDatabaseQualifier(appTable, companyDbContext);

            if (entityTable == null)
            {
                throw new Exception("Missing Entity Tag.");
            }
            // Only the first entity row is read; the type and action must both be present.
            if (entityTable.Rows[0].IsNull("type"))
            {
                throw new Exception("Missing value of EntityType.");
            }
            if (entityTable.Rows[0].IsNull("action"))
            {
                throw new Exception("Missing value of EntityAction.");
            }
            string entityType = entityTable.Rows[0]["type"].ToString();
            string cudAction = entityTable.Rows[0]["action"].ToString();
            // Clients handle "CreatedOrModified" and "Moved" by synchronizing the feature 7
            // expression, and "Deleted" by archiving; any other action does nothing.
            if (entityType == "WB-Client")
            {
                if (cudAction == "CreatedOrModified" || cudAction == "Moved")
                {
                    string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "WB" && p.Id == 7).StringValue;
                    if (!string.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression);
                    }
                }
                else
                {
                    if (cudAction == "Deleted")
                    {
                        // The handle is computed from the client ID, the windows folder and the
                        // qualifier, so deletion finds the folder created for this client, folder
                        // and database.
                        string atrName = "WB-ClientUniqueHandle";
                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, atrName);
                        attributeValue = CompanyRepository.GetCleanValue(attributeValue);
                        var comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == atrName);
                        // Only rows with a non-null value equal to the cleaned handle match; the
                        // two joins keep folders that exist and are live, and the first such
                        // folder is used.
                        IQueryable<ComFolderAttribute> cfvc = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);
                        IQueryable<ComFolder> cac = from x in cfvc
                                                    join y in companyDbContext.ComFolders.AsNoTracking()
                                                  on x.ComFolderId equals y.Id
                                                    join z in companyDbContext.ComFoldersLive.AsNoTracking()
                                                  on x.ComFolderId equals z.Id
                                                    select y;
                        ComFolder comFolder = cac.FirstOrDefault();
                        if (comFolder != null)
                        {
                            // The folder's link status decides below whether delinking runs before
                            // archiving.
                            comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER LINK STATUS");
                            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.AsNoTracking().FirstOrDefault(q => q.ComAttributeId == comAttribute.Id && q.ComFolderId == comFolder.Id);
                            // A separate repository context is pointed at the database name of the
                            // current connection; its connection is opened here and closed and
                            // disposed in the finally block even when archiving throws.
                            CompanyRepository compRepo = new CompanyRepository();
                            ConnectionTools.ChangeDatabase(compRepo.Context, companyDbContext.Database.Connection.Database, "", "", "", false, "CompanyConnectionString", true);
                            compRepo.Context.Database.Connection.Open();
                            try
                            {
                            using (TransactionScope transactionScope = new TransactionScope())
                            {
                                // Delinking runs only when the status reads exactly "Linked";
                                // archiving runs either way.
                                if (comFolderAttribute != null && comFolderAttribute.StringValue == "Linked")
                                {
                                    compRepo.DelinkFolders(comFolder);
                                }
                                compRepo.ArchiveFolder(comFolder.Id);
                                // Complete must come before the scope is disposed; an exception
                                // before it leaves the scope uncommitted.
                                transactionScope.Complete();
                            }
                            }
                            finally
                            {
                                compRepo.Context.Database.Connection.Close();
                                compRepo.Context.Dispose();
                            }
                        }
                        else
                        {
                            // A delete for a client with no matching live folder fails instead of
                            // being ignored.
                            throw new Exception("Folder missing for the given Entity.");
                        }
                    }
                }
            }
            // Policies and claims act only on "CreatedOrModified", using feature 9 for policies
            // and feature 8 for claims, and pass through the same hierarchy walk as clients.
            if (entityType == "WB-Policy")
            {
                if (cudAction == "CreatedOrModified")
                {
                    string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "WB" && p.Id == 9).StringValue;
                    if (!string.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression);
                    }
                }
            }
            if (entityType == "WB-Claim")
            {
                if (cudAction == "CreatedOrModified")
                {
                    string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "WB" && p.Id == 8).StringValue;
                    if (!string.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression);
                    }
                }
            }
        }
    }
}
