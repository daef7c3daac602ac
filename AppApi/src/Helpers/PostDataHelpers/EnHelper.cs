/*
 * Imports entity data pushed by the external application with code "EN" and mirrors it as folders
 * and folder attributes in the company database. ProcessXmlChunk is the entry point. It reads the
 * XML chunk into a DataSet and validates the application and entity rows. Depending on entity type
 * and action, it either hands a file path to InsertFile or runs SynchronizeFolderHierarchy with a
 * configured path expression. That method walks the expression segment by segment through
 * ProcessExpression, which finds, maps or creates each folder, and SynchronizeFolder, which writes
 * attribute rows. Every value is read through GetAttributeValue_ByName, which changes the shared
 * DefaultView row filter of the attribute table on each generic lookup.
 */
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Z.EntityFramework.Plus;

namespace AppApi.Helpers.PostDataHelpers
{
    public static partial class EnHelper

    {
        /// <summary>
        /// Reads the "database" column of the first application row, then checks that an "EN"
        /// external application exists and is enabled, throwing otherwise. The returned text scopes
        /// root-folder lookups and synthesized handles everywhere else. Rows[0] needs at least one
        /// row, so an empty table fails on the indexer.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {

            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw (new Exception("Missing value of Application Database."));
            }


            // Extract Database Name
            string databaseQualifier = applicationTable.Rows[0]["database"].ToString();

            // Read-only query, since only IsEnabled is inspected; this runs after the database
            // value is read, so a missing database value is reported first.
            var comExternalApplication = companyDbContext.ComExternalApplications.AsNoTracking().FirstOrDefault(p => p.Cd == "EN");
            if (comExternalApplication == null)
            {
                throw (new Exception("Unknown Application Id: EN"));
            }
            else
            {
                if (!comExternalApplication.IsEnabled)
                {
                    throw (new Exception("Support for Application: EN is not enabled."));
                }
            }

            return databaseQualifier;
        }

        /// <summary>
        /// Resolves a name to a string value. A leading "?" makes the name optional: a missing or
        /// empty value returns "" instead of throwing. "ExternalDatabase" and the "EN-" names are
        /// synthesized: they recurse with a raw attribute name that has no "?". The optional flag
        /// therefore does not reach the nested lookup, so "?EN-ProductReference" still throws when
        /// data_ProductReference is missing or empty.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            // The prefix is stripped first so that every comparison below sees the bare name.
            bool optional = attributeName.StartsWith("?");
            if (optional)
            {
                attributeName = attributeName.Substring(1);
            }

            // Comes from the application row, not the attribute table.
            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier;
            }
            else if (attributeName == "EN-InsuredUniqueHandle")
            {
                // This nested lookup is required, so a missing INSURED_Reference throws inside
                // that call with its own message.
                string insuredUniqueHandle = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "INSURED_Reference");
                if (string.IsNullOrEmpty(insuredUniqueHandle))
                {
                    throw (new Exception("Missing value for EN-ClientUniqueHandle."));
                }

                // The handle is scoped to the windows folder and the database, for example "A17"
                // with folder 5 and database "DB1" gives "A17-VELTEVIK-5-DB1", so equal references from
                // different sources do not collide.
                string insuredUniqueHandleSynthesized = insuredUniqueHandle + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return insuredUniqueHandleSynthesized;

            }
            else if (attributeName == "EN-ProductReference")
            {
                // Returned unchanged, with no scoping by folder or database, unlike the insured
                // handle.
                string productReference = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "data_ProductReference");
                if (string.IsNullOrEmpty(productReference))
                {
                    throw (new Exception("Missing value for EN-ProductReference."));
                }

                var productReferenceVerbatim = productReference;

                return productReferenceVerbatim;
            }
            else if (attributeName == "EN-Product")
            {
                // Reads data_Product; like the other "EN-" names, an empty value throws.
                string productReference = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "data_Product");
                if (string.IsNullOrEmpty(productReference))
                {
                    throw (new Exception("Missing value for EN-ProductReference."));
                }

                var productReferenceVerbatim = productReference;

                return productReferenceVerbatim;
            }

            else if (attributeName == "EN-InsuredName")
            {
                // Required lookup of the raw insured name attribute.
                string Name = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "INSURED_NAME");
                if (string.IsNullOrEmpty(Name))
                {
                    throw (new Exception("Missing value for EN-InsuredName."));
                }
                return Name;
            }

            else if (attributeName == "EN-PolicyNumber")
            {
                // Required lookup of the raw policy number attribute.
                string policyNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "data_PolicyNumber");
                if (string.IsNullOrEmpty(policyNumber))
                {
                    throw (new Exception("Missing value for EN-PolicyNumber."));
                }
            
                return policyNumber;
            }
            else
            {
                // Generic case: match the "id" column of the attribute table. Single quotes are
                // doubled to escape them in DataView filter syntax, so O'Hara becomes 'O''Hara'.
                // The filter remains set on the shared DefaultView after return and is replaced by
                // the next lookup.
                string attributeValue = null;
                attributeTable.DefaultView.RowFilter = "id = '" + attributeName.Replace("'", "''") + "'";
                if (attributeTable.DefaultView.Count > 0)
                {
                    // Only the first matching row is used. Convert.ToString turns DBNull into "",
                    // so a null cell and an absent row both end up as an empty string.
                    string tmp = Convert.ToString(attributeTable.DefaultView[0]["value"]);


                    if (string.IsNullOrEmpty(tmp))
                    {
                        attributeValue = "";
                    }
                    else
                    {
                        attributeValue = tmp;
                    }
                }
                else
                {
                    attributeValue = "";
                }

                // Only required names throw; optional ones return "" here.
                if (!optional && string.IsNullOrEmpty(attributeValue))
                {
                    throw (new Exception(string.Format("Missing value for {0}", attributeName)));
                }

                return attributeValue;
            }
        }


        /// <summary>
        /// Finds a child of the given parent whose name equals attributeValue exactly. The inner
        /// join with ComFoldersLive on Id acts only as a filter, so folders without a live row are
        /// ignored. Returns null when nothing matches.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            var terminal = companyDbContext.ComFolders
                     .AsNoTracking()
                     .Where(p => p.ParentFolderId == parentFolderId
                         && p.Name == attributeValue)
                     .Join(
                         companyDbContext.ComFoldersLive.AsNoTracking(),
                         x => x.Id,
                         y => y.Id,
                         (x, y) => x
                     ).FirstOrDefault();
                      
            return terminal;
        }


        /// <summary>
        /// Keeps exactly one row per folder and attribute: it creates the row if absent and
        /// otherwise overwrites its value. SynchronizeFolder uses it for delinked ("~") entity
        /// types. First throws if no ComAttribute has this name. Changes are only staged;
        /// SynchronizeFolder saves them.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            // This query is tracked, so assigning StringValue in the else branch is picked up by
            // the later SaveChanges.
            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

            // Extract Attribute Value
            string attributeValue = "";

            // Read as optional, so an absent raw attribute stores the cleaned empty value;
            // synthesized "EN-" names still throw through their required nested lookups.
            attributeValue = EnHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);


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
        /// Unlike UpdateAttributeValue, this matches on the value as well. A new value adds another
        /// row, while an identical value finds the existing one. A folder synchronized first with
        /// policy P1 and later with P2 ends with two EN-PolicyNumber rows.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            // Extract Attribute Value
            string attributeValue = "";
            attributeValue = EnHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            // Cleaned before the match so the comparison uses the same form that is stored.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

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
        /// Same add-if-value-is-new rule as AddAttributeValue, applied to document attribute rows
        /// keyed by ComDocumentId.
        /// </summary>
        public static void AddAttributeValueDocument(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComDocument comDocument, string attributeName, string folderIdentifierAttributeName)
        {
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            // Extract Attribute Value
            string attributeValue = "";
            attributeValue = EnHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            ComDocumentAttribute comDocumentAttribute = companyDbContext.ComDocumentAttributes.FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

            if (comDocumentAttribute == null)
            {
                comDocumentAttribute = new ComDocumentAttribute();
                comDocumentAttribute.ComAttributeId = comAttribute.Id;
                comDocumentAttribute.ComDocumentId = comDocument.Id;
                comDocumentAttribute.StringValue = attributeValue;
                companyDbContext.ComDocumentAttributes.Add(comDocumentAttribute);
            }
            else
            {
                comDocumentAttribute.StringValue = attributeValue;
            }

        }


        /// <summary>
        /// entityTypeList is comma separated, and a "~" prefix marks a delinked type. "EN-Insured"
        /// writes the handle, name and product reference, and "EN-Policy" writes the policy number.
        /// Delinked types overwrite the single row; others add rows per distinct value. For
        /// example, "EN-Insured,~EN-Policy" adds three insured values and overwrites the policy
        /// number. Unknown or space-padded entries match nothing and are skipped. One SaveChanges
        /// at the end commits every staged row.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList, string folderIdentifierAttributeName)
        {
            // First throws if the folder's category row is missing.
            var comFolderCategory = companyDbContext.ComFolderCategories
            .AsNoTracking()
            .First(p => p.Id == comFolder.ComFolderCategoryId);

            // Entries are not trimmed, so "EN-Insured, EN-Policy" leaves the second entry as "
            // EN-Policy", which matches nothing.
            string[] attributeList = entityTypeList.Split(',');

            for (int k = 0; k < attributeList.Length; k++)
            {
                string __entityType = attributeList[k];

                bool delink = __entityType.StartsWith("~");
                if (delink)
                {
                    __entityType = __entityType.Substring(1);
                }

                if (__entityType == "EN-Insured")
                {
                    if (delink)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-InsuredUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-InsuredName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-ProductReference", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-InsuredUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-InsuredName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-ProductReference", null);
                    }
                }

                if (__entityType == "EN-Policy")
                {
                    if (delink)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-PolicyNumber", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "EN-PolicyNumber", null);
                    }
                }
            }

            companyDbContext.SaveChanges();

        }


        

        /// <summary>
        /// Resolves one segment of a hierarchy expression to a folder below parentFolder. A "$name"
        /// segment only looks up an existing entity folder. Otherwise the segment is '#'-separated:
        /// 0 name expression ("!" = Delinked), 1 icon, 2 lookup area, 3 key instruction, 4 lookup
        /// attribute, 5 entity type list, 6 optional category subfolder name, 7 optional category
        /// icon. Fewer than six fields make the index accesses throw.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId) // pushFolder only for capturing manually created Insured folder
        {
            ComFolder folder = null;

            if (folderExpression.StartsWith("$"))
            {
                string entityType = folderExpression.Substring(1);

                // The text after "$" serves both as the attribute name and as the key passed to
                // GetEntityFolder, with no parent id.
                var uniqueIdentifier = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, entityType);

                var instanceFolder = XmlHelper.GetEntityFolder(companyDbContext, null, entityType, uniqueIdentifier);
                if (instanceFolder == null)
                {
                    // entityType has already had the "$" stripped, so it is compared with the
                    // bare attribute name.
                    if (entityType.ToLower() == "EN-InsuredUniqueHandle".ToLower())
                    {
                        throw new Exception("Specified Insured Folder does not exist.");
                    }
                }

                // May return null, which makes SynchronizeFolderHierarchy stop walking the
                // remaining segments.
                return instanceFolder;
            }

            string[] expressionBreakup = folderExpression.Split('#');

            string folderNameExpression = expressionBreakup[0];
            // The action text is passed on to CreateFolder and the mapping calls.
            string folderNameExpressionAction = "Linked";
            if (folderNameExpression.StartsWith("!"))
            {
                folderNameExpression = folderNameExpression.Substring(1);
                folderNameExpressionAction = "Delinked";
            }



            string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderNameExpression, GetAttributeValue_ByName);
            // Cleaned before it is used as a lookup key and as the name of any new folder.
            folderName = CompanyRepository.GetCleanValue(folderName);
           
            string folderIconName = expressionBreakup[1];
            AppModel.IconsEnum folderIcon = new AppModel.IconsEnum();
            // TryParse sets the out value to the enum default when the name does not parse, so an
            // unknown icon name falls back to value 0.
            Enum.TryParse<AppModel.IconsEnum>(folderIconName, out folderIcon);

            string keyInstruction = expressionBreakup[3];


            string lookupArea = expressionBreakup[2]; // Insured, Policy, Document
            string lookupAttributeName = expressionBreakup[4];

            // The prefix on the lookup attribute sets dataType: 0 without a prefix, -1 for "^", 1
            // for "*". Only one prefix is honoured, and "^" is checked first. dataType is passed
            // unchanged to GetUnmappedComFolder.
            int dataType = 0;
            bool softTextMatch = lookupAttributeName.StartsWith("^");
            if (softTextMatch)
            {
                dataType = -1;
                lookupAttributeName = lookupAttributeName.Substring(1);
            }
            else
            {
                bool softNumericMatch = lookupAttributeName.StartsWith("*");
                if (softNumericMatch)
                {
                    dataType = 1;
                    lookupAttributeName = lookupAttributeName.Substring(1);
                }
            }



            string lookupValue = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, lookupAttributeName, GetAttributeValue_ByName);
            lookupValue = CompanyRepository.GetCleanValue(lookupValue);




            // With "FOLDER NAME" the lookup key is the computed folder name under the parent.
            // Otherwise the key instruction is itself an attribute name whose value is the key.
            // Insured lookups pass no parent id, while other areas stay under the parent.
            if (keyInstruction == "FOLDER NAME")
            {
                folder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, keyInstruction, folderName);
            }
            else
            {
                if (lookupArea == "EN-Insured")
                {
                    string folderLookupValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, keyInstruction);
                    folder = XmlHelper.GetEntityFolder(companyDbContext, null, keyInstruction, folderLookupValue);
                }
                else
                {
                    string folderLookupValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, keyInstruction);
                    folder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, keyInstruction, folderLookupValue);
                }
            }



            // Check if instance already exists.
            if (folder == null)
            {
                // No mapped folder was found, so look for an unmapped folder matching lookupValue.
                // Insured folders are searched under pushFolderId with mode 2, and others under
                // the parent with mode 1. pushFolderId.Value throws when the hierarchy began with
                // a "$" segment and never set a root. parentFolder.Id throws when there is no
                // parent.
                if (lookupArea == "EN-Insured")
                {
                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, lookupValue, 2, dataType);
                }
                else
                {
                    folder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, lookupValue, 1, dataType);
                }

                // Insured always enters this branch, even when an unmapped folder was found,
                // because that folder may need to be moved under a new structure. Other areas
                // enter it only to create a folder when nothing was found; otherwise the found
                // folder is mapped in place below.
                if (folder == null || lookupArea == "EN-Insured")
                {
                    if (lookupArea == "EN-Insured")
                    {
                        if (folder == null)
                        {
                            // Fallback search across every root configured for this windows folder
                            // and database, whatever its SubQualifier; the first root containing a
                            // match wins, in list order.
                            var listOfDefaultFolders = companyDbContext.ComExternalApplicationRootFolders
                                    .AsNoTracking()
                                    .Where(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId 
                                        && p.DatabaseQualifier == databaseQualifier
                                        ).ToList();


                            for (int k = 0; k < listOfDefaultFolders.Count; k++)
                            {
                                folder = XmlHelper.GetUnmappedComFolder(companyDbContext, listOfDefaultFolders[k].ComFolderId, lookupValue, 2, dataType);
                                if (folder != null)
                                {
                                    break;
                                }
                            }
                        }


                        // Not Present at all
                        if (folder == null)
                        {
                            // Status 7 is passed as NEW per the inline note; the new folder takes
                            // the computed name and icon under the parent.
                            folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "EN", lookupArea, 7 /* 7 = NEW*/, (int)folderIcon, folderNameExpressionAction);
                        }
                        else
                        {
                            // With fewer than 7 fields no category subfolder is configured, so the
                            // found folder is mapped where it is. Otherwise it is moved under a
                            // new entity folder with a category subfolder named by field 6.
                            if (expressionBreakup.Length < 7)
                            {
                                // Present and ready to be classified
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName, "EN", lookupArea, folderNameExpressionAction, true);
                            }
                            else
                            {
                                // The current category name is captured so that the moved folder
                                // is mapped back with its old category.
                                var existingFolderToBeMoved = folder;
                                var oldFolderCategory = companyDbContext.ComFolderCategories.First(p => p.Id == existingFolderToBeMoved.ComFolderCategoryId).Name;

                                // Important: Mark Renaming of Folder, to ensure uniqueness from any identical folder names.
                                var tmpFolder = folder;
                                string tmpNameHolder = null;
                                string tmpOldFolderNamePath = null;
                                string tmpOldFolderIdPath = null;
                                int batchUpdate = 0;
                                int len2 = 0;
                                // The folder gets a temporary GUID name, and its NamePath and
                                // every descendant's NamePath are rewritten. The original name is
                                // restored after the move.
                                if (tmpFolder != null)
                                {
                                    // Attaching lets the context track this instance so the Name
                                    // and NamePath changes below are written by SaveChanges.
                                    companyDbContext.ComFolders.Attach(tmpFolder);

                                    tmpNameHolder = tmpFolder.Name;
                                    tmpOldFolderNamePath = tmpFolder.NamePath;
                                    tmpOldFolderIdPath = tmpFolder.IdPath;
                                    tmpFolder.Name = Guid.NewGuid().ToString();
                                    var parentFolderNamePath = companyDbContext.ComFolders.First(p => p.Id == tmpFolder.ParentFolderId).NamePath;

                                    // len2 holds the old NamePath length before it is overwritten.
                                    // Descendants, found by IdPath prefix, keep the part after
                                    // len2. With old path "\R\Smith\" (9 characters), child
                                    // "\R\Smith\Docs\" becomes the new prefix plus "Docs\".
                                    len2 = tmpFolder.NamePath.Length;
                                    batchUpdate = tmpFolder.IdPath.Length;
                                    tmpFolder.NamePath = parentFolderNamePath + tmpFolder.Name + "\\";

                                    // The Z.EntityFramework.Plus batch Update runs directly in the
                                    // database, apart from the change tracker, so descendants
                                    // change immediately and the tracked rename follows at
                                    // SaveChanges.
                                    companyDbContext.ComFolders
                                        .Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath))
                                        .Update(x => new AppModel.Company.ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });

                                    companyDbContext.SaveChanges();
                                }

                                // The entity folder is created with the computed name under the
                                // parent; the GUID rename means it cannot clash with the existing
                                // folder's name.
                                folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "EN", lookupArea, 7 /* 7 = NEW*/, (int)folderIcon, folderNameExpressionAction);

                                // The category subfolder icon defaults to "Gray" unless an eighth
                                // field supplies a name.
                                string entityFolderCategory = "Gray";

                                if (expressionBreakup.Length > 7)
                                {
                                    entityFolderCategory = expressionBreakup[7];
                                }

                                AppModel.IconsEnum createdFolderCategoryIcon = new AppModel.IconsEnum();
                                Enum.TryParse<AppModel.IconsEnum>(entityFolderCategory, out createdFolderCategoryIcon);

                                // The category subfolder is created inside the new entity folder,
                                // named by field 6 and typed "Unclassified".
                                var folderNewFoldercategory = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, folder, expressionBreakup[6], "EN", "Unclassified", 7 /* 7 = NEW*/, (int)createdFolderCategoryIcon, folderNameExpressionAction);

                                // Add the old manually created folder to newly created folder structure
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, folderNewFoldercategory, existingFolderToBeMoved, existingFolderToBeMoved.Name, "EN", oldFolderCategory, folderNameExpressionAction, tmpFolder == null ? true : false);

                                if (tmpFolder != null)
                                {
                                    // len2 now measures the GUID-named path, so the descendant
                                    // rewrite replaces the temporary prefix with the restored one.
                                    len2 = tmpFolder.NamePath.Length;
                                    batchUpdate = tmpFolder.IdPath.Length;
                                    tmpFolder.Name = tmpNameHolder;
                                    var parentFolderNamePath = companyDbContext.ComFolders.First(p => p.Id == tmpFolder.ParentFolderId).NamePath;
                                    // The path is rebuilt from the ParentFolderId the folder holds
                                    // at this point, then the original name is put back.
                                    tmpFolder.NamePath = parentFolderNamePath + tmpFolder.Name + "\\";

                                    companyDbContext.ComFolders
                                        .Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath))
                                        .Update(x => new AppModel.Company.ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });

                                    companyDbContext.SaveChanges();


                                    // A user named "System" must exist; First throws otherwise.
                                    var systemUser = companyDbContext.ComUsers.First(p => p.UserName == "System");

                                    // The audit entry stores old and new locations as
                                    // "NamePath?IdPath" pairs, taken before the GUID rename and
                                    // after the restore.
                                    AppUow.Company.CompanyRepository.AddAuditEntry(companyDbContext.Database, AppModel.ComActivityTypesEnum.RenamedFolder, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, tmpFolder.Id,
                                            null, null, null, AppModel.ObjectTypesEnum.None, null, tmpOldFolderNamePath + '?' + tmpOldFolderIdPath, tmpFolder.ParentFolderId, null, null, null, null, tmpFolder.NamePath + '?' + tmpFolder.IdPath, folder.ParentFolderId);


                                    // One audit entry per descendant. The old path is rebuilt by
                                    // appending the descendant's suffix to the saved old paths:
                                    // for "\New\Smith\Docs\" under "\New\Smith\", "Docs\" is
                                    // appended to "\R\Smith\".
                                    List<AppModel.Company.ComFolder> groupedComFolder = companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).ToList();
                                    var atrEntries = groupedComFolder.Select(
                                        x =>
                                        new AppModel.Company.ComAuditEntry()
                                        {
                                            ActorSid = systemUser.Sid,
                                            AuditDateTime = DateTimeOffset.UtcNow,
                                            ComActivityTypeId = (long)AppModel.ComActivityTypesEnum.RenamedFolder,
                                            AuditObjectFolderId = x.Id,
                                            AuditObjectFolderId2 = x.ParentFolderId,
                                            Description = AppUow.Company.CompanyRepository.GetDescription(companyDbContext.Database, AppModel.ComActivityTypesEnum.RenamedFolder, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, x.Id,
                                            null, null, null, AppModel.ObjectTypesEnum.None, null, tmpOldFolderNamePath + (x.NamePath.Substring(tmpFolder.NamePath.Length)) + '?' + tmpOldFolderIdPath + (x.IdPath.Substring(tmpFolder.IdPath.Length)), x.ParentFolderId, null, null, null, null, x.NamePath + '?' + x.IdPath)
                                        });

                                    // Inserted in bulk rather than added one by one to the
                                    // context.
                                    companyDbContext.BulkInsert(atrEntries);
                                    companyDbContext.SaveChanges();
                                }
                            }
                        }
                    }
                    else
                    {
                        // For Policy and Document
                        folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "EN", lookupArea, 7 /* 7 = NEW*/, (int)folderIcon, folderNameExpressionAction);
                    }
                }
                else
                { 
                    // Present and ready to be classified
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName, "EN", lookupArea, folderNameExpressionAction, true);
                }



                // Attributes from field 5 are written to the folder that was just created or
                // mapped.
                SynchronizeFolder(xmlChunkModel: xmlChunkModel, companyDbContext: companyDbContext, attributeTable: attributeTable, databaseQualifier: databaseQualifier, comFolder: folder, entityTypeList: expressionBreakup[5], folderIdentifierAttributeName: keyInstruction);
            }
            else
            {
                // For a folder already mapped, attributes are resynchronized only when
                // UpdateEntityFolder returns true.
                if (XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folder, folderName))
                {
                    SynchronizeFolder(xmlChunkModel: xmlChunkModel, companyDbContext: companyDbContext, attributeTable: attributeTable, databaseQualifier: databaseQualifier, comFolder: folder, entityTypeList: expressionBreakup[5], folderIdentifierAttributeName: keyInstruction);
                }
            }

            return folder;
        }


        /// <summary>
        /// Splits the expression on "\" and processes segments in order; each resulting folder is
        /// the parent of the next. A first segment without "$" picks a root folder by product
        /// reference, falling back to the root with no SubQualifier. It then finds or creates a
        /// single-letter subfolder from the first character of the computed name, e.g. "Smith"
        /// gives "S".
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression, string entityType)
        {
            ComFolder tmpFolder = null;

            ComFolder pushFolder = null;




            // For example, "seg0\seg1\EN-Policy" yields two folder segments followed by an entity
            // type list for the last folder.
            string[] expressionBreakup = expression.Split('\\');




            // Create Default External Structure
            for (int k = 0; k < expressionBreakup.Length; k++)
            {
                // Again Split for LookupValue and Execution Route

                string folderExpression = expressionBreakup[k];
                // The root and letter folder are prepared only for the first segment; the same
                // segment is then also passed to ProcessExpression with the letter folder as
                // parent.
                if (k == 0)
                {

                    if (!folderExpression.StartsWith("$"))
                    {

                        // Pick default folder or product based folder

                        ComExternalApplicationRootFolder defaultProductFolder = null;

                        // Marked optional, but the nested data_ProductReference lookup is still
                        // required and throws when it is empty.
                        string productReference = EnHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?EN-ProductReference");
                        if (!string.IsNullOrEmpty(productReference))
                        {
                            defaultProductFolder = companyDbContext.ComExternalApplicationRootFolders
                            .AsNoTracking()
                            .FirstOrDefault(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId
                            && p.SubQualifier == productReference
                            && p.DatabaseQualifier == databaseQualifier);
                        }

                        if (defaultProductFolder == null)
                        {
                            defaultProductFolder = companyDbContext.ComExternalApplicationRootFolders
                            .AsNoTracking()
                            .FirstOrDefault(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId
                                && p.SubQualifier == null
                                && p.DatabaseQualifier == databaseQualifier);
                        }

                        if (defaultProductFolder == null)
                        {
                            throw (new Exception("Unknown External Database: " + databaseQualifier));
                        }


                        // The root must also have a ComFoldersLive row; otherwise the method
                        // throws.
                        pushFolder = companyDbContext.ComFolders
                                                  .AsNoTracking()
                                                  .Where(x => x.Id == defaultProductFolder.ComFolderId)
                                                  .Join(
                                                      companyDbContext.ComFoldersLive,
                                                      x => x.Id,
                                                      y => y.Id,
                                                      (x, y) => x
                                              ).FirstOrDefault();


                        if (pushFolder == null)
                        {
                            throw (new Exception("ExternalApplicationRootFolder missing."));
                        }


                        // Test Sub Folder Status.
                        tmpFolder = pushFolder;

                        string[] secExpressionBreakup = folderExpression.Split('#');
                        string __folderExpression = secExpressionBreakup[0];

                        string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, __folderExpression, GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        // Substring(0, 1) needs a non-empty cleaned name, or it throws. A missing
                        // letter folder is created with status 8 and action "NotApplicable".
                        var internalFolder = companyDbContext.ComFolders
                                                      .AsNoTracking()
                                                      .Where(x => x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1))
                                                      .Join(
                                                          companyDbContext.ComFoldersLive,
                                                          x => x.Id,
                                                          y => y.Id,
                                                          (x, y) => x
                                                  ).FirstOrDefault();


                        // Check Site or Office.
                        if (internalFolder != null)
                        {
                            tmpFolder = internalFolder;
                        }
                        else
                        {
                            // Not all Sites/Offices will be found in production.
                            tmpFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, tmpFolder, folderName.Substring(0, 1), null, "Unclassified", 8, (int)AppModel.IconsEnum.Gray, "NotApplicable");
                        }
                    }
                }
                else
                {
                    // Segments after the first that contain no '#' are entity type lists, such as
                    // "~EN-Insured". They are applied to the current folder, which is not changed.
                    if (folderExpression.IndexOf("#") == -1)
                    {
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, tmpFolder, folderExpression, null);
                        continue;
                    }
                }

                // Each result becomes the parent for the next segment; a null result ends the walk
                // without error.
                tmpFolder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, tmpFolder, folderExpression, pushFolder?.Id);
                if (tmpFolder == null)
                {
                    return;
                }

            }

        }


        /// <summary>
        /// Entry point for one chunk. DataSet.ReadXml infers tables from element names, and the
        /// code expects "application", "entity" and "attribute". Only the first application and
        /// entity rows are read.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            StringReader xmlStream = new StringReader(xmlChunkModel.XmlChunk);

            DataSet dataSet = new DataSet();
            dataSet.ReadXml(xmlStream);

            DataTable applicationTable = dataSet.Tables["application"];
            DataTable entityTable = dataSet.Tables["entity"];
            DataTable attributeTable = dataSet.Tables["attribute"];

            string databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            // The root is resolved the same way SynchronizeFolderHierarchy does, so a database and
            // product with no configured root are rejected before any entity processing.
            string productReference = EnHelper.GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?EN-ProductReference");

            ComExternalApplicationRootFolder defaultProductFolder = null;
            if (!string.IsNullOrEmpty(productReference))
            {
                defaultProductFolder = companyDbContext.ComExternalApplicationRootFolders
                    .AsNoTracking()
                    .FirstOrDefault(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId 
                    && p.SubQualifier == productReference
                    && p.DatabaseQualifier == databaseQualifier)
                    ;
            }

            if(defaultProductFolder == null)
            {
                defaultProductFolder = companyDbContext.ComExternalApplicationRootFolders
                            .AsNoTracking()
                            .FirstOrDefault(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId
                                && p.SubQualifier == null
                                && p.DatabaseQualifier == databaseQualifier)
                                ;
            }

            if (defaultProductFolder == null)
            {
                throw (new Exception("ProductReference and DefaultLocation is not configured."));
            }

            // Entity checks come after the application and root checks, so those errors are raised
            // first.
            if (entityTable == null)
            {
                throw (new Exception("Missing Entity Tag."));
            }

            if (entityTable.Rows[0].IsNull("type"))
            {
                throw (new Exception("Missing value of EntityType."));
            }


            if (entityTable.Rows[0].IsNull("action"))
            {
                throw (new Exception("Missing value of EntityAction."));
            }



            // Extract Action
            string entityType = entityTable.Rows[0]["type"].ToString();
            string action = entityTable.Rows[0]["action"].ToString();

            // Entity type and action select the work, and each combination reads its own feature
            // row. An empty StringValue turns that step off, and First throws if the feature row
            // is absent.
            if (entityType == "EN-PolicyDocument")
            {
                if (action == "Upload")
                {
                    // Configured path for imported policy documents, handed to InsertFile together
                    // with the attribute table.
                    var path = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "EN" && p.Id == (long)AppModel.ComExternalApplicationFeaturesEnum.EnImportPolicyDocument).StringValue;
                    if (!string.IsNullOrEmpty(path))
                    {
                        InsertFile(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, path);
                    }
                }
            }



            if (entityType == "EN-Insured")
            {
                if (action == "CreatedOrModified")
                {
                    // The insured naming convention expression drives the folder hierarchy for
                    // insured records.
                    var syncExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "EN" && p.Id == (long)AppModel.ComExternalApplicationFeaturesEnum.EnInsuredNamingConvention).StringValue;
                    if (!string.IsNullOrEmpty(syncExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, syncExpression, entityType);
                    }
                }
            }

            if (entityType == "EN-Policy")
            {
                if (action == "CreatedOrModified")
                {
                    // The policy location expression drives the folder hierarchy for policy
                    // records.
                    var syncExpression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "EN" && p.Id == (long)AppModel.ComExternalApplicationFeaturesEnum.EnImportPolicyLocation).StringValue;
                    if (!string.IsNullOrEmpty(syncExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, syncExpression, entityType);
                    }
                }
            }

        }

    }
}
