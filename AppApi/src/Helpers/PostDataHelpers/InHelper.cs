/*
 * Turns an XML message from the external application with code "IN" into folder and
 * folder-attribute changes in the company database. ProcessXmlChunk loads the message into a
 * DataSet and validates the application and entity rows. Based on the entity type and action, it
 * reads folder-hierarchy expressions from application feature rows and passes each one to
 * SynchronizeFolderHierarchy. That method walks the expression segment by segment:
 * ProcessExpression finds, maps, creates or moves the folder for each segment, and
 * SynchronizeFolder copies attribute values onto it. Every attribute value is read through
 * GetAttributeValue_ByName, which resets the RowFilter of the attribute table's shared DefaultView
 * on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNet.Identity;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using Z.EntityFramework.Plus;
using System.Transactions;
using System.Data.Entity;
using MsgReader.Outlook;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Stateless helpers with no fields. The context, the attribute DataTable and the database
    /// qualifier are passed explicitly from call to call, and changes are staged on the one context
    /// until one of the SaveChanges calls below persists them.
    /// </summary>
    public static class InHelper
    {
        /// <summary>
        /// Reads the qualifier from the "database" column of the first application row, then checks
        /// that an "IN" application row exists and is enabled. The table must be non-null, have at
        /// least one row and have a "database" column. The qualifier is returned only when every
        /// check passes; otherwise an Exception with a descriptive message is thrown.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw new Exception("Missing value of Application Database.");
            }
            string databaseQualifier = applicationTable.Rows[0]["database"].ToString();
            // Read-only lookup with AsNoTracking, so the application row is not tracked and is not
            // touched by later SaveChanges calls on this context.
            ComExternalApplication comExternalApplication = companyDbContext.ComExternalApplications.AsNoTracking().FirstOrDefault(p => p.Cd == "IN");
            if (comExternalApplication == null)
            {
                throw new Exception("Unknown Application Id: IN");
            }
            if (!comExternalApplication.IsEnabled)
            {
                throw new Exception("Support for Application: IN is not enabled.");
            }
            return databaseQualifier;
        }

        /// <summary>
        /// A leading "?" marks the name optional: a missing row or empty value then returns ""
        /// instead of throwing. The value is never null. "ExternalDatabase" and
        /// "IN-ClientUniqueHandle" are computed rather than read. Five short names are rewritten to
        /// the longer names the attribute table stores. Example: "?IN-PolicyNumber" becomes
        /// optional, is renamed to "IN-PolicyTransactionPolicyNumber", and filters on id =
        /// 'IN-PolicyTransactionPolicyNumber'.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            bool isOptional = attributeName.StartsWith("?");
            if (isOptional)
            {
                attributeName = attributeName.Substring(1);
            }

            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier;
            }
            if (attributeName == "IN-ClientUniqueHandle")
            {
                // Recursive required lookup, so an absent or empty client id throws from the inner
                // call with the message for IN-ClientId.
                string clientId = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "IN-ClientId");
                if (string.IsNullOrEmpty(clientId))
                {
                    throw new Exception("Missing value for IN-ClientId.");
                }
                // Builds a handle that is unique across client id, windows folder and database.
                // For example, client 123, folder 5 and database "DB1" give "123-VELTEVIK-5-DB1".
                string attributeValue = clientId + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return attributeValue;
            }

            // The aliases are applied after the "?" is stripped and before the table lookup, so a
            // "Missing value" exception reports the long name, not the one the caller passed.
            if (attributeName == "IN-PolicyClassOfRiskId")
            {
                attributeName = "IN-PolicyTransactionClassOfRiskId";
            }
            if (attributeName == "IN-PolicyClassOfRiskName")
            {
                attributeName = "IN-PolicyTransactionClassOfRiskName";
            }
            if (attributeName == "IN-PolicyId")
            {
                attributeName = "IN-PolicyTransactionId";
            }
            if (attributeName == "IN-PolicyNumber")
            {
                attributeName = "IN-PolicyTransactionPolicyNumber";
            }
            if (attributeName == "IN-InsurerClaimsRef")
            {
                attributeName = "IN-ClaimInsurerClaimsRef";
            }

            object attributeValueObject = null;
            string attributeValueString = null;

            // Doubling single quotes keeps a name containing an apostrophe inside one string
            // literal of the filter expression. Setting RowFilter changes the table's shared
            // DefaultView, and when several rows share an id, the first row in the view is used.
            attributeTable.DefaultView.RowFilter = "id = '" + attributeName.Replace("'", "''") + "'";   //can use Compute("Max(...)") to find the max, but we require a specific record within the set
            if (attributeTable.DefaultView.Count > 0)
            {
                attributeValueObject = attributeTable.DefaultView[0]["value"];

                // Convert.ToString turns null and DBNull into an empty string, so a present row
                // with no value is treated the same as a missing row.
                string s1 = System.Convert.ToString(attributeValueObject);
                if (string.IsNullOrEmpty(s1))
                {
                    attributeValueString = "";
                }
                else
                {
                    attributeValueString = s1;
                }
            }
            else
            {
                attributeValueString = "";
            }

            // Required names fail on an empty string as well as on a missing row. Callers that can
            // tolerate gaps prefix the name with "?".
            if (!isOptional)
            {
                if (string.IsNullOrEmpty(attributeValueString))
                {
                    throw new Exception(string.Format("Missing value for {0}", attributeName));
                }
            }

            return attributeValueString;
        }
        
        /// <summary>
        /// Looks up a child folder by parent id and exact name. The join with ComFoldersLive keeps
        /// only folders whose id is also in that set. No ordering is applied, so if several such
        /// children share the name, the database decides which one is returned.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            var query =
                    from y in
                      (
                        from p in companyDbContext.ComFolders.AsNoTracking()
                        where p.ParentFolderId == parentFolderId && p.Name == attributeValue
                        select p
                      )
                    join z in companyDbContext.ComFoldersLive.AsNoTracking() on y.Id equals z.Id
                    select y;

            ComFolder comFolder = query.FirstOrDefault();

            return comFolder;                   //This can be null if the pushed Entity Folder has not yet been (manually) created
        }

        /// <summary>
        /// Single-valued write: at most one row per folder and attribute is reused. If a row exists
        /// its value is overwritten; otherwise a new row is added. Nothing is saved here, because
        /// SynchronizeFolder calls SaveChanges after all attributes are staged. ComAttributes.First
        /// throws if no attribute with this name is defined.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            // The attribute definition is looked up by the name as passed (for example
            // "IN-PolicyNumber"), while GetAttributeValue_ByName reads the value from the aliased
            // long-named row.
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            var comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);
            string s = "";

            // The "?" prefix makes a missing incoming value clear the stored value instead of
            // throwing.
            s = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);

            if (comFolderAttribute == null)
            {
                // Add the attribute to the folder
                comFolderAttribute = new ComFolderAttribute();

                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(s);  //convert empty string to null.

                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                // Set the value of the Folder attribute 
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(s);  //convert empty string to null.
            }
        }

        /// <summary>
        /// Multi-valued write: looks for an existing row with this folder, attribute and exactly
        /// this non-null value. A match is rewritten with the same value; anything else adds a new
        /// row, so distinct values accumulate. Example: a folder holding IN-ClientRef "A" that
        /// receives "B" ends up with both rows. A stored null never matches, so if GetCleanValue
        /// returns null, a new row is added.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            string attributeValue = "";

            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);
            var comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

            if (comFolderAttribute == null)
            {
                // Add the attribute to the Folder
                comFolderAttribute = new ComFolderAttribute();

                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                comFolderAttribute.StringValue = attributeValue;

                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                // Set the value of the matched FolderAttribute 
                comFolderAttribute.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// Applies attribute writes for each entity type in a comma-separated list. A "~" prefix
        /// selects UpdateAttributeValue (overwrite); without it AddAttributeValue is used
        /// (accumulate). Types other than the four matched below are ignored. Example:
        /// "~IN-Client,IN-Claim" overwrites the eight client attributes and adds the three claim
        /// attributes, then one SaveChanges persists all of them.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList, string folderIdentifierAttributeName)
        {
            ComFolderCategory comFolderCategory = companyDbContext.ComFolderCategories.AsNoTracking().First(c => c.Id == comFolder.ComFolderCategoryId);

            // The entries are not trimmed, so a space after a comma makes that entry match none of
            // the types.
            string[] p = entityTypeList.Split(new char[] { ',' });

            for (int i = 0; i < p.Length; i++)
            {
                string s = p[i];
                bool isExcludable = s.StartsWith("~");
                if (isExcludable)
                {
                    s = s.Substring(1);
                }

                if (s == "IN-Client")
                {
                    if (isExcludable)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientRef", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-AuthorisedRepId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientBranchId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientSalesTeamId", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientRef", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-AuthorisedRepId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientBranchId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClientSalesTeamId", null);
                    }
                }

                if (s == "IN-Claim")
                {
                    if (isExcludable)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClaimId", folderIdentifierAttributeName);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClaimDescription", folderIdentifierAttributeName);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-InsurerClaimsRef", folderIdentifierAttributeName);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClaimId", folderIdentifierAttributeName);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-ClaimDescription", folderIdentifierAttributeName);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-InsurerClaimsRef", folderIdentifierAttributeName);
                    }
                }

                if (s == "IN-PolicyClass")
                {
                    if (isExcludable)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyClassOfRiskId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyClassOfRiskName", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyClassOfRiskId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyClassOfRiskName", null);
                    }
                }

                // The policy number is required, so a missing one throws here. A number equal to
                // "tba" or "t/b/a" in any letter case saves what was staged so far and returns,
                // and later entries in the list are not processed.
                if (s == "IN-Policy")
                {
                    string policyNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "IN-PolicyNumber");
                    if (policyNumber.ToLower() == "t/b/a" || policyNumber.ToLower() == "tba")
                    {
                        companyDbContext.SaveChanges();
                        return;
                    }

                    if (isExcludable)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyNumber", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "IN-PolicyNumber", null);
                    }
                }

            }

            companyDbContext.SaveChanges();
        }

        /// <summary>
        /// The "$name" form looks up an existing entity folder by that attribute's value with no
        /// parent id, and throws if none is found. Otherwise the segment is split on '#': [0]
        /// folder-name expression ("!" makes the link "Delinked"), [1] icon name, [2] entity type,
        /// [3] identifying attribute name or "FOLDER NAME", [4] entity-id expression, [5] entity
        /// type list for SynchronizeFolder, and optionally [6] subfolder name and [7] subfolder
        /// icon. Fields [0] to [4] are always read.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {
            ComFolder folder = null;

            if (folderExpression.StartsWith("$"))
            {
                string tmp = folderExpression.Substring(1);
                string objectId = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, tmp);
                ComFolder comFolder1 = XmlHelper.GetEntityFolder(companyDbContext, null, tmp, objectId);
                if (comFolder1 == null)
                {
                    throw new Exception("Specified Client Folder does not exist.");
                }
                return comFolder1;
            }

            string[] p = folderExpression.Split(new char[] { '#' });


            string isLinkedExpression = p[0];
            string linkingType = "Linked";
            if (isLinkedExpression.StartsWith("!"))
            {
                isLinkedExpression = isLinkedExpression.Substring(1);
                linkingType = "Delinked";
            }
            string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, isLinkedExpression, GetAttributeValue_ByName);
            folderName = CompanyRepository.GetCleanValue(folderName);

            string s2 = p[1];
            IconsEnum iconsEnum;
            // If parsing fails, TryParse leaves default(IconsEnum), so an unknown icon name
            // reaches CreateFolder as its numeric value 0.
            Enum.TryParse<IconsEnum>(s2, out iconsEnum);
            string folderEntityType = p[2];
            string attributeName = p[3];
            string matchOnError = p[4];

            // A "^" prefix on field [4] gives level -1, a "*" prefix gives 1, and otherwise the
            // level is 0. The prefix is removed before the expression is evaluated, and the level
            // is passed only to GetUnmappedComFolder.
            var onMatchLevel = 0;
            bool notMatch = matchOnError.StartsWith("^");
            if (notMatch)
            {
                onMatchLevel = -1;
                matchOnError = matchOnError.Substring(1);
            }
            else
            {
                bool match = matchOnError.StartsWith("*");
                if (match)
                {
                    onMatchLevel = 1;
                    matchOnError = matchOnError.Substring(1);
                }
            }

            string entityId = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, matchOnError, GetAttributeValue_ByName);
            entityId = CompanyRepository.GetCleanValue(entityId);

            // "FOLDER NAME" matches by the computed folder name under parentFolder. Otherwise the
            // lookup uses the identifying attribute's value: clients are searched with no parent
            // id, and other types are searched under parentFolder.
            if (attributeName == "FOLDER NAME")
            {
                folder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, attributeName, folderName);
            }
            else
            {
                if (folderEntityType == "IN-Client")    
                {
                    string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, attributeName);
                    folder = XmlHelper.GetEntityFolder(companyDbContext, null, attributeName, attributeValue);
                }
                else
                {
                    string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, attributeName);
                    folder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, attributeName, attributeValue);
                }
            }

            // No mapped folder was found. A TBA policy returns null, which makes
            // SynchronizeFolderHierarchy stop the walk. Otherwise an unmapped manual folder is
            // sought before one is created.
            if (folder == null)
            {
                if (folderEntityType == "IN-Policy")
                {
                    if (entityId.ToLower() == "t/b/a" || entityId.ToLower() == "tba")
                    {
                        return null;
                    }
                }

                if (folderEntityType == "IN-Client")
                {
                    // pushFolderId must have a value here. It is null when the hierarchy's first
                    // segment uses the "$" form, and .Value then throws. The non-client branch
                    // likewise needs a non-null parentFolder.
                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, entityId, 2, onMatchLevel);
                }
                else
                {
                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, entityId, 1, onMatchLevel);
                }

                if (folder == null || folderEntityType == "IN-Client")    //Check to see if a corresponding Manual Folder is assigned to a parent folder. For Clients, this is done at any in the tree regardless of match type/match level.
                {
                    if (folderEntityType == "IN-Client")
                    {
                        if (folder == null)
                        {
                            // Fallback for clients: tries every root folder configured for this
                            // windows folder and database qualifier, in the order returned, and
                            // stops at the first one that yields a folder.
                            List<ComExternalApplicationRootFolder> externalApplicationRootFolders = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking()
                                                                                    .Where(r => r.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && r.DatabaseQualifier == databaseQualifier)
                                                                                    .ToList();
                            for (int i = 0; i < externalApplicationRootFolders.Count; i++)
                            {
                                folder = XmlHelper.GetUnmappedComFolder(companyDbContext, externalApplicationRootFolders[i].ComFolderId, entityId, 2, onMatchLevel);
                                if (folder != null)
                                {
                                    break;
                                }
                            }
                        }

                        // Three client outcomes: nothing found creates a new folder; a found
                        // folder with fewer than seven '#' fields is mapped in place; with seven
                        // or more fields, a new entity folder and a subfolder named by field [6]
                        // are created, and the found folder is mapped under that subfolder.
                        if (folder == null)
                        {
                            folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "IN", folderEntityType, 7, (int)iconsEnum, linkingType);
                        }
                        else if (p.Length < 7)
                        {
                            XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName, "IN", folderEntityType, linkingType, true);
                        }
                        else
                        {
                            // existingFolderToBeMoved, tmpFolder and folder all refer to the same
                            // object. Its category name is read first, because the mapping below
                            // needs the category the folder had before the move.
                            ComFolder existingFolderToBeMoved = folder;
                            string existingFolderCategoryName = companyDbContext.ComFolderCategories.First(c => c.Id == existingFolderToBeMoved.ComFolderCategoryId).Name;
                            ComFolder tmpFolder = folder;
                            string tmpOldFolderName = null;
                            string tmpOldFolderNamePath = null;
                            string tmpOldFolderIdPath = null;
                            int len2 = 0;

                            if (tmpFolder != null)
                            {
                                // Give the existing folder a temporary name so that the new folder can take its name
                                companyDbContext.ComFolders.Attach(tmpFolder);
                                tmpOldFolderName = tmpFolder.Name;
                                tmpOldFolderNamePath = tmpFolder.NamePath;
                                tmpOldFolderIdPath = tmpFolder.IdPath;
                                // A fresh GUID is used as the temporary name because it cannot
                                // collide with another folder name under the same parent.
                                tmpFolder.Name = Guid.NewGuid().ToString();
                                string parentNamePath = companyDbContext.ComFolders.First(f => f.Id == tmpFolder.ParentFolderId).NamePath;
                                // len2 is the old NamePath length and marks where each
                                // descendant's own suffix begins. Example: old path
                                // "Root\A\Client1\" has length 15; a child "Root\A\Client1\Docs\"
                                // keeps "Docs\" and becomes "Root\A\<guid>\Docs\".
                                len2 = tmpFolder.NamePath.Length;
                                tmpFolder.NamePath = parentNamePath + tmpFolder.Name + "\\";
                                // This Z.EntityFramework.Plus batch Update runs as one UPDATE
                                // statement in the database, outside the change tracker.
                                // Descendants are found by their IdPath prefix, which the rename
                                // does not change.
                                companyDbContext.ComFolders
                                    .Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath))
                                    .Update(x => new ComFolder() { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });
                                // Persists the tracked rename before CreateFolder runs under the
                                // same parent with the original name.
                                companyDbContext.SaveChanges();
                            }

                            folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "IN", folderEntityType, 7, (int)iconsEnum, linkingType);

                            // The subfolder icon comes from field [7] when present and defaults to
                            // "Gray"; an unparsable name again falls back to default(IconsEnum).
                            string subFolderIconName = "Gray";
                            if (p.Length > 7)
                            {
                                subFolderIconName = p[7];
                            }
                            IconsEnum subFolderIcon;
                            Enum.TryParse<IconsEnum>(subFolderIconName, out subFolderIcon);
                            ComFolder subFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, folder, p[6], "IN", "Unclassified", 7, (int)subFolderIcon, linkingType);

                            // Because existingFolderToBeMoved is the same object as tmpFolder, the
                            // name passed here is still the temporary GUID. The original name is
                            // restored in the block below.
                            XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, subFolder, existingFolderToBeMoved, existingFolderToBeMoved.Name, "IN", existingFolderCategoryName, linkingType, tmpFolder == null);

                            if (tmpFolder != null)
                            {
                                // Restore the original name of the moved folder
                                len2 = tmpFolder.NamePath.Length;
                                tmpFolder.Name = tmpOldFolderName;
                                string newParentNamePath = companyDbContext.ComFolders.First(f => f.Id == tmpFolder.ParentFolderId).NamePath;
                                tmpFolder.NamePath = newParentNamePath + tmpFolder.Name + "\\";
                                companyDbContext.ComFolders
                                    .Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath))
                                    .Update(x => new ComFolder() { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });
                                companyDbContext.SaveChanges();

                                // Audits the move as the user named "System", which must exist
                                // because First throws otherwise. Old and new locations are each
                                // recorded as NamePath + '?' + IdPath, using the values captured
                                // before the rename.
                                ComUser systemUser = companyDbContext.ComUsers.First(u => u.UserName == "System");
                                CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, tmpFolder.Id, null, null, null, ObjectTypesEnum.None, null, tmpOldFolderNamePath + '?' + tmpOldFolderIdPath, tmpFolder.ParentFolderId, null, null, null, null, tmpFolder.NamePath + '?' + tmpFolder.IdPath, folder.ParentFolderId);

                                // The descendants are reloaded after the batch update so that
                                // their NamePath and IdPath hold the new values.
                                List<ComFolder> movedChildFolders = companyDbContext.ComFolders
                                    .Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath))
                                    .ToList();
                                // Select is lazy, so this lambda runs only when BulkInsert
                                // enumerates it, and each entry's AuditDateTime is taken at that
                                // moment.
                                IEnumerable<ComAuditEntry> auditEntries = movedChildFolders.Select(x =>
                                {
                                    ComAuditEntry auditEntry = new ComAuditEntry()
                                    {
                                        ActorSid = systemUser.Sid,
                                        AuditDateTime = DateTimeOffset.UtcNow,
                                        ComActivityTypeId = (long)ComActivityTypesEnum.FolderLocationChanged,
                                        AuditObjectFolderId = x.Id,
                                        AuditObjectFolderId2 = x.ParentFolderId
                                    };
                                    // The old path of each descendant is rebuilt as the moved
                                    // folder's old path plus the descendant's suffix beyond the
                                    // moved folder's new path. Example: old "Root\A\Client1\", new
                                    // "Root\B\Sub\Client1\", child "Root\B\Sub\Client1\Docs\"
                                    // gives old "Root\A\Client1\Docs\". IdPath is rebuilt the same
                                    // way.
                                    auditEntry.Description = CompanyRepository.GetDescription(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, x.Id, null, null, null, ObjectTypesEnum.None, null, (tmpOldFolderNamePath + x.NamePath.Substring(tmpFolder.NamePath.Length)) + '?' + (tmpOldFolderIdPath + x.IdPath.Substring(tmpFolder.IdPath.Length)), x.ParentFolderId, null, null, null, null, x.NamePath + '?' + x.IdPath);
                                    return auditEntry;
                                });
                                // Inserts one audit entry per descendant in bulk. The SaveChanges
                                // that follows flushes anything still staged on the context.
                                companyDbContext.BulkInsert(auditEntries);
                                companyDbContext.SaveChanges();
                            }
                        }
                    }
                    else
                    {
                        // For non-client types, when no unmapped folder is found, a new folder is
                        // created under parentFolder.
                        folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "IN", folderEntityType, 7, (int)iconsEnum, linkingType);
                    }
                }
                else
                {
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName, "IN", folderEntityType, linkingType, true);
                }


                // Field [5] supplies the entity type list, and the identifying attribute name is
                // passed through as folderIdentifierAttributeName.
                SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, p[5], attributeName);

                //Function should return folder Null when passed TBA policy ids from IN
            }
            else
            {
                // For an existing client folder, if the attribute named by the string value of
                // feature row 40 is empty, parentFolder is replaced with the folder's current
                // parent. UpdateEntityFolder then receives that parent rather than the one reached
                // by the hierarchy walk.
                if (folderEntityType == "IN-Client")
                {
                    var externalApplicationFeatures = (from feature in companyDbContext.ComExternalApplicationFeatures
                                                       where feature.ComExternalApplicationCd == "IN" && feature.Id == 40
                                                       select feature).First();

                    string attributeName2 = externalApplicationFeatures.StringValue;

                    string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName2);
                    if (string.IsNullOrEmpty(attributeValue))
                    {
                        parentFolder = companyDbContext.ComFolders.First(f => f.Id == folder.ParentFolderId);
                    }
                }

                // Attributes are re-synchronized only when UpdateEntityFolder returns true.
                if (XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName))
                {
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, p[5], attributeName);
                }
            }

            return folder;
        }

        /// <summary>
        /// The expression is split on backslashes into segments. Unless the first segment starts
        /// with "$", a root "push" folder and a first-letter folder are resolved before that
        /// segment is processed. Later segments without '#' are entity type lists applied to the
        /// current folder. Other segments descend via ProcessExpression. Example:
        /// "&lt;seg1&gt;\&lt;seg2&gt;\~IN-Client" overwrites the client attributes on the folder
        /// produced by seg2.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression)
        {
            ComFolder comFolder = null;
            ComFolder pushFolder = null;

            string[] p = expression.Split(new char[] { '\\' });

            for (int i = 0; i < p.Length; i++)
            {
                string s = p[i];
                if (i == 0)
                {
                    if (!s.StartsWith("$"))
                    {
                        ComExternalApplicationRootFolder externalApplicationRootFolder = null;
                        var externalApplicationRootFolderFeature = (from p1 in companyDbContext.ComExternalApplicationFeatures
                                                                    where p1.ComExternalApplicationCd == "IN" && p1.Id == 40 
                                                                    select p1).First();
                        // Feature row 40's string value names the attribute whose value selects a
                        // root folder by SubQualifier. An empty value, or no match, falls back to
                        // the root with a null SubQualifier.
                        var propertyName = externalApplicationRootFolderFeature.StringValue;

                        string authorisedRep = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + propertyName);
                        if (!string.IsNullOrEmpty(authorisedRep))
                        {
                            externalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().FirstOrDefault(p1 => p1.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p1.SubQualifier == authorisedRep && p1.DatabaseQualifier == databaseQualifier);
                        }
                        if (externalApplicationRootFolder == null)
                        {
                            externalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().FirstOrDefault(p1 => p1.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p1.SubQualifier == null && p1.DatabaseQualifier == databaseQualifier);
                        }
                        if (externalApplicationRootFolder == null)
                        {
                            throw new Exception("Unknown External Database: " + databaseQualifier);
                        }

                        // The root folder must also appear in ComFoldersLive; otherwise the walk
                        // stops with an exception.
                        var query =
                                from y in
                                  (
                                    from x in companyDbContext.ComFolders.AsNoTracking()
                                    join z in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals z.Id
                                    select new { x, y = z }
                                  )
                                where y.x.Id == externalApplicationRootFolder.ComFolderId
                                select y.x;

                        pushFolder = query.FirstOrDefault();
                        if (pushFolder == null)
                        {
                            throw new Exception("ExternalApplicationRootFolder missing.");
                        }
                        comFolder = pushFolder;

                        // The folder-name expression in field [0] is evaluated, and its first
                        // character names an intermediate folder under the push folder. Example:
                        // "Smith Ltd" looks for or creates "S". The cleaned name must have at
                        // least one character, or Substring throws.
                        string[] q = s.Split(new char[] { '#' });
                        string exp = q[0];
                        string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, exp, GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        var query2 =
                                from y in
                                  (
                                    from x in companyDbContext.ComFolders.AsNoTracking()
                                    join z in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals z.Id
                                    select new { x, y = z }
                                  )
                                where y.x.ParentFolderId == pushFolder.Id && y.x.Name == folderName.Substring(0, 1)
                                select y.x;

                        ComFolder folder2 = query2.FirstOrDefault();
                        if (folder2 != null)
                        {
                            comFolder = folder2;
                        }
                        else
                        {
                            comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, comFolder, folderName.Substring(0, 1), null, "Unclassified", 8, 21, "NotApplicable");
                        }
                    }
                }
                else
                {
                    // A segment with no '#' leaves comFolder unchanged, so any later expression
                    // segment still descends from the same folder.
                    if (s.IndexOf("#") == -1)
                    {
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, s, null);
                        continue;                    
                    }                    
                }

                // For the first segment, comFolder is the letter folder, or null in the "$" form,
                // whose branch ignores the parent. A null result is treated as the TBA-policy
                // stop.
                comFolder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, s, pushFolder?.Id);
                if (comFolder == null)          //Function should return null when passed TBA policy ids from IN
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Entry point for one message. The message is parsed into "application", "entity" and
        /// "attribute" tables, the qualifier and the first entity row are validated, and only the
        /// "CreatedOrModified" action starts any hierarchy. Other types and actions return after
        /// validation. Each feature row read here must exist, and an empty hierarchy string is
        /// skipped.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            StringReader theReader = new StringReader(xmlChunkModel.XmlChunk);
            DataSet dataSet = new DataSet();
            // ReadXml infers tables from element names, so a message without an element of a given
            // name leaves that table null. The hierarchy code reads every attribute from the
            // "attribute" table.
            dataSet.ReadXml(theReader);

            var fromApplicationTable = dataSet.Tables["application"];
            var fromEntityTable = dataSet.Tables["entity"];
            var fromAttributeTable = dataSet.Tables["attribute"];

            // The application check runs before the entity checks, so a message for an unknown or
            // disabled application is rejected first.
            var databaseQualifier = GetDatabaseQualifier(fromApplicationTable, companyDbContext);
            if (fromEntityTable == null)
            {
                throw new Exception("Missing Entity Tag.");
            }
            if (fromEntityTable.Rows[0].IsNull("type"))
            {
                throw new Exception("Missing value of EntityType.");
            }
            if (fromEntityTable.Rows[0].IsNull("action"))
            {
                throw new Exception("Missing value of EntityAction.");
            }
            string entityType = fromEntityTable.Rows[0]["type"].ToString();
            string action = fromEntityTable.Rows[0]["action"].ToString();

            if (entityType == "IN-Client")
            {
                if (action == "CreatedOrModified")
                {
                    var externalApplicationFeature = (from p in companyDbContext.ComExternalApplicationFeatures
                                                      where p.ComExternalApplicationCd == "IN" && p.Id == 20
                                                      select p).First();
                    string folderHierarchy = externalApplicationFeature.StringValue; 
                    if (!string.IsNullOrEmpty(folderHierarchy))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, fromAttributeTable, databaseQualifier, folderHierarchy);
                    }
                }
            }

            // Policies run hierarchy 20 and then 22, in that order. Each run saves its own
            // changes, so the second one sees folders created by the first.
            if (entityType == "IN-Policy" || entityType == "IN-PolicyTask")
            {
                if (action == "CreatedOrModified")
                {
                    var externalApplicationFeature = (from p in companyDbContext.ComExternalApplicationFeatures
                                                      where p.ComExternalApplicationCd == "IN" && p.Id == 20
                                                      select p).First();
                    string folderHierarchy = externalApplicationFeature.StringValue; 
                    if (!string.IsNullOrEmpty(folderHierarchy))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, fromAttributeTable, databaseQualifier, folderHierarchy);
                    }

                  externalApplicationFeature = (from p in companyDbContext.ComExternalApplicationFeatures
                                                      where p.ComExternalApplicationCd == "IN" && p.Id == 22
                                                      select p).First();
                    folderHierarchy = externalApplicationFeature.StringValue; 
                    if (!string.IsNullOrEmpty(folderHierarchy))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, fromAttributeTable, databaseQualifier, folderHierarchy);
                    }
                }
            }

            // Claims run hierarchy 20 and then 21, so the folders from the shared hierarchy exist
            // before the claim-specific one is walked.
            if (entityType == "IN-Claim" || entityType == "IN-ClaimTask")
            {
                if (action == "CreatedOrModified")
                {
                    var externalApplicationFeature = (from p in companyDbContext.ComExternalApplicationFeatures
                                                      where p.ComExternalApplicationCd == "IN" && p.Id == 20
                                                      select p).First();
                    string folderHierarchy = externalApplicationFeature.StringValue;
                    
                    if (!string.IsNullOrEmpty(folderHierarchy))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, fromAttributeTable, databaseQualifier, folderHierarchy);
                    }

                  externalApplicationFeature = (from p in companyDbContext.ComExternalApplicationFeatures
                                                      where p.ComExternalApplicationCd == "IN" && p.Id == 21
                                                      select p).First();
                    folderHierarchy = externalApplicationFeature.StringValue; 
                    if (!string.IsNullOrEmpty(folderHierarchy))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, fromAttributeTable, databaseQualifier, folderHierarchy);
                    }
                }
            }
        }
    }
}
