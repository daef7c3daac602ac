/*
 * Turns one XML message from the external application with code "RC" into folders and folder
 * attributes in the company database. ProcessXmlChunk loads the XML into a DataSet, checks that
 * the application is enabled and gets its database qualifier, and then runs up to three configured
 * path expressions through SynchronizeFolderHierarchy. Each backslash-separated segment of a path
 * goes to ProcessExpression, which finds, maps or creates a folder under the folder the previous
 * segment returned. When a folder is created, mapped or changed, SynchronizeFolder writes
 * attribute rows through AddAttributeValue or UpdateAttributeValue and then saves. Every attribute
 * value is read from the "attribute" table through GetAttributeValue_ByName, which XmlHelper also
 * receives as a delegate.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Stateless helpers. The DbContext, the parsed attribute table and the database qualifier are
    /// passed from call to call, and only SynchronizeFolder calls SaveChanges.
    /// </summary>
    public static class RcHelper
    {
        /// <summary>
        /// Reads the qualifier from the first row of the "application" table and then checks the
        /// application row coded "RC". The checks throw in order: missing database value, then
        /// unknown application, then disabled application.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            // Only the first row counts. An empty table throws on Rows[0] before this check can
            // run.
            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw new Exception("Missing value of Application Database.");
            }

            // The value is read before the application is validated, but it is returned only if
            // both later checks pass.
            var databaseQualifier = applicationTable.Rows[0]["database"].ToString();

            // validate that the application is enabled
            var comExternalApplication = companyDbContext.ComExternalApplications
                .AsNoTracking()
                .FirstOrDefault(p => p.Cd == "RC");
            if (comExternalApplication == null)
            {
                throw new Exception("Unknown Application Id: RC");
            }

            if (!comExternalApplication.IsEnabled)
            {
                throw new Exception("Support for Application: RC is not enabled.");
            }

            return databaseQualifier;
        }

        /// <summary>
        /// Resolves a logical attribute name to a string. A few synthetic names are built from
        /// other attributes or from the qualifier. Every other name is read from the XML
        /// "attribute" table, looking for the row whose id matches. A leading "?" turns a missing
        /// or empty value into "" instead of an exception.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier,
            string attributeName)
        {
            // If the attributeName starts with a "?" it means that the column is optional
            // Allow the column to be null but not the row to be absent
            // Keep in mind that once we have found the ComRow we then check the specific value as attribute
            // So the value itself can still be null if specified column is not mandatory
            // But we DO CHECK the rows themselves are present even if the value is null
            bool optionalColumn = attributeName.StartsWith("?");
            // The "?" is removed here, so every name comparison below uses the bare name. The
            // synthetic cases then pass the flag on by putting "?" back in front of the name they
            // delegate to.
            if (optionalColumn)
            {
                attributeName = attributeName.Substring(1);
            }


            // The qualifier comes from the application element, not from the attribute table, so
            // this name never fails even without "?".
            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier;
            }

            // RC Claim Number
            if (attributeName == "RC-ClaimNumber")
            {
                // Example: "?RC-ClaimNumber" recurses with "?RC-CLAIM_NUMBER". That returns ""
                // when the row is absent, and the optional flag also skips the check below.
                var rcClaimNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, (optionalColumn ? "?" : "") + "RC-CLAIM_NUMBER");
                if (!optionalColumn && string.IsNullOrEmpty(rcClaimNumber))
                {
                    throw new Exception("Missing value for RC-ClaimNumber.");
                }
                return rcClaimNumber;
            }

            // RC Insured Name
            if (attributeName == "RC-InsuredName")
            {
                var rcInsuredName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, (optionalColumn ? "?" : "") + "RC-INSURED_NAME");
                if (!optionalColumn && string.IsNullOrEmpty(rcInsuredName))
                {
                    throw new Exception("Missing value for RC-InsuredName.");
                }
                return rcInsuredName;
            }

            // RC Company Name = value of RC-Company
            if (attributeName == "RC-CompanyName")
            {
                var rcVendorIdName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, (optionalColumn ? "?" : "") + "RC-Company");
                if (!optionalColumn && string.IsNullOrEmpty(rcVendorIdName))
                {
                    throw new Exception("Missing value for RC-Company.");
                }
                return rcVendorIdName;
            }

            
            // RC-Company Unique Identifier = RC-CompanyCode + "-VELTEVIK-" + WindowsFolderId as string + "-" + Database
            if (attributeName == "RC-CompanyUniqueHandle")
            {
                // The inner lookup has no "?", so an empty code already throws inside the
                // recursive call. This holds whether or not the caller asked for
                // "RC-CompanyUniqueHandle" as optional.
                var rcCompanyCode = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "RC-CompanyCode");
                if (string.IsNullOrEmpty(rcCompanyCode))
                {
                    throw new Exception("Missing value for RC-CompanyCode.");
                }
                // Example: code "ABC", windows folder id 42 and qualifier "DB1" give
                // "ABC-VELTEVIK-42-DB1".
                var rcHandle = rcCompanyCode + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return rcHandle;
            }

            // External Application Attribute
            string finalAttributeValue = null;
            // Single quotes are doubled so the name stays one string literal inside the DataView
            // filter expression. The filter is set on the shared DefaultView and stays in place
            // after the call.
            attributeTable.DefaultView.RowFilter = "id = '" + attributeName.Replace("'", "''") + "'";
            if (attributeTable.DefaultView.Count > 0)
            {
                // Convert.ToString turns DBNull into "", so a present row with a null value gives
                // the same result as an empty value.
                string attributeValueFromXml = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                if (string.IsNullOrEmpty(attributeValueFromXml))
                {
                    finalAttributeValue = "";
                }
                else
                {
                    finalAttributeValue = attributeValueFromXml;
                }
            }
            else
            {
                // An absent row gives "" as well. From here on a missing row and an empty value
                // cannot be told apart, and only the optional flag decides whether it throws.
                finalAttributeValue = "";
            }

            // The check runs on the raw value, before any reformatting below.
            if (!optionalColumn && string.IsNullOrEmpty(finalAttributeValue))
            {
                throw new Exception(string.Format("Missing value for {0}", attributeName));
            }

            // Only this attribute is reformatted: every "/" becomes a space, so "a/b/c" returns as
            // "a b c".
            if (attributeName == "RC-LOSS_DATE")
            {
                finalAttributeValue = finalAttributeValue.Replace("/", " ");
            }

            return finalAttributeValue;
        }

        /// <summary>
        /// Finds a folder by exact name among the children of the given parent. The join with
        /// ComFoldersLive keeps only folders that also have a row there with the same id.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            // The query returns the first match or null. When several live children share the
            // name, which one comes back is not pinned by an ordering.
            IQueryable<ComFolder> query = from p in companyDbContext.ComFolders.AsNoTracking()
                                                join q in companyDbContext.ComFoldersLive.AsNoTracking() on p.Id equals q.Id
                                                where (p.ParentFolderId == parentFolderId && p.Name == attributeValue)
                                                select p;
            var comFolder = query.FirstOrDefault();
            return comFolder;
        }

        /// <summary>
        /// Sets one attribute of a folder to the current value from the message. It overwrites the
        /// existing folder attribute row or adds a new one. Changes stay in the context until
        /// SynchronizeFolder saves.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName)
        {
            // First throws when no attribute definition has this name, so every name passed in
            // must exist in ComAttributes.
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            // This query tracks the entity, so assigning StringValue below is picked up by the
            // later SaveChanges without calling Add.
            var comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

            // Concatenate values for 'Claimant Name'
            // The value for ClaimantName could be sent by specifying either a specific AttributeValue OR a combination of LastName + Name
            // In the latter case, the ClaimantName attribute is constructed from the values of two other attributes specified above
            var attributeValue = "";
            // Both parts are read as optional, so missing parts never throw. Last name "L" and
            // first name "F" give "L F". With both missing the value is a single space, and only
            // the first name gives " F".
            if (attributeName == "RC-ClaimantName")
            {
                var claimantLastName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?RC-CLAIMANT_LAST_NAME");
                var claimantName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?RC-CLAIMANT_FIRST_NAME");
                if (claimantLastName != "")
                {
                    attributeValue = claimantLastName;
                }

                // The space is appended unconditionally, so the result always holds at least one
                // character before cleaning.
                attributeValue += " ";
                if (claimantName != "")
                {
                    attributeValue += claimantName;
                }
            }
            else
            {
                // Every other attribute is read with "?", so an empty value is stored instead of
                // throwing. The exception is RC-CompanyUniqueHandle, which still needs
                // RC-CompanyCode.
                attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            }

            // One row per folder and attribute is assumed here, and FirstOrDefault picks any one
            // of them when there are several.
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
                // The value is cleaned the same way on both branches, so the update path and the
                // insert path store comparable strings.
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
            }
        }

        /// <summary>
        /// Like UpdateAttributeValue, but it matches on folder, attribute and the exact cleaned
        /// value. A value that differs adds another row beside the old one instead of replacing it,
        /// so one folder can hold several values for the same attribute.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName)
        {
            var comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            // Concatenate values for 'Claimant Name'
            // The value for ClaimantName could be sent by specifying either a specific AttributeValue OR a combination of LastName + Name
            // In the latter case, the ClaimantName attribute is constructed from the values of two other attributes specified above
            string attributeValue = "";
            // Builds the claimant name from last and first name the same way as in
            // UpdateAttributeValue, with the same single-space result when both are missing.
            if (attributeName == "RC-ClaimantName")
            {
                attributeValue = "";
                var claimantLastName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?RC-CLAIMANT_LAST_NAME");
                var claimantName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?RC-CLAIMANT_FIRST_NAME");
                if (claimantLastName != "")
                {
                    attributeValue = claimantLastName;
                }

                attributeValue += " ";
                if (claimantName != "")
                {
                    attributeValue += claimantName;
                }
            }
            else
            {
                attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            }

            // Cleaning happens before the lookup, so the query compares against what was stored
            // before, not against the raw XML text.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            // The null test keeps rows that have no string value out of the match, so the new
            // value never attaches to them.
            var comFolderAttribute =
                companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

            // When no row holds this exact value, a new one is added. Calling this twice with the
            // same value before saving adds two rows, because the query reads the database and not
            // pending additions.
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
                // A match already holds the same value, so this assignment leaves the row
                // unchanged.
                comFolderAttribute.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// Writes the attribute set for each entity type in a comma-separated list, then saves all
        /// pending changes in one SaveChanges. For example, "RC-Company,~RC-Claim" adds the company
        /// attributes and updates the claim attributes.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList)
        {
            // The folder must point at an existing category row, because First throws otherwise.
            var comFolderCategory = companyDbContext.ComFolderCategories.AsNoTracking()
                .First(p => p.Id == comFolder.ComFolderCategoryId);

            // Names are not trimmed, so " RC-Claim" with a leading space matches no branch.
            // Unknown names are ignored.
            string[] entityTypeNames = entityTypeList.Split(',');
            foreach (string entityTypeName in entityTypeNames)
            {
                var finalEntityTypeName = entityTypeName;
                // A leading "~" selects the overwrite path (UpdateAttributeValue) instead of the
                // value-matching insert path (AddAttributeValue).
                bool isUpdateOperation = finalEntityTypeName.StartsWith("~");
                if (isUpdateOperation)
                {
                    finalEntityTypeName = finalEntityTypeName.Substring(1);
                }

                // ExternalDatabase is written first for every entity type, so each synchronized
                // folder records the qualifier it came from.
                if (finalEntityTypeName == "RC-Company")
                {
                    if (isUpdateOperation)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-CompanyUniqueHandle");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-CompanyCode");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-CompanyName");
                    }
                    else
                    {
                        // RC External Attributes
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-CompanyUniqueHandle");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-CompanyCode");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-CompanyName");
                    }
                }

                // Claimant folders also carry the insured name and the claim number.
                if (finalEntityTypeName == "RC-Claimant")
                {
                    if (isUpdateOperation)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-ClaimantName");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-InsuredName");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-ClaimNumber");
                    }
                    else
                    {
                        // RC External Attributes
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-ClaimantName");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-InsuredName");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-ClaimNumber");
                    }
                }

                // Claim folders carry only the qualifier and the claim number.
                if (finalEntityTypeName == "RC-Claim")
                {
                    if (isUpdateOperation)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-ClaimNumber");
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "RC-ClaimNumber");
                    }
                }
            }

            // This is the only save in the class. Adds and updates made by the calls above are
            // committed together here.
            companyDbContext.SaveChanges();
        }

        /// <summary>
        /// Resolves one path segment to a folder under parentFolder. A "$Name" segment only looks
        /// up an existing folder. Any other segment must have at least six '#'-separated parts:
        /// value, icon, entity type, key attribute or "FOLDER NAME", name expression, and entity
        /// type list. pushFolderId is the external root and is used only for RC-Company folders.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier,
            ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {
            ComFolder comFolder = null;

            // The "$" form never creates anything. The attribute value is required, and the folder
            // is searched with a null parent, then returned without synchronizing.
            if (folderExpression.StartsWith("$"))
            {
                var attributeName = folderExpression.Substring(1);
                var attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, attributeName);

                // Check that this folder already exists
                var comFolder2 = XmlHelper.GetEntityFolder(companyDbContext, null, attributeName, attributeValue);

                if (comFolder2 == null)
                {
                    throw new Exception("Specified Company Folder does not exist.");
                }

                return comFolder2;
            }

            // Parse the folder expression
            var braces = folderExpression.Split('#');

            // Splitting yields fewer than six parts for a malformed expression, and the
            // braces[...] indexing below then throws.
            var match_part_1 = braces[0];
            var delinkedSpecifier = "Linked";
            // A leading "!" selects "Delinked" instead of "Linked". That choice reaches only
            // CreateFolder and MapManuallyCreatedFolderToEntity.
            if (match_part_1.StartsWith("!"))
            {
                match_part_1 = match_part_1.Substring(1);
                delinkedSpecifier = "Delinked";
            }

            // GetAttributeValue_ByName is passed as a delegate, so attribute references inside the
            // expression follow this class's rules, including the "?" prefix and the synthetic
            // names.
            var parent_expression = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, match_part_1, GetAttributeValue_ByName);
            parent_expression = CompanyRepository.GetCleanValue(parent_expression);

            var match_part_2 = braces[1];

            IconsEnum icon;
            // The TryParse result is ignored. An icon name that does not parse leaves icon at the
            // enum's default (0), which is what CreateFolder then receives.
            Enum.TryParse(match_part_2, out icon);

            var match_part_3 = braces[2];
            var match_part_4 = braces[3];
            var match_part_5 = braces[4];

            // A "^" prefix gives -1 and a "*" prefix gives 1. Without either the value is 0, and
            // only one prefix is removed. The value reaches only GetUnmappedComFolder.
            int revisionSpecifer = 0;
            bool revisionSpecifier_HideAll = match_part_5.StartsWith("^");
            if (revisionSpecifier_HideAll)
            {
                revisionSpecifer = -1;
                match_part_5 = match_part_5.Substring(1);
            }
            else
            {
                bool revisionSpecifier_ShowAll = match_part_5.StartsWith("*");
                if (revisionSpecifier_ShowAll)
                {
                    revisionSpecifer = 1;
                    match_part_5 = match_part_5.Substring(1);
                }
            }

            // The evaluated name is used only to find an unmapped folder, not to create one.
            var folderNameExpression = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, match_part_5, GetAttributeValue_ByName);
            folderNameExpression = CompanyRepository.GetCleanValue(folderNameExpression);

            // With "FOLDER NAME" the folder is searched under the parent by the segment's own
            // value. Otherwise it is searched by the named attribute's value from the message,
            // which must be present.
            if (match_part_4 == "FOLDER NAME")
            {
                comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, match_part_4, parent_expression);
            }
            else
            {
                // Company folders are searched with a null parent, so an existing company folder
                // is found wherever it sits in the hierarchy.
                if (match_part_3 == "RC-Company")
                {
                    var parentEntityExpression = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, match_part_4);
                    comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, match_part_4, parentEntityExpression);
                }
                else
                {
                    var parentEntityExpression = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier,
                        match_part_4);
                    comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, match_part_4, parentEntityExpression);
                }
            }

            // No mapped folder was found, so a plain folder with the evaluated name is tried
            // before a new one is created.
            if (comFolder == null)
            {
                // Check for a folder that exists without having been mapped to the entity yet
                if (match_part_3 == "RC-Company")
                {
                    // Company folders are searched under the external root, which needs a non-null
                    // pushFolderId. Others are searched under parentFolder, which must be
                    // non-null.
                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, folderNameExpression, 2, revisionSpecifer);
                }
                else
                {
                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, folderNameExpression, 1, revisionSpecifer);
                }

                // Both branches below synchronize with the sixth part, so a new folder and a newly
                // mapped folder both get their attribute rows.
                if (comFolder == null)
                {
                    // Create
                    comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, parent_expression, "RC", match_part_3, 7, (int)icon, delinkedSpecifier);
                    // The fixed "RC" code and the value 7 are passed straight to XmlHelper. The
                    // icon is the parsed value from the second part.
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, braces[5]);
                }
                else
                {
                    // An existing folder that is not yet mapped gets tied to the entity here
                    // instead of being duplicated.
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder, parent_expression, "RC", match_part_3, delinkedSpecifier, true);
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, braces[5]);
                }
            }
            else
            {
                // Folder to update
                var foundChanged = XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder, parent_expression);
                // An existing mapped folder is synchronized only when UpdateEntityFolder reports a
                // change, so an unchanged message writes no attribute rows.
                if (foundChanged)
                {
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, braces[5]);
                }
            }

            return comFolder;
        }

        /// <summary>
        /// Walks a backslash-separated path. Each segment's folder becomes the parent of the next,
        /// and every segment, including the first, goes through ProcessExpression.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression)
        {
            // Get the root folder of External Application
            ComFolder folder = null;
            ComFolder pushFolder = null;

            // Split expressions on "\" seperator
            var parts = expression.Split('\\');
            // The order is significant: a segment cannot be resolved until its parent has been
            // resolved.
            for (var index = 0; index < parts.Length; index++)
            {
                var part = parts[index];
                if (index == 0)
                {
                    // A first segment starting with "$" skips the root and the letter folder.
                    // folder and pushFolder then stay null, and ProcessExpression resolves that
                    // segment by attribute lookup alone.
                    if (!part.StartsWith("$"))
                    {
                        // First expression should always be for folder at a fixed position
                        var feRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking()
                            .FirstOrDefault(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId
                            && p.DatabaseQualifier == databaseQualifier);
                        // The root is configured per windows folder id and database qualifier, so
                        // each external database has its own subtree.
                        if (feRootFolder == null)
                        {
                            throw new Exception("Unknown External Database: " + databaseQualifier);
                        }

                        // The root must also have a row in ComFoldersLive, otherwise it is treated
                        // as missing.
                        pushFolder = (from x in companyDbContext.ComFolders.AsNoTracking()
                                      join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                      where x.Id == feRootFolder.ComFolderId
                                      select x).FirstOrDefault();

                        if (pushFolder == null)
                        {
                            throw new Exception("ExternalApplicationRootFolder missing.");
                        }

                        folder = pushFolder;

                        // RC Server Alphabet Folder
                        var rcParts = part.Split('#');
                        // Only the first '#' part of the first segment is evaluated here to choose
                        // the letter folder. The full segment is still processed below.
                        var folderNameExpression = rcParts[0];
                        var folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderNameExpression,
                            GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        // The child folder is named by the first character of the cleaned name.
                        // For example, "Kestrel" selects or creates "K" under the root. An empty
                        // name cannot supply that character.
                        IQueryable<ComFolder> query = from x in companyDbContext.ComFolders.AsNoTracking()
                                                            join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                                            where (x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1))
                                                            select x;

                        var existingAlphabetFolder = query.FirstOrDefault();
                        if (existingAlphabetFolder != null)
                        {
                            folder = existingAlphabetFolder;
                        }
                        else
                        {
                            // The letter folder is created as "Unclassified" with the value 8 and
                            // the EntityGroupHead icon, and no attributes are synchronized for it.
                            folder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, folder, folderName.Substring(0, 1), null,
                                "Unclassified", 8, (int)IconsEnum.EntityGroupHead, "NotApplicable");
                        }
                    }
                }

                // For the first segment the parent is the letter folder, or null in the "$" case.
                // After that it is whatever the previous segment returned.
                folder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folder, part, pushFolder?.Id);
            }
        }

        /// <summary>
        /// Entry point for one message. Only an entity of type "RC-Claim" with action
        /// "CreatedOrModified" causes any work; any other type or action returns without changes
        /// once validation has passed.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            StringReader sr = new StringReader(xmlChunkModel.XmlChunk);
            DataSet ds = new DataSet();
            // ReadXml infers the tables from the element names. A message without "entity" or
            // "attribute" elements leaves that table null.
            ds.ReadXml(sr);

            // The application is validated before the entity checks below, so an application error
            // is reported first even if the entity element is also missing.
            var applicationTable = ds.Tables["application"];
            var entityTable = ds.Tables["entity"];
            var attributeTable = ds.Tables["attribute"];

            // Get the current database
            var databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            // Get the "RC-Claim" entity
            if (entityTable == null)
            {
                // Type and action are read from the first entity row only.
                throw new Exception("Missing Entity Tag.");
            }

            // Get the Type
            if (entityTable.Rows[0].IsNull("type"))
            {
                throw new Exception("Missing value of EntityType.");
            }

            // Get the Action
            if (entityTable.Rows[0].IsNull("action"))
            {
                throw new Exception("Missing value of EntityAction.");
            }

            // Compared as raw strings, so casing and whitespace must match exactly.
            string externalEntityTypeName = entityTable.Rows[0]["type"].ToString();
            string externalEntityActionName = entityTable.Rows[0]["action"].ToString();

            if (externalEntityTypeName == "RC-Claim")
            {
                if (externalEntityActionName == "CreatedOrModified")
                {
                    // The feature rows with ids 17, 18 and 19 under code "RC" must exist, because
                    // First throws otherwise. A null or empty expression just skips that path.
                    var expression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "RC" && p.Id == 17).StringValue;
                    // The three hierarchies run one after another against the same context, so
                    // folders created by an earlier path can be found by a later one.
                    if (!String.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression);
                    }

                    expression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "RC" && p.Id == 18).StringValue;
                    if (!String.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression);
                    }

                    expression = companyDbContext.ComExternalApplicationFeatures.First(p => p.ComExternalApplicationCd == "RC" && p.Id == 19).StringValue;
                    if (!String.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression);
                    }
                }
            }
        }
    }
}
