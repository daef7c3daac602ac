/*
 * Turns one XML chunk posted for the "PT" external application into folders and folder attributes
 * in the company database. ProcessXmlChunk reads the chunk into a DataSet and gets the database
 * qualifier, entity type and action from it. For created-or-modified clients, policies and claims,
 * it reads folder-path templates from application feature rows. SynchronizeFolderHierarchy walks
 * each backslash-separated level of a template, ProcessExpression finds, adopts or creates the
 * folder for that level, and SynchronizeFolder writes attribute values onto it. Every attribute
 * value comes through GetAttributeValue_ByName, which reads the shared attribute table by
 * rewriting the row filter on its default view.
 */
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Holds no state of its own: every method gets the DbContext, the parsed tables and the
    /// qualifier as arguments, and only SynchronizeFolder calls SaveChanges.
    /// </summary>
    public static class PtHelper
    {
        /// <summary>
        /// Reads the "database" column of the first application row and returns it only after the
        /// PT external application row is found and enabled. An empty application table fails at
        /// Rows[0] before any of these checks, and a null table fails on its first use.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable,
            CompanyDbContext companyDbContext)
        {
            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw new Exception("Missing value of Application Database.");
            }
            string databaseQualifier = applicationTable.Rows[0]["database"].ToString();


            // A read-only lookup, so it is not tracked by the context; a missing row and a
            // disabled row raise different exceptions below.
            ComExternalApplication comExternalApplicationMatching = companyDbContext.ComExternalApplications.AsNoTracking().FirstOrDefault(p => p.Cd == "PT");

            if (comExternalApplicationMatching == null)
            {
                throw new Exception("Unknown Application Id: " + "PT");
            }

            if (!comExternalApplicationMatching.IsEnabled)
            {
                throw new Exception("Support for Application: " + "PT" + " is not enabled.");
            }

            return databaseQualifier;
        }
 


        /// <summary>
        /// Resolves one attribute name to its string value, for direct callers and as the delegate
        /// handed to XmlHelper.GetValueFromExpression. A leading '?' makes the name optional: a
        /// missing or empty value then returns "" instead of throwing. ExternalDatabase, EmailId,
        /// PhoneNumber and PT-ClientUniqueHandle are computed or redirected; every other name is
        /// looked up by id in the attribute table.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {

            // If the Attribute is mandatory for folder's creation then do not prefix attributeName with '?'.
            bool isOptional = attributeName.StartsWith("?");
            if (isOptional)
            {
                // Strips the marker so the comparisons below see the plain name; for example
                // "?EmailId" becomes "EmailId" with isOptional true.
                attributeName = attributeName.Substring(1);
            }

            if (attributeName == "ExternalDatabase")
            {
                // Comes from the application table, not the attribute table, so this name never
                // throws here, optional or not.
                return databaseQualifier;
            }
            else if (attributeName == "EmailId")
            {
                string emailId_MsIdentifier = "PT-Email";
                if (isOptional)
                {
                    // The '?' is carried into the recursive call. "?EmailId" looks up "?PT-Email"
                    // and yields "" when it is absent, while plain "EmailId" looks up "PT-Email"
                    // and throws "Missing value for PT-Email".
                    emailId_MsIdentifier = "?" + emailId_MsIdentifier;
                }
                string emailIdValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, emailId_MsIdentifier);
                return emailIdValue;
            }
            else if (attributeName == "PhoneNumber")
            {
                string mobileNo_MsIdentifier = "PT-Mobile";
                if (isOptional)
                {
                    // Same redirection as EmailId: optionality passes through to the PT-Mobile
                    // lookup.
                    mobileNo_MsIdentifier = "?" + mobileNo_MsIdentifier;
                }
                string mobileNoValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, mobileNo_MsIdentifier);
                return mobileNoValue;
            }

            else if (attributeName == "PT-ClientUniqueHandle")
            {
                // The recursive lookup for PT-ClientCode can fall back to a PT-ClientNewCode row,
                // so the handle may be built from either of the two.
                string policyClientCode = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "PT-ClientCode");
                if (string.IsNullOrEmpty(policyClientCode))
                {
                    throw new Exception("Missing value for PT-ClientCode.");
                }
                // The handle joins the client code, the windows folder id and the database
                // qualifier, so equal client codes from different databases or folders give
                // different handles. For example, code 1042, folder id 7 and qualifier LIVE give
                // "1042-VELTEVIK-7-LIVE". The code is always fetched as mandatory, so a leading
                // '?' on PT-ClientUniqueHandle does not make it optional.
                string clientUniqueHandle = policyClientCode + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier; ;
                return clientUniqueHandle;
            }
            else
            {
                string attributeValue = null;

                // The filter stays set on the table's default view after this call, and each
                // lookup replaces it. The attribute table must have "id" and "value" columns, and
                // the name is put between single quotes in the filter expression.
                attributeTable.DefaultView.RowFilter = "id = '" + attributeName + "'";

                // Only the first row of the filtered view is read, so duplicate ids resolve to
                // whichever matching row comes first.
                if (attributeTable.DefaultView.Count > 0)
                {
                    // Convert.ToString turns DBNull into "", so a row that exists with a null or
                    // empty value counts the same as a missing row.
                    string mappingValue = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                    if (string.IsNullOrEmpty(mappingValue))
                    {
                        attributeValue = "";
                    }
                    else
                    {
                        attributeValue = mappingValue;
                    }
                }
                else
                {
                    // The fallback applies only to PT-ClientCode, and only when no PT-ClientCode
                    // row exists at all; a row that exists with an empty value does not trigger
                    // it.
                    if (attributeName == "PT-ClientCode")
                    {
                        // Newer client codes use a numeric format without padding; older codes were padded.
                        attributeName = "PT-ClientNewCode";
                        // attributeName is reassigned here, so a failure in this path reports
                        // "Missing value for PT-ClientNewCode" rather than PT-ClientCode.
                        attributeTable.DefaultView.RowFilter = "id = '" + attributeName + "'";

                        if (attributeTable.DefaultView.Count > 0)
                        {
                            string mappingValue = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                            if (string.IsNullOrEmpty(mappingValue))
                            {
                                attributeValue = "";
                            }
                            else
                            {
                                attributeValue = mappingValue;
                            }
                        }
                        else
                        {
                            attributeValue = "";
                        }
                    }
                    else
                    {
                        attributeValue = "";
                    }
                }

                // A mandatory name with an empty result throws. An optional one returns "", and so
                // does the missing row itself.
                if ((!isOptional) && string.IsNullOrEmpty(attributeValue))
                {
                    throw new Exception(string.Format("Missing value for {0}", attributeName));
                }

                return attributeValue;
            }


        }
        
        /// <summary>
        /// Returns the first child of parentFolderId whose name equals attributeValue exactly,
        /// counting only folders that also have a row in ComFoldersLive; it returns null when none
        /// matches.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            var query = from s in companyDbContext.ComFolders.AsNoTracking().Where(p => p.ParentFolderId == parentFolderId && p.Name == attributeValue)
                        join d in companyDbContext.ComFoldersLive.AsNoTracking()
                        on s.Id equals d.Id
                        select s;
            ComFolder comFolderMatching = query.FirstOrDefault();
            return comFolderMatching;
        }

        /// <summary>
        /// Keeps at most one value per folder and attribute: it finds the existing row for the pair
        /// whatever its value and overwrites it, or adds a new row. The source value is always
        /// fetched as optional, so a missing value stores the cleaned form of "". Changes are only
        /// staged; SynchronizeFolder saves them.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext,
            DataTable attributeTable, string databaseQualifier, ComFolder comFolder,
            string attributeName, string folderIdentifierAttributeName)
        {

            // First throws when no ComAttribute has this name, so every name passed in must exist
            // in ComAttributes.
            ComAttribute comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            // Queried with tracking, so assigning StringValue to a found row is written by the
            // later SaveChanges.
            ComFolderAttribute comFolderAttributeMapped = companyDbContext.ComFolderAttributes.FirstOrDefault(
                p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);
            {
                string attributeValue = "";

                attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable,
                databaseQualifier, "?" + attributeName);


                if (comFolderAttributeMapped == null)
                {
                    comFolderAttributeMapped = new ComFolderAttribute();

                    comFolderAttributeMapped.ComAttributeId = comAttribute.Id;
                    comFolderAttributeMapped.ComFolderId = comFolder.Id;

                    comFolderAttributeMapped.StringValue = CompanyRepository.GetCleanValue(attributeValue);

                    // The new row goes into the context's pending changes, so it is saved with
                    // everything else SynchronizeFolder staged.
                    companyDbContext.ComFolderAttributes.Add(comFolderAttributeMapped);
                }
                else
                {
                    comFolderAttributeMapped.StringValue = CompanyRepository.GetCleanValue(attributeValue);
                }
            }
        }

        /// <summary>
        /// Accumulates values: the match includes the value itself, so a new value adds another row
        /// instead of overwriting. For example, a folder holding PT-PolicyNumber "P1" keeps it when
        /// a chunk brings "P2", and gains a second row for "P2". A repeat of "P1" finds the
        /// existing row and adds nothing.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext,
            DataTable attributeTable, string databaseQualifier, ComFolder comFolder,
            string attributeName, string folderIdentifierAttributeName)
        {

            ComAttribute comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            string attributeValue = "";

            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable,
            databaseQualifier, "?" + attributeName);

            // Cleaned before the lookup, so the comparison runs against the same cleaned form that
            // was stored.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            ComFolderAttribute comFolderAttributeMapped = companyDbContext.ComFolderAttributes.FirstOrDefault(
                p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);
            {
                if (comFolderAttributeMapped == null)
                {
                    comFolderAttributeMapped = new ComFolderAttribute();

                    comFolderAttributeMapped.ComAttributeId = comAttribute.Id;
                    comFolderAttributeMapped.ComFolderId = comFolder.Id;

                    comFolderAttributeMapped.StringValue = attributeValue;

                    companyDbContext.ComFolderAttributes.Add(comFolderAttributeMapped);
                }
                else
                {
                    comFolderAttributeMapped.StringValue = attributeValue;
                }
            }
        }

        /// <summary>
        /// Applies attribute values to one folder for each entry in a comma-separated entity type
        /// list. An entry prefixed with "~" overwrites through UpdateAttributeValue; without it,
        /// AddAttributeValue accumulates. For example, "~PT-Client,PT-Policy" overwrites the client
        /// attributes and adds policy attributes. Entries are compared as split, without trimming,
        /// and unrecognised entries do nothing. All changes are saved once at the end.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext,
            DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList,
            string folderIdentifierAttributeName)
        {
            // First throws when the folder's category id has no matching row, which stops the sync
            // before anything is staged.
            ComFolderCategory comFolderCategory = companyDbContext.ComFolderCategories.AsNoTracking().First(p => p.Id == comFolder.ComFolderCategoryId);

            string[] entityTypes = entityTypeList.Split(',');
            foreach (string entityType in entityTypes)
            {
                string entityTypeName = entityType;

                // Example: "~PT-Claim" sets refreshContract and leaves entityTypeName "PT-Claim".
                bool refreshContract = entityTypeName.StartsWith("~");
                if (refreshContract)
                {
                    entityTypeName = entityTypeName.Substring(1);
                }

                if (entityTypeName == "PT-Client")
                {
                    if (refreshContract)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "ExternalDatabase", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-ClientUniqueHandle", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-ClientCode", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-ClientName", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-ClientType", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "EmailId", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PhoneNumber", folderIdentifierAttributeName);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                             "ExternalDatabase", folderIdentifierAttributeName);

                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-ClientUniqueHandle", folderIdentifierAttributeName);

                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                             "PT-ClientCode", folderIdentifierAttributeName);

                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                             "PT-ClientName", folderIdentifierAttributeName);

                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                           "PT-ClientType", folderIdentifierAttributeName);

                        // Even without "~", email and phone go through UpdateAttributeValue. A
                        // client folder therefore keeps a single current email and phone, while
                        // the other client attributes accumulate.
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "EmailId", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PhoneNumber", folderIdentifierAttributeName);
                    }
                }

                if (entityTypeName == "PT-Claim")
                {
                    if (refreshContract)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-ClaimNumber", folderIdentifierAttributeName);


                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-PolicyNumber", folderIdentifierAttributeName);

                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                          "PT-ClaimNumber", folderIdentifierAttributeName);

                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-PolicyNumber", folderIdentifierAttributeName);

                    }
                }

                if (entityTypeName == "PT-Policy")
                {
                    if (refreshContract)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-Product", folderIdentifierAttributeName);

                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-PolicyNumber", folderIdentifierAttributeName);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                            "PT-Product", folderIdentifierAttributeName);

                       
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder,
                             "PT-PolicyNumber", folderIdentifierAttributeName);
                    }
                }

            }


            // One save covers every row staged by the calls above; an exception in any of them
            // leaves the whole batch unsaved.
            companyDbContext.SaveChanges();
        }


        /// <summary>
        /// Resolves one level of a folder template. A "$Name" level returns an existing entity
        /// folder found by that attribute's value. Any other level is a '#'-separated template that
        /// is matched against existing folders, adopted from an unmapped folder, or created, and
        /// then synchronized. The parent for the match comes from the previous level.
        /// </summary>
        public static ComFolder ProcessExpression(string entityType, XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable,
                    string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {

            // When the function returns a null, its up to the caller to use the current folder or create it.
            ComFolder comFolder = null;

            // The "$" form searches with no parent id, so the parent from the previous level is
            // ignored, and it throws rather than returning null.
            if (folderExpression.StartsWith("$"))
            {
                string attributeName = folderExpression.Substring(1);

                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, attributeName);

                ComFolder comFolderEntity = XmlHelper.GetEntityFolder(companyDbContext, null, attributeName, attributeValue);

                if (comFolderEntity == null)
                {
                    throw new Exception("Specified Client Folder does not exist.");
                }

                // return Specific Client.
                return comFolderEntity;
            }

            // Example: "!N#I#PT-Policy#PT-PolicyNumber#*U#PT-Policy" gives name expression "N"
            // with intent Delinked, icon "I", entity type PT-Policy, match attribute
            // PT-PolicyNumber, offset +1 with unique-value expression "U", and sync list
            // PT-Policy. Fewer than five parts fails at the indexing below.
            string[] parameterHashs = folderExpression.Split('#');
            string itemName = parameterHashs[0];


            string linkIntent = "Linked";
            if (itemName.StartsWith("!"))
            {
                itemName = itemName.Substring(1);
                linkIntent = "Delinked";
            }

            string newFolderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, itemName, GetAttributeValue_ByName);
            newFolderName = CompanyRepository.GetCleanValue(newFolderName);

            string foldercategoryIdString = parameterHashs[1];

            IconsEnum folderIcon;
            // The return value is ignored: a member name or a numeric string parses, and anything
            // else leaves folderIcon at its default of 0 without an error.
            Enum.TryParse(foldercategoryIdString, out folderIcon);

            string mandatoryAttribute = parameterHashs[3];
            string folderEntityTypeString = parameterHashs[2];
            var offsetIntent = parameterHashs[4];

            int associatePointOffset = 0;
            // "^" gives -1, "*" gives +1, and no prefix gives 0. The prefix is removed before the
            // rest is evaluated as an expression.
            if (offsetIntent.StartsWith("^"))
            {
                associatePointOffset = -1;
                offsetIntent = offsetIntent.Substring(1);
            }
            else if (offsetIntent.StartsWith("*"))
            {
                associatePointOffset = 1;
                offsetIntent = offsetIntent.Substring(1);
            }

            string uniqueValue = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, offsetIntent, GetAttributeValue_ByName);

            uniqueValue = CompanyRepository.GetCleanValue(uniqueValue);

            // "FOLDER NAME" matches by the cleaned folder name under the parent. Any other value
            // is an attribute name, matched by its value.
            if (mandatoryAttribute == "FOLDER NAME")
            {
                comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, mandatoryAttribute, newFolderName);
            }
            else
            {
                if (folderEntityTypeString == "PT-Client")
                {
                    // A client folder is searched with no parent id, so it is found wherever it
                    // sits. The lookup is mandatory unless the attribute name carries '?'.
                    string clientUniqueHandle = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, mandatoryAttribute);
                    comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, mandatoryAttribute, clientUniqueHandle);
                }
                else
                {
                    string mandatoryAttributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, mandatoryAttribute);

                    comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, mandatoryAttribute, mandatoryAttributeValue);
                }
            }


            if (comFolder == null)
            {
                // Folder does not exist. Lets check if there is an unmapped manually created folder
                if (folderEntityTypeString == "PT-Client")
                {
                    // Requires pushFolderId. SynchronizeFolderHierarchy sets it only when the
                    // first level is not a "$" form, and a null here throws
                    // InvalidOperationException.
                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, uniqueValue, 2, associatePointOffset);
                }
                else
                {
                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, uniqueValue, 1, associatePointOffset);
                }

                if (comFolder == null)
                {
                    comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier,
                        companyDbContext, parentFolder, newFolderName, "PT", folderEntityTypeString,
                        7, (int)folderIcon, linkIntent);

                    // Creating or adopting a folder reads parameterHashs[5], so any template that
                    // can reach these branches needs six parts.
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, parameterHashs[5], mandatoryAttribute);

                }
                else
                {
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier,
                        companyDbContext, parentFolder, comFolder, newFolderName, "PT", folderEntityTypeString, linkIntent);

                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, parameterHashs[5], mandatoryAttribute);

                }
            }
            else
            {
                // A folder that already exists is synchronized only when its type is the chunk's
                // own entity type, and only when UpdateEntityFolder returns true. For a PT-Policy
                // chunk, the client level's folder is returned untouched.
                if (entityType == folderEntityTypeString)
                {
                    // Already Mapped.
                    // Synchronize only the Folder that is being processed.
                    // Synchronization any other Folder will overwrite user edits of the folder details.
                    if (XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier,
                        companyDbContext, parentFolder, comFolder, newFolderName))
                    {
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, parameterHashs[5], mandatoryAttribute);
                    }
                }
            }
           
            return comFolder;
        }

        /// <summary>
        /// Walks a backslash-separated template one level at a time, passing each resolved folder
        /// as the parent of the next level. Unless the first level is a "$" form, the walk is
        /// anchored at the root folder configured for this windows folder id and database
        /// qualifier. Under that root, a first-letter folder is found or created before the first
        /// level is processed.
        /// </summary>
        public static void SynchronizeFolderHierarchy(string entityType, XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable,
            string databaseQualifier, string expression)
        {
            ComFolder parentFolder = null;
            ComFolder pushFolder = null;
            string[] folders = expression.Split('\\');

            for (int folderTemplateIndex = 0; folderTemplateIndex < folders.Length; folderTemplateIndex++)
            {
                string folderTemplate = folders[folderTemplateIndex];
                if (folderTemplateIndex == 0)
                {
                    if (!folderTemplate.StartsWith("$"))
                    {
                        // The root is chosen by both the windows folder id and the qualifier, so
                        // each external database gets its own root.
                        ComExternalApplicationRootFolder comExternalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().FirstOrDefault(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier);

                        if (comExternalApplicationRootFolder == null)
                        {
                            throw new Exception("Unknown External Database: " + databaseQualifier);
                        }

                        var query = from x in companyDbContext.ComFolders.AsNoTracking()
                                    join y in companyDbContext.ComFoldersLive.AsNoTracking()
                                    on x.Id equals y.Id
                                    select x;

                        // Only a root that also has a ComFoldersLive row counts; otherwise the
                        // next check throws.
                        query = query.Where(y => y.Id == comExternalApplicationRootFolder.ComFolderId);


                        parentFolder = query.FirstOrDefault();
                        // pushFolder keeps the root for the rest of the walk and is later passed
                        // to ProcessExpression for client adoption, while parentFolder moves down
                        // the levels.
                        pushFolder = parentFolder;

                        if (parentFolder == null)
                        {
                            throw new Exception("ExternalApplicationRootFolder missing.");
                        }

                        string[] rootParameterHashs = folderTemplate.Split('#');
                        // Only the name expression (part 0) of the first level is evaluated here,
                        // and only to choose its letter folder.
                        string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, rootParameterHashs[0], GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        // Group folders under a subfolder named after the first letter of the folder name.
                        var letterQuery = from x in companyDbContext.ComFolders.AsNoTracking()
                                          join y in companyDbContext.ComFoldersLive.AsNoTracking()
                                          on x.Id equals y.Id
                                          where x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1)
                                          select x;

                        // Example: under root R, a first level that evaluates to "Acme" uses
                        // folder "A" under R, creating it if needed, and the first level is then
                        // processed beneath "A".
                        ComFolder letterFolder = letterQuery.FirstOrDefault();
                        if (letterFolder != null)
                        {
                            parentFolder = letterFolder;
                        }
                        else
                        {
                            // The letter folder is created under the root, so later names with the
                            // same first letter find and reuse it.
                            parentFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier,
                                companyDbContext, parentFolder, folderName.Substring(0, 1), null, "Unclassified",
                                8, 21, "NotApplicable");
                        }
                    }
                }


                // For a "$" first level, parentFolder is still null here, which that form does not
                // use.
                parentFolder = ProcessExpression(entityType, xmlChunkModel, companyDbContext, attributeTable,
                    databaseQualifier, parentFolder, folderTemplate, pushFolder?.Id);

                // Later levels need a parent folder, so the walk ends at the first level that
                // returns null.
                if (parentFolder == null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Entry point for one posted chunk. It parses the XML, checks the application and the
        /// entity, then runs each folder template that applies to the entity type. Only the action
        /// "CreatedOrModified" does anything; any other action returns after the checks.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            StringReader stringReader = new StringReader(xmlChunkModel.XmlChunk);

            // Assuming that the Column Names are all Unique.

            DataSet dataSet = new DataSet();
            dataSet.ReadXml(stringReader);

            // DataSet.Tables returns null for an element name that did not occur. Only the entity
            // table is checked for that; application and attribute tables are used as found.
            DataTable applicationTable = dataSet.Tables["application"];
            DataTable entityTable = dataSet.Tables["entity"];
            DataTable attributeTable = dataSet.Tables["attribute"];

            // Runs before the entity checks, so an unknown or disabled PT application fails even
            // when the entity element is missing.
            string databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            if (entityTable == null)
            {
                throw new Exception("Missing Entity Tag.");
            }

            // Only the first entity row is read, so a chunk containing several entities is
            // processed as its first one.
            if (entityTable.Rows[0].IsNull("type"))
            {
                throw new Exception("Missing value of EntityType.");
            }
            if (entityTable.Rows[0].IsNull("action"))
            {
                throw new Exception("Missing value of EntityAction.");
            }


            string entityType = entityTable.Rows[0]["type"].ToString();
            string entityAction = entityTable.Rows[0]["action"].ToString();

            #region Synchronize Policy Folder Hierarchy..


            if ((entityType == "PT-Client") || (entityType == "PT-Policy") || (entityType == "PT-Claim"))
            {
                if (entityAction == "CreatedOrModified")
                {
                    // The client naming template runs for all three entity types, and before the
                    // policy or claim location template, so the client folder is resolved first.
                    // First throws when the feature row is missing, while an empty StringValue
                    // skips the template.
                    string portalFolderSign = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "PT" && p.Id == (int)ComExternalApplicationFeaturesEnum.PtClientNamingConvention).StringValue;
                    if (!string.IsNullOrEmpty(portalFolderSign))
                    {
                        SynchronizeFolderHierarchy(entityType, xmlChunkModel, companyDbContext,
                            attributeTable, databaseQualifier, portalFolderSign);
                    }
                }
            }

            if (entityType == "PT-Policy")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // A PT-Policy chunk therefore walks two hierarchies: the client template
                    // above, then this policy location template.
                    string productPolicyFolderSign = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "PT" && p.Id == (int)ComExternalApplicationFeaturesEnum.PtImportPolicyLocation).StringValue;
                    if (!string.IsNullOrEmpty(productPolicyFolderSign))
                    {
                        SynchronizeFolderHierarchy(entityType, xmlChunkModel, companyDbContext,
                            attributeTable, databaseQualifier, productPolicyFolderSign);
                    }
                }
            }

            if (entityType == "PT-Claim")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // Same pattern for claims: the client template first, then the claim location
                    // template, each skipped when its feature value is empty.
                    string productClaimFolderSign = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "PT" && p.Id == (int)ComExternalApplicationFeaturesEnum.PtImportClaimLocation).StringValue;
                    if (!string.IsNullOrEmpty(productClaimFolderSign))
                    {
                        SynchronizeFolderHierarchy(entityType, xmlChunkModel, companyDbContext,
                                attributeTable, databaseQualifier, productClaimFolderSign);
                    }
                }
            }
            #endregion
        }
    }
}
