/*
 * Turns one XML chunk sent by the "SF" external application into company folders and folder
 * attributes. ProcessXmlChunk loads the chunk into a DataSet and checks the application row and
 * the SF setting. It then picks a stored folder expression by entity type and passes it to
 * SynchronizeFolderHierarchy. That method walks the expression one backslash-separated level at a
 * time, handing each '#'-separated segment to ProcessExpression, which finds, maps, moves or
 * creates the folder for that level. SynchronizeFolder then writes attribute values onto the
 * folder, each resolved by GetAttributeValue_ByName from the chunk's attribute table. All steps
 * share one CompanyDbContext, and several save changes partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using Z.EntityFramework.Plus;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow;
using AppUow.Company;
using AppUow.Helpers;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Has no fields. Every method works only on its arguments, so one chunk's context, attribute
    /// table and database qualifier must be passed unchanged through the whole chain of calls.
    /// </summary>
    public static class SfHelper
    {       

        /// <summary>
        /// Reads the "database" column of the first application row, then requires a
        /// ComExternalApplications row with Cd "SF" that is enabled. The qualifier is returned only
        /// after both checks pass. A table with no rows fails on Rows[0] with the runtime's own
        /// exception rather than the messages below.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw new Exception("Missing value of Application Database.");
            }

            // DBNull was ruled out above, so this is the text of a present value, which may still
            // be an empty string.
            var databaseQualifier = applicationTable.Rows[0]["database"].ToString();

            // Read only for its IsEnabled flag, so it is not tracked and nothing on the context
            // changes.
            var comExternalApplication = companyDbContext.ComExternalApplications.AsNoTracking().FirstOrDefault(p => p.Cd == "SF");
            if(comExternalApplication == null)
            {
                throw new Exception("Unknown Application Id: SF");
            }

            if (!comExternalApplication.IsEnabled)
            {
                throw new Exception("Support for Application: SF is not enabled.");
            }

            return databaseQualifier;
        }

        /// <summary>
        /// Resolves one attribute name to its string value. A leading "?" makes the value optional,
        /// so a missing or empty value returns "" instead of throwing. ExternalDatabase and
        /// SF-UniqueHandle are built here; every other name is read from the row of attributeTable
        /// whose id equals the name. The signature matches the delegate that ProcessExpression and
        /// SynchronizeFolderHierarchy pass to XmlHelper.GetValueFromExpression.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            // Only one "?" is stripped, so "??X" looks up the name "?X".
            bool isOptional = attributeName.StartsWith("?");
            if (isOptional)
            {
                attributeName = attributeName.Substring(1);
            }

            // Returned before the optional check, so this name never raises a missing-value
            // exception.
            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier;
            }

            if (attributeName == "SF-UniqueHandle")
            {
                // Requested without "?", so a missing account id throws inside this nested call
                // even when the handle was asked for as optional.
                var sfAccountId = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "SF-AccountId");
                if (string.IsNullOrEmpty(sfAccountId))
                {
                    throw new Exception("Missing value for SF-AccountId.");
                }
                // Example: account id "A1", windows folder id 5 and database "DB" give
                // "A1-VELTEVIK-5-DB". The same account id gives a different handle for each folder and
                // database. The account id is required here, even when the handle itself is asked
                // for as optional.
                var value = sfAccountId + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return value;
            }

            string attributeValue = null;

            // The filter is set on the table's shared DefaultView and stays in place until the
            // next lookup replaces it. Nested lookups below run only after this value has been
            // read, so they cannot disturb it.
            attributeTable.DefaultView.RowFilter = string.Format("id = '{0}'", attributeName);
            // With several matching rows, only the first in view order is used. No match gives "".
            if (attributeTable.DefaultView.Count > 0)
            {
                // Convert.ToString turns DBNull into an empty string, so a null cell and an absent
                // row both end up as "".
                var temp = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                if (string.IsNullOrEmpty(temp))
                {
                    attributeValue = "";
                }
                else
                {
                    attributeValue = temp;
                }
            }
            else
            {
                attributeValue = "";
            }

            // Whitespace counts as blank only for this fallback. A blank SF-TradingAs takes
            // SF-AccountName, which is looked up as required, so a chunk with neither value throws
            // "Missing value for SF-AccountName" even when SF-TradingAs was asked for with "?".
            if (string.IsNullOrWhiteSpace(attributeValue))
            {
                if (attributeName == "SF-TradingAs")
                {
                    attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "SF-AccountName");
                }
            }

            // IsNullOrEmpty, not IsNullOrWhiteSpace: a value of " " for SF-Type counts as present
            // and is returned as " ".
            if (isOptional == false && string.IsNullOrEmpty(attributeValue))
            {
                throw new Exception(string.Format("Missing value for {0}", attributeName));
            }

            return attributeValue;
        }

        /// <summary>
        /// Joins ComFolders with ComFoldersLive on Id, so only folders also present in the live set
        /// qualify. Returns the first child of parentFolderId with exactly this name, or null.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            var query = from x in companyDbContext.ComFolders.AsNoTracking()
                        from y in companyDbContext.ComFoldersLive
                        where x.Id == y.Id
                              && x.ParentFolderId == parentFolderId
                              && x.Name == attributeValue
                        select x;

            var temp = query.FirstOrDefault();

            return temp;
        }

        /// <summary>
        /// Keeps a single value per attribute on the folder: the first existing row is overwritten,
        /// otherwise one row is added. The change is only tracked; SynchronizeFolder saves it.
        /// ComAttributes.First throws when no attribute has this name.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {            
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);
            // Queried without AsNoTracking, so the assignment to an existing row below is picked
            // up by the later SaveChanges.
            var comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);
            var attributeValue = "";

            // Read as optional, so a missing value is stored as the cleaned form of "" rather than
            // failing, except for SF-UniqueHandle and an empty SF-TradingAs, whose nested lookups
            // can still throw.
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);

            if (comFolderAttribute == null)
            {
                comFolderAttribute = new ComFolderAttribute();
                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
            }
        }

        /// <summary>
        /// Lets one attribute hold several values on the same folder. A new row is added unless a
        /// row already has the same cleaned value. Example: a folder with SF-Type "Broker"
        /// receiving "Insurer" gains a second row; receiving "Broker" again only reassigns the
        /// existing row. Contrast UpdateAttributeValue, which overwrites.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);
            var attributeValue = "";

            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            // Cleaned before the duplicate search, so the comparison uses the same text that gets
            // stored.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            // Rows whose StringValue is null never count as duplicates, so they are left as they
            // are and a new row is added beside them.
            var comFolderAttributeDuplicate = companyDbContext.ComFolderAttributes.FirstOrDefault(
                p => p.ComFolderId == comFolder.Id 
                && p.ComAttributeId == comAttribute.Id
                && p.StringValue != null
                && p.StringValue == attributeValue);

            if (comFolderAttributeDuplicate == null)
            {
                var comFolderAttributeNext = new ComFolderAttribute();
                comFolderAttributeNext.ComAttributeId = comAttribute.Id;
                comFolderAttributeNext.ComFolderId = comFolder.Id;
                comFolderAttributeNext.StringValue = attributeValue;
                companyDbContext.ComFolderAttributes.Add(comFolderAttributeNext);
            }
            else
            {
                comFolderAttributeDuplicate.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// Applies a comma-separated list of attribute groups to one folder. A "~" prefix selects
        /// UpdateAttributeValue (one overwritten value per attribute); without it AddAttributeValue
        /// accumulates values. Four group names are recognised and any other entry is skipped.
        /// Nothing is saved until every entry has been handled.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList, string folderIdentifierAttributeName)
        {
            // First throws when the folder's category row does not exist, so an uncategorised
            // folder stops the sync here.
            var comFolderCategory = companyDbContext.ComFolderCategories.AsNoTracking().First(p => p.Id == comFolder.ComFolderCategoryId);

            // Entries are not trimmed: "~SF-Broker,SF-TypeDetail" updates the broker group and
            // adds the type-detail group, but " SF-TypeDetail" with a leading space matches no
            // branch.
            string[] attributeTypes = entityTypeList.Split(',');
            foreach (var attributeType in attributeTypes)
            {
                var next = attributeType;

                bool optional = next.StartsWith("~");
                if (optional)
                {
                    next = next.Substring(1);
                }

                if (next == "SF-AccountRecordType")
                {
                    if (optional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        // SF-UniqueHandle needs SF-AccountId even though it is requested as
                        // optional, so a chunk without an account id throws here before this
                        // method saves.
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                    }
                }
                else if (next == "SF-TypeDetail")
                {
                    if (optional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                    }
                }
                else if (next == "SF-Broker")
                {
                    if (optional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                        // SF-Broker and SF-SteadfastCompany also carry SF-TradingAs, which falls
                        // back to SF-AccountName when blank.
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-TradingAs", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-TradingAs", null);
                    }
                }
                else if (next == "SF-SteadfastCompany")
                {
                    if (optional)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-UniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountId", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-AccountName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-Type", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "SF-TradingAs", null);
                    }
                }
            }

            // One save covers every attribute row added or changed in the loop.
            companyDbContext.SaveChanges();
        }

        /// <summary>
        /// Handles one folder segment with '#'-separated parts: 0 name expression ("!" prefix sets
        /// Delinked), 1 icon, 2 lookup category, 3 identifier attribute or "FOLDER NAME", 4
        /// identifier expression ("*" or "^" prefix), 5 attribute list for SynchronizeFolder, and
        /// optionally 6 and 7 for moving an existing folder. Fewer than six parts throws when
        /// indexed. Returns the folder used, which becomes the parent of the next level.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId, string entityType)
        {
            ComFolder folder = null;

            // Parse Folder expression into parts using #            
            string[] folderExpressionParts = folderExpression.Split('#');

            // Example: a first part "!X" is evaluated as "X" and the folder is created or mapped
            // with method "Delinked"; without "!" it is "Linked".
            string linkingExpresion = folderExpressionParts[0];
            string folderLinkingMethod = "Linked";
            if (linkingExpresion.StartsWith("!"))
            {
                linkingExpresion = linkingExpresion.Substring(1);
                folderLinkingMethod = "Delinked";
            }

            // 1) Compute Folder Name from first segment
            string folderNameExpression = linkingExpresion;
            string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderNameExpression, GetAttributeValue_ByName);
            folderName = CompanyRepository.GetCleanValue(folderName);

            // 2) Parse visual qualifier, using second segment
            string visualExpression = folderExpressionParts[1];
            IconsEnum icon;
            // The parse result is ignored, so an unknown icon name leaves icon at
            // default(IconsEnum).
            Enum.TryParse<IconsEnum>(visualExpression, out icon);

            // 3)  Process tag and value name
            string lookupAttributeName = folderExpressionParts[2];
            string folderIdentifierAttributeName = folderExpressionParts[3];

            string folderIdentifierAttributeNameExpression = folderExpressionParts[4];
            // Only the unmapped-folder searches use this: "*" gives 1, "^" gives -1, and no prefix
            // gives 0. Only one prefix is stripped, and "*" is checked first.
            int directionSearch = 0;
            if (folderIdentifierAttributeNameExpression.StartsWith("*"))
            {
                directionSearch = 1;
                folderIdentifierAttributeNameExpression = folderIdentifierAttributeNameExpression.Substring(1);
            }
            else
            {
                if (folderIdentifierAttributeNameExpression.StartsWith("^"))
                {
                    directionSearch = -1;
                    folderIdentifierAttributeNameExpression = folderIdentifierAttributeNameExpression.Substring(1);
                }
            }

            var folderIdentifierValue = "";
            // This evaluated value drives only the unmapped-folder searches. The mapped lookups
            // below read the attribute named in part 3 directly instead.
            folderIdentifierValue = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeNameExpression, GetAttributeValue_ByName);
            folderIdentifierValue = CompanyRepository.GetCleanValue(folderIdentifierValue);

            // See if this folder already exists by Folder Name
            if (folderIdentifierAttributeName == "FOLDER NAME")
            {
                // Matches by the computed folder name under the parent, or with a null parent id
                // when there is no parent.
                folder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder == null ? (long?)null : parentFolder.Id, folderIdentifierAttributeName, folderName);
            }
            else
            {
                // For these four categories the lookup passes no parent, so an entity already
                // mapped anywhere is found. The identifier is read as required, so a missing value
                // throws.
                if (lookupAttributeName == "SF-Broker" || lookupAttributeName == "SF-SteadfastCompany" || lookupAttributeName == "SF-AccountRecordType" || lookupAttributeName == "SF-TypeDetail")
                {
                    var folderIdentifierValueForLookup = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);                    
                    folder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, folderIdentifierValueForLookup);                    
                }
                else
                {
                    // Other categories are looked up only under the current parent, and the
                    // identifier is again required.
                    var folderIdentifierValueForExistingCheck = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);                    
                    folder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder == null ? (long?)null : parentFolder.Id, folderIdentifierAttributeName, folderIdentifierValueForExistingCheck);
                }
            }

            // No mapped folder was found, so the code searches for an existing unmapped folder to
            // adopt and otherwise creates one.
            if (folder == null)
            {
                /*
                if we do not find the folder based on the "Company Folder ATTRIBUTE", 
                then search for the folder on the basis of "Company Folder Name #Red" from the cached 
                table ComFolderLive */
                if (lookupAttributeName == "SF-Broker" || lookupAttributeName == "SF-SteadfastCompany" || lookupAttributeName == "SF-AccountRecordType" || lookupAttributeName == "SF-TypeDetail")
                {
                    // SF-SteadfastCompany passes 1 where the other three categories pass 2.
                    // pushFolderId.Value throws when the hierarchy started with "$", because no
                    // push folder exists then.
                    if(lookupAttributeName == "SF-Broker" || lookupAttributeName == "SF-AccountRecordType" || lookupAttributeName == "SF-TypeDetail")
                    {
                        folder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, folderIdentifierValue, 2, directionSearch);
                    }
                    else
                    {
                        folder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, folderIdentifierValue, 1, directionSearch);
                    }
                }
                else
                {
                    // Non-account categories search under the current parent, so parentFolder must
                    // not be null here.
                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, folderIdentifierValue, 1, directionSearch);
                }
                

                // The four account categories always enter, because a found folder still has to be
                // mapped or moved. Other categories enter only to create a folder; a found one is
                // mapped in place in the else branch.
                if (folder == null || (lookupAttributeName == "SF-Broker" || lookupAttributeName == "SF-SteadfastCompany" || lookupAttributeName == "SF-AccountRecordType" || lookupAttributeName == "SF-TypeDetail"))
                {
                    if (lookupAttributeName == "SF-Broker" || lookupAttributeName == "SF-SteadfastCompany" || lookupAttributeName == "SF-AccountRecordType" || lookupAttributeName == "SF-TypeDetail")
                    {
                        if (folder == null)
                        {
                            // Try and find it below one of our root folders
                            var rootFolders = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier).ToList();
                            // Root folders registered for this windows folder id and database
                            // qualifier are tried in the order the query returns them, and the
                            // loop stops at the first hit.
                            for (int i = 0; i < rootFolders.Count; i++)
                            {
                                if (lookupAttributeName == "SF-Broker" || lookupAttributeName == "SF-AccountRecordType" || lookupAttributeName == "SF-TypeDetail")
                                {
                                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, rootFolders[i].ComFolderId, folderIdentifierValue, 2, directionSearch);
                                }
                                else
                                {
                                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, rootFolders[i].ComFolderId, folderIdentifierValue, 1, directionSearch);
                                }

                                if (folder != null)
                                {
                                    break;
                                }
                            }
                        }

                        // Still not found, so create it.
                        if (folder == null)
                        {

                            // Create New Folder
                            folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "SF", lookupAttributeName, 7, (int)icon, folderLinkingMethod);
                        }
                        else
                        {
                            // With fewer than seven parts, the found folder is mapped where it is.
                            // With seven or more, a new folder is created and the found folder is
                            // moved under a child of it named by part 6.
                            if (folderExpressionParts.Length < 7)
                            {
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName, "SF", lookupAttributeName, folderLinkingMethod);
                            }
                            else
                            {
                                var existingFolderToBeMoved = folder;
                                // The category is read before remapping so the moved folder keeps
                                // its current category name when it is mapped below.
                                var comFolderCategory = companyDbContext.ComFolderCategories.First(p => p.Id == existingFolderToBeMoved.ComFolderCategoryId);

                                var tmpFolder = folder;
                                string tmpOldFolderName = null;
                                string tmpOldFolderNamePath = null;
                                string tmpOldFolderIdPath = null;
                                int tmpOldFolderIdPathLength = 0;
                                int tmpOldFolderNamePathLength = 0;
                                if (tmpFolder != null)
                                {
                                    // Attaching makes the name and path assignments below tracked,
                                    // so the SaveChanges that follows writes them.
                                    companyDbContext.ComFolders.Attach(tmpFolder);
                                    tmpOldFolderName = tmpFolder.Name;
                                    tmpOldFolderNamePath = tmpFolder.NamePath;
                                    tmpOldFolderIdPath = tmpFolder.IdPath;
                                    // The found folder takes a fresh GUID name, so its old name is
                                    // free while the new folder is created. The old name is put
                                    // back after the move.
                                    tmpFolder.Name = Guid.NewGuid().ToString();
                                    // The folder's own NamePath is rebuilt as the parent's path
                                    // plus name plus a backslash. Example: parent "R\" and the
                                    // GUID give "R\<guid>\".
                                    var parentFolderNamePath = companyDbContext.ComFolders.First(p => p.Id == tmpFolder.ParentFolderId).NamePath;
                                    // The old lengths must be measured before NamePath is
                                    // reassigned; the descendant update uses the old length to cut
                                    // the old prefix off each path.
                                    tmpOldFolderNamePathLength = tmpFolder.NamePath.Length;
                                    tmpOldFolderIdPathLength = tmpFolder.IdPath.Length;
                                    tmpFolder.NamePath = parentFolderNamePath + tmpFolder.Name + "\\";
                                    
                                    // This batch Update runs straight against the database rather
                                    // than through the change tracker. Descendants are picked by
                                    // IdPath prefix, which the rename leaves unchanged. Example:
                                    // old prefix "R\Acme\" (7 characters) and a child
                                    // "R\Acme\Sub\" give Substring(7) "Sub\", so the child becomes
                                    // "R\<guid>\Sub\".
                                    companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).Update(x => new ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(tmpOldFolderNamePathLength) });

                                    companyDbContext.SaveChanges();
                                }                        

                                // Create New Folder
                                folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "SF", lookupAttributeName, 7, (int)icon, folderLinkingMethod);

                                // "Gray" is used when part 7 is absent; an unparsable name leaves
                                // the default enum value.
                                string secondIconText = "Gray";
                                if (folderExpressionParts.Length > 7)
                                {
                                    secondIconText = folderExpressionParts[7];
                                }
                                IconsEnum seconIcon;
                                Enum.TryParse<IconsEnum>(secondIconText, out seconIcon);
                                // Part 6 is used verbatim as the child folder's name, not
                                // evaluated as an expression, and the child is created as
                                // "Unclassified" under the new folder.
                                var comFolderForTransferedFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, folder, folderExpressionParts[6], "SF", "Unclassified", 7, (int)seconIcon, folderLinkingMethod);

                                // The existing folder goes under that child with its captured
                                // category name. setName is false whenever the folder was renamed
                                // above.
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, comFolderForTransferedFolder, existingFolderToBeMoved, existingFolderToBeMoved.Name, "SF", comFolderCategory.Name, folderLinkingMethod, setName: tmpFolder != null ? false : true);

                                if (tmpFolder != null)
                                {
                                    // Lengths are measured again from the folder's current
                                    // GUID-based path, which its descendants now carry as their
                                    // prefix.
                                    tmpOldFolderNamePathLength = tmpFolder.NamePath.Length;
                                    tmpOldFolderIdPathLength = tmpFolder.IdPath.Length;
                                    tmpFolder.Name = tmpOldFolderName;
                                    // The parent is read after mapping, so the restored path is
                                    // built under whatever parent the folder now has.
                                    var newParentFolderNamePath = companyDbContext.ComFolders.First(p => p.Id == tmpFolder.ParentFolderId).NamePath;
                                    tmpFolder.NamePath = newParentFolderNamePath + tmpFolder.Name + "\\";
                                    // This is the same prefix swap as before, now replacing the
                                    // GUID name with the restored original name on every
                                    // descendant.
                                    companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).Update(x => new ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(tmpOldFolderNamePathLength) });

                                    companyDbContext.SaveChanges();

                                    // A user named "System" must exist; First throws otherwise.
                                    // Its identity is recorded as the actor in every audit entry
                                    // below.
                                    var systemUser = companyDbContext.ComUsers.First(p => p.UserName == "System");
                                    // Records the moved folder's old and new location, each
                                    // written as NamePath and IdPath joined by '?'. The old values
                                    // were captured before the temporary rename.
                                    CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.UpdatedFolderAttribute, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, tmpFolder.Id, null, null, null, ObjectTypesEnum.Folder, null, tmpOldFolderNamePath + '?' + tmpOldFolderIdPath, tmpFolder.ParentFolderId, null, null, null, null, tmpFolder.NamePath + '?' + tmpFolder.IdPath, folder.ParentFolderId);

                                    // Descendants are re-read from the database after the batch
                                    // updates, so their NamePath and IdPath already hold the new
                                    // prefix.
                                    var tmpFolderDescendents = companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).ToList();

                                    // Each descendant's old path is rebuilt from the moved
                                    // folder's old path plus the part of the descendant's path
                                    // below it. Example: new prefix "N\Acme\" (7 characters) and
                                    // child "N\Acme\Sub\" give "Sub\", so the old path becomes
                                    // "R\Acme\Sub\". The sequence is lazy, so each timestamp is
                                    // taken as BulkInsert enumerates it.
                                    IEnumerable<ComAuditEntry> allComAuditEntries = tmpFolderDescendents.Select(
                                        x =>
                                        {
                                            ComAuditEntry a = new ComAuditEntry
                                            {
                                                ActorSid = systemUser.Sid,
                                                AuditDateTime = DateTimeOffset.UtcNow,
                                                ComActivityTypeId = (int)ComActivityTypesEnum.UpdatedFolderAttribute,
                                                AuditObjectFolderId = x.Id,
                                                AuditObjectFolderId2 = x.ParentFolderId,
                                                Description = CompanyRepository.GetDescription(companyDbContext.Database, ComActivityTypesEnum.UpdatedFolderAttribute, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, x.Id, null, null, null, ObjectTypesEnum.Folder, null, tmpOldFolderNamePath + x.NamePath.Substring(tmpFolder.NamePath.Length) + '?' + tmpOldFolderIdPath + x.IdPath.Substring(tmpFolder.IdPath.Length), x.ParentFolderId, null, null, null, null, x.NamePath + '?' + x.IdPath)
                                            };
                                            return a;
                                        }
                                    );

                                    companyDbContext.BulkInsert(allComAuditEntries);

                                    companyDbContext.SaveChanges();
                                }

                            }

                        }
                    }
                    else
                    {
                        // A non-account category with no folder found gets a new folder under the
                        // current parent.
                        folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "SF", lookupAttributeName, 7, (int)icon, folderLinkingMethod);
                    }
                }
                else
                {
                    // A non-account category that found an unmapped folder has it mapped in place
                    // under the current parent.
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName, "SF", lookupAttributeName, folderLinkingMethod);
                }

                // Both newly created and newly mapped folders receive the attribute list from part
                // 5.
                SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, folderExpressionParts[5], folderIdentifierAttributeName);
            }
            else
            {
                // A mapped folder already exists. If its category name differs from entityType, it
                // is moved to the category with that name before being updated.
                var comFolderCategory = companyDbContext.ComFolderCategories.First(p => p.Id == folder.ComFolderCategoryId);

                if (comFolderCategory.Name != entityType)
                {
                    // Pending changes are saved before the category is detached, so the detach
                    // works on persisted rows.
                    companyDbContext.SaveChanges();

                    // Remove The Folder From Its Current Company Folder Category
                    ComFolderHelper.DetachFolderCategory(companyDbContext, folder);

                    // Change Folder Category
                    var newComFolderCategory = companyDbContext.ComFolderCategories.First(p => p.Name == entityType);
                    // Attaching makes the new ComFolderCategoryId tracked, so the following
                    // SaveChanges writes it before the new category is applied.
                    companyDbContext.ComFolders.Attach(folder);
                    folder.ComFolderCategoryId = newComFolderCategory.Id;
                    companyDbContext.SaveChanges();

                    // Apply The New Folder To The New Company Folder Category
                    ComFolderHelper.ApplyFolderCategory(companyDbContext, folder);

                    companyDbContext.SaveChanges();
                }

                // Update existing folder
                var folderUpdated = XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName);
                // Attributes are synced only when UpdateEntityFolder reports a change, so an
                // unchanged existing folder keeps its attribute rows as they are.
                if (folderUpdated)
                {
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, folderExpressionParts[5], folderIdentifierAttributeName);                    
                }
            }

            return folder;
        }

        /// <summary>
        /// Splits the expression on backslashes and walks down one level per segment. Unless it
        /// starts with "$", the first segment starts from a configured root folder and, for every
        /// type except SF-SteadfastCompany, a one-letter group folder below it. Later segments
        /// containing '#' create or find the next folder under the previous one. Later segments
        /// without '#' are attribute lists for the current folder. The walk stops early if
        /// ProcessExpression returns null.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression, string entityType)
        {
            ComFolder folder = null;
            ComFolder pushFolder = null;
            string[] folderExpressions = expression.Split('\\');

            int folderExpressionIndex = 0;

            while (folderExpressionIndex < folderExpressions.Length)
            {
                var folderExpression = folderExpressions[folderExpressionIndex];

                if (folderExpressionIndex == 0)
                {
                    // Push (i.e. Create folder from scratch with a defined starting point for branding)
                    if (folderExpression.StartsWith("$") == false)
                    {
                        ComExternalApplicationRootFolder rootComExternalApplicationRootFolder = null;

                        // The feature row whose Name equals entityType must exist. Its
                        // LocationExpression is evaluated against the attributes to give an
                        // optional sub-qualifier for choosing the root.
                        var locationExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "SF" && p.Name == entityType).LocationExpression;
                        var subQualifier = XmlHelper.EvaluateExpression(locationExpression, attributeTable);

                        if (!string.IsNullOrEmpty(subQualifier))
                        {
                            rootComExternalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == subQualifier && p.DatabaseQualifier == databaseQualifier).FirstOrDefault();
                        }
                        // When there is no sub-qualifier or no root matches it, the root
                        // registered with a null SubQualifier for this folder and database is
                        // used.
                        if (rootComExternalApplicationRootFolder == null)
                        {
                            rootComExternalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == null && p.DatabaseQualifier == databaseQualifier).FirstOrDefault();
                        }

                        if (rootComExternalApplicationRootFolder == null)
                        {
                            throw new Exception(string.Concat("Unknown External Database: ", databaseQualifier));
                        }

                        // The root folder must also appear in ComFoldersLive, otherwise the walk
                        // fails below.
                        var query = from x in companyDbContext.ComFolders.AsNoTracking()
                                    from y in companyDbContext.ComFoldersLive
                                    where x.Id == y.Id && x.Id == rootComExternalApplicationRootFolder.ComFolderId
                                    select x;

                        pushFolder = query.FirstOrDefault();
                        if(pushFolder == null)
                        {
                            throw new Exception("ExternalApplicationRootFolder missing.");
                        }

                        folder = pushFolder;
                    
                        string[] folderExpressionParts = folderExpression.Split('#');

                        // Only part 0 is evaluated here, to get the name whose first letter picks
                        // the group folder; ProcessExpression evaluates the whole segment again.
                        string folderNameExpression = folderExpressionParts[0];                    
                        string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderNameExpression, GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        if (entityType != "SF-SteadfastCompany")
                        {

                            // Groups by the first character of the name: "Acme Insurance" goes
                            // under a child "A" of the root. An empty name throws in Substring.
                            var query2 = from x in companyDbContext.ComFolders.AsNoTracking()
                                         from y in companyDbContext.ComFoldersLive
                                         where x.Id == y.Id && x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1)
                                         select x;

                            var testFolder = query2.FirstOrDefault();

                            if (testFolder != null)
                            {
                                folder = testFolder;
                            }
                            else
                            {
                                // Autocreate Alpha Grouping Category Folder For Businesses
                                folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, folder, folderName.Substring(0, 1), "SF", "Unclassified", (int)FolderKindsEnum.EntityGroupHead, 21, "NotApplicable");
                            }
                        }
                    }
                }
                else
                {
                    // Hierarchy (i.e. recursively progress down the hierarchy tree)
                    if (folderExpression.IndexOf("#") == -1)
                    {
                        // A segment without '#', such as "~SF-Broker", is an attribute list
                        // applied to the folder reached so far. No new level is created, so the
                        // folder stays the same for the next segment.
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, folderExpression, null);
                        folderExpressionIndex++;
                        continue;
                    }
                }

                // When the first segment starts with "$", folder is still null, so that folder is
                // found or created with no parent, and pushFolder stays null for the whole walk.
                folder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, folderExpression, pushFolder?.Id, entityType);
                // A null folder stops the walk, so the remaining segments are not processed.
                if (folder == null)
                {
                    return;
                }
                folderExpressionIndex++;
            }

        }

        /// <summary>
        /// Entry point for one chunk. Only the first entity row is read, and only the action
        /// "CreatedOrModified" does any work. Unlisted entity types and other actions return
        /// without changes.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            var xmlStringReader = new StringReader(xmlChunkModel.XmlChunk);

            var ds = new DataSet();
            // ReadXml infers a schema, turning each repeated element name into a table; the code
            // relies on elements named "application", "entity" and "attribute".
            ds.ReadXml(xmlStringReader);

            var applicationTable = ds.Tables["application"];
            var entityTable = ds.Tables["entity"];
            var attributeTable = ds.Tables["attribute"];
            
            // The application check runs before the entity checks, so a disabled SF application
            // fails even when the entity data is incomplete.
            var databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            if (entityTable == null)
            {
                throw new Exception("Missing Entity Tag.");
            }

            if (entityTable.Rows[0].IsNull("type"))
            {
                throw new Exception("Missing value of EntityType.");
            }

            if (entityTable.Rows[0].IsNull("action"))
            {
                throw new Exception("Missing value of EntityAction.");
            }

            var entityType = entityTable.Rows[0]["type"].ToString();
            var entityAction = entityTable.Rows[0]["action"].ToString();

            // Each group of entity types reads the folder expression from a fixed feature Id and
            // passes on a type name. That name is later matched against feature names and folder
            // category names. "SF-Steadfast Company", with a space, is passed as
            // "SF-SteadfastCompany"; the other groups become "SF-AccountRecordType" and
            // "SF-TypeDetail".
            if (entityType == "SF-Broker")
            {

                if (entityAction == "CreatedOrModified")
                {
                    // First throws when the feature row is missing. An empty expression makes this
                    // chunk a no-op.
                    var masterFolderExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "SF" && p.Id == 28).StringValue;
                    if (string.IsNullOrEmpty(masterFolderExpression) == false)
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, masterFolderExpression, entityType);
                    }
                }
            }
            else if (entityType == "SF-Steadfast Company")
            {
                if (entityAction == "CreatedOrModified")
                {
                    var masterFolderExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "SF" && p.Id == 30).StringValue;
                    if (string.IsNullOrEmpty(masterFolderExpression) == false)
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, masterFolderExpression, "SF-SteadfastCompany");
                    }
                }
            }
            else if ( entityType == "SF-Other" || entityType == "SF-Premium Funder" || entityType == "SF-Service Provider")
            {
                if (entityAction == "CreatedOrModified")
                {
                    var masterFolderExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "SF" && p.Id == 29).StringValue;
                    if (string.IsNullOrEmpty(masterFolderExpression) == false)
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, masterFolderExpression, "SF-AccountRecordType");
                    }
                }
            }
            else if (entityType == "SF-Direct Insurer" || entityType == "SF-Insurer" || entityType == "SF-Underwriting Agency" || entityType == "SF-Wholesale Broker Facility" || entityType == "SF-Direct Offshore Foreign Insurer" || entityType == "SF-Reinsurer" || entityType == "SF-Authorised Representative")
            {
                if (entityAction == "CreatedOrModified")
                {
                    var masterFolderExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "SF" && p.Id == 31).StringValue;
                    if (string.IsNullOrEmpty(masterFolderExpression) == false)
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, masterFolderExpression, "SF-TypeDetail");
                    }
                }
            }

        }
    }
}
