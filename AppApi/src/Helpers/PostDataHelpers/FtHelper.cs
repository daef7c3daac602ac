/*
 * Turns an XML message about an FT claim into a chain of company folders and their attribute
 * values. ProcessXmlChunk parses the message into application, entity and attribute tables, checks
 * the FT application, and for a created-or-modified claim feeds up to three configured path
 * expressions to SynchronizeFolderHierarchy. That method splits a path on backslashes and hands
 * each segment to ProcessExpression, whose returned folder becomes the parent of the next segment.
 * ProcessExpression finds, maps or creates the folder, and SynchronizeFolder then writes attribute
 * values read through GetAttributeValue_ByName from the shared attribute table, saving once per
 * folder.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.Entity;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Routing;
using AppUow.Company;
using AppModel;
using AppModel.Company;
using AppApi.Models;

namespace AppApi.Helpers.PostDataHelpers
{
    /// <summary>
    /// Stateless helpers: every method takes the parsed attribute table, the database qualifier and
    /// the company context as arguments, so callers thread the same objects through each call.
    /// </summary>
    public static class FtHelper
    {
        /// <summary>
        /// Reads the database name from the first application row and returns it unchanged, but
        /// only after confirming that an FT entry exists in the external application list and is
        /// enabled; each failed check throws.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            if (applicationTable.Rows[0].IsNull("database"))
                throw new Exception("Missing value of Application Database.");

            string databaseQualifier = applicationTable.Rows[0]["database"].ToString();

            // The entry is read untracked, so it takes no part in anything a later SaveChanges
            // writes.
            ComExternalApplication comExternalApplication
              = companyDbContext.ComExternalApplications
                  .AsNoTracking()
                  .FirstOrDefault(p => p.Cd == "FT")
                ;

            if (comExternalApplication == null)
                throw new Exception("Unknown Application Id: FT");

            if (!comExternalApplication.IsEnabled)
                throw new Exception("Support for Application: FT is not enabled.");

            return databaseQualifier;
        }

        /// <summary>
        /// Resolves an attribute name to its string value. A leading '?' marks it optional: a
        /// missing or empty value then comes back as an empty string instead of throwing. A few
        /// names are synthetic and computed from other attributes or the qualifier; all others are
        /// read from the value column of the attribute table row whose id matches.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            var isOptional = attributeName.StartsWith("?");
            if (isOptional)
                attributeName = attributeName.Substring(1);

            // ExternalDatabase is not read from the message; it returns the qualifier whether or
            // not the name was optional.
            if (attributeName == "ExternalDatabase")
                return databaseQualifier;

            if (attributeName == "FT-ClaimNumber")
            {
                var stringValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, (isOptional ? "?" : "") + "FT-ClaimNo");  

                // The optional flag is forwarded to the inner lookup of FT-ClaimNo, so an optional
                // empty value comes back empty.
                if (!isOptional && String.IsNullOrEmpty(stringValue))
                    throw new Exception("Missing value for FT-ClaimNumber.");

                return stringValue;
            }

            // Same aliasing for the company name, with the error naming FT-Company rather than
            // FT-CompanyName.
            if (attributeName == "FT-CompanyName")
            {
                var stringValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, (isOptional ? "?" : "") + "FT-Company");

                if (!isOptional && String.IsNullOrEmpty(stringValue))
                    throw new Exception("Missing value for FT-Company.");

                return stringValue;
            }

            if (attributeName == "FT-CompanyUniqueHandle")
            {
                // Unlike the two aliases above, the optional flag is not forwarded, so
                // FT-CompanyCode is required even when the handle is requested as
                // ?FT-CompanyUniqueHandle, as UpdateAttributeValue and AddAttributeValue do.
                var stringValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "FT-CompanyCode");

                if (String.IsNullOrEmpty(stringValue))
                    throw new Exception("Missing value for FT-CompanyCode.");

                // With code ABC, windows folder id 5 and database DB1 this gives "ABC-VELTEVIK-5-DB1".
                // The same company code in another database or folder therefore yields a distinct
                // handle.
                var companyUniqueHandle = stringValue + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;

                return companyUniqueHandle; 
            }

            string attributeValue = null;

            // Single quotes are doubled so a name such as a'b becomes id = 'a''b' and still parses
            // as one string literal. RowFilter is set on the table's shared DefaultView, so the
            // filter stays applied after this returns.
            attributeTable.DefaultView.RowFilter = "id = '" + attributeName.Replace("'", "''") + "'";

            // No matching row and a null or empty value both give an empty string;
            // Convert.ToString turns DBNull into an empty string. When several rows match, only
            // the first is used.
            if (attributeTable.DefaultView.Count > 0)
            {
                string stringValue = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                
                if (String.IsNullOrEmpty(stringValue))
                    attributeValue = "";
                else
                    attributeValue = stringValue;
            }
            else
                attributeValue = ""; 

            // The optional check runs on the value as read, before any reshaping below.
            if (!isOptional && String.IsNullOrEmpty(attributeValue))
                throw new Exception(String.Format("Missing value for {0}", attributeName));

            // Slashes in the incident value become spaces, so a/b/c is returned as a b c.
            if (attributeName == "FT-IncidentDate")
                attributeValue = attributeValue.Replace("/", " ");
                
            return attributeValue;
        }

        /// <summary>
        /// Returns the first folder under the given parent whose name equals the value, considering
        /// only folders that also appear in ComFoldersLive through the inner join; null when none
        /// matches.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            var query
                = from x in companyDbContext.ComFolders.AsNoTracking() 
                    .Where(p => p.ParentFolderId == parentFolderId && p.Name == attributeValue)
                  join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                  select x
                ;

            var comFolder = query.FirstOrDefault();

            return comFolder;
        }

        /// <summary>
        /// Sets one attribute of a folder to a single value: an existing row for this folder and
        /// attribute is overwritten, otherwise a new row is added to the context. Nothing is saved
        /// here; SynchronizeFolder saves after all attributes are written.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName)
        {
            // First throws when no attribute with this name is defined, so every name passed in
            // must exist in ComAttributes.
            ComAttribute comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);
            
            // Local is searched first because a row added earlier in the same unit of work is not
            // yet in the database; querying the store alone would miss it and add a second row for
            // the same folder and attribute.
            ComFolderAttribute comFolderAttribute
                = companyDbContext.ComFolderAttributes.Local
                    .FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id)
                ?? companyDbContext.ComFolderAttributes
                    .FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

            string stringValue = "";

            // The claimant name joins surname and other names with one space, both optional: Smith
            // and Anna give Smith Anna, only Anna gives a leading space before Anna, and neither
            // gives a single space.
            if (attributeName == "FT-ClaimantName")
            {
                var firstNameSurname = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?FT-Surname");
                var otherNames = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?FT-OtherNameS");

                if (firstNameSurname != "")
                    stringValue = firstNameSurname;

                stringValue += " ";

                if (otherNames != "")
                    stringValue += otherNames; 
            }
            else
            {
                // Every other attribute is read as optional, so a missing value stores an empty
                // value instead of throwing; the synthetic names still apply their own checks, so
                // FT-CompanyUniqueHandle throws when FT-CompanyCode is missing.
                stringValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            }

            if (comFolderAttribute == null)
            {
                comFolderAttribute = new ComFolderAttribute();
                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(stringValue);
                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(stringValue);
            }
        }

        /// <summary>
        /// Adds a value to a folder attribute that can hold several values: a new row is added
        /// unless a row with the same folder, attribute and exact cleaned value already exists, in
        /// which case that row keeps the value it already has.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName)
        {
            ComAttribute comAttribute = companyDbContext.ComAttributes.First(p => p.Name == attributeName);

            var attributeValue = "";

            if (attributeName == "FT-ClaimantName")
            {
                attributeValue = "";

                var firstNameSurname = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?FT-Surname");
                var otherNames = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?FT-OtherNameS");

                if (firstNameSurname != "")
                    attributeValue = firstNameSurname;

                attributeValue += " ";

                if (otherNames != "")
                    attributeValue += otherNames;
            }
            else
            {
                attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            }

            // The value is cleaned before the duplicate check so the comparison uses the same text
            // that is stored.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            // This query runs against the database only, so rows added to the context before the
            // next SaveChanges are not matched.
            ComFolderAttribute comFolderAttribute
                = companyDbContext.ComFolderAttributes
                    .FirstOrDefault(
                        p => p.ComFolderId == comFolder.Id
                            && p.ComAttributeId == comAttribute.Id
                            && p.StringValue != null && p.StringValue == attributeValue
                    );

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
        /// Writes the link attributes named in a comma-separated entity list onto a folder and
        /// saves them. A '~' prefix selects UpdateAttributeValue, which keeps one value per
        /// attribute; without it AddAttributeValue appends distinct values. For
        /// ~FT-Company,FT-Claim the four company attributes are overwritten and the two claim
        /// attributes are added. Codes other than FT-Company, FT-Claimant and FT-Claim are ignored.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList)
        {
            ComFolderCategory comFolderCategory =
                companyDbContext.ComFolderCategories
                    .AsNoTracking()
                    .First(p => p.Id == comFolder.ComFolderCategoryId);

            // Entries are used exactly as split, so a space after a comma makes that code match
            // none of the cases.
            string[] splitEntityTypeList = entityTypeList.Split(',');

            foreach (var x in splitEntityTypeList)
            {
                var tofCode = x;

                bool createTOF = false;

                if (tofCode.StartsWith("~"))
                {
                    tofCode = tofCode.Substring(1);
                    createTOF = true;
                }

                if (tofCode == "FT-Company")
                {
                    if (createTOF)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-CompanyUniqueHandle");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-CompanyCode");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-CompanyName");
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-CompanyUniqueHandle");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-CompanyCode");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-CompanyName");
                    }
                }

                if (tofCode == "FT-Claimant")
                {
                    if (createTOF)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-ClaimantName");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-ClaimNumber");
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-ClaimantName");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-ClaimNumber");                        
                    }
                }

                if (tofCode == "FT-Claim")
                {
                    if (createTOF)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-ClaimNumber");
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase");
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "FT-ClaimNumber");
                    }
                }
            }

            // One SaveChanges for the whole list commits every attribute change of this folder
            // together, and after it the added rows are visible to later database queries.
            companyDbContext.SaveChanges();
        }

        /// <summary>
        /// Handles one path segment and returns the folder that becomes the parent of the next. A
        /// segment is either $name, which jumps to an existing folder found by that attribute, or
        /// six '#'-separated parts: name expression with optional '!' prefix, icon name, link
        /// provider, link consumer, sort expression with optional '^' or '*' prefix, and the entity
        /// list for SynchronizeFolder. Indexing those parts throws when a segment has too few.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {
            ComFolder selectedChildFolder = null;

            // The $ form ignores parentFolder, so it can start a path that has no root folder, and
            // it throws rather than creating a missing folder.
            if (folderExpression.StartsWith("$"))
            {
                // Dynamic hierarchy anchoring using context driven anchor folder
                var relativeName = folderExpression.Substring(1);

                var value = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, relativeName);

                ComFolder toFolder = XmlHelper.GetEntityFolder(companyDbContext, null, relativeName, value);

                if (toFolder == null)
                    throw new Exception("Specified Company Folder does not exist.");

                return toFolder; 
            }

            var folderInstructions = folderExpression.Split('#');

            var folderInsertTypeText = folderInstructions[0];

            var folderRelationText = "Linked";

            // A leading '!' switches the relation passed to folder creation or mapping from Linked
            // to Delinked; the '!' is removed before the name expression is evaluated.
            if (folderInsertTypeText.StartsWith("!"))
            {
                folderInsertTypeText = folderInsertTypeText.Substring(1);
                folderRelationText = "Delinked"; 
            }

            // GetAttributeValue_ByName is passed as the resolver, so attribute references inside
            // the expression follow the same optional and synthetic-name rules.
            var folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderInsertTypeText, GetAttributeValue_ByName);

            folderName = CompanyRepository.GetCleanValue(folderName);

            var folderCategoryText = folderInstructions[1];
            IconsEnum iconId;
            // A category text that is not an IconsEnum name leaves iconId at the enum default,
            // zero, and processing continues.
            Enum.TryParse(folderCategoryText, out iconId);

            var linkProviderText = folderInstructions[2];
            var linkConsumerText = folderInstructions[3];
            var folderSortText = folderInstructions[4];
            
            int sortOrder = 0;

            // The sort prefix gives -1 for '^', 1 for '*' and 0 otherwise; it is stripped before
            // the sort expression is evaluated, and the number is passed on to
            // GetUnmappedComFolder.
            if (folderSortText.StartsWith("^"))
            {
                sortOrder = -1;
                folderSortText = folderSortText.Substring(1);
            }
            else if (folderSortText.StartsWith("*"))
            {
                sortOrder = 1;
                folderSortText = folderSortText.Substring(1);
            }

            var folderSort = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderSortText, GetAttributeValue_ByName);

            folderSort = CompanyRepository.GetCleanValue(folderSort);

            // Lookup the child folder using the link attributes.
            if (linkConsumerText == "FOLDER NAME")
            {
                selectedChildFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, linkConsumerText, folderName);
            }
            else
            {
                // With the FT-Company provider the lookup passes no parent id, while other
                // providers and the folder name case pass parentFolder?.Id, which is null when
                // there is no parent.
                if (linkProviderText == "FT-Company")
                {
                    string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, linkConsumerText);
                    selectedChildFolder = XmlHelper.GetEntityFolder(companyDbContext, null, linkConsumerText, attributeValue);
                }
                else
                {
                    string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, linkConsumerText);
                    selectedChildFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, linkConsumerText, attributeValue);
                }
            }
            
            // Folder is not mapped.

            if (selectedChildFolder == null)
            {
                // Look for an unmapped folder.

                if (linkProviderText == "FT-Company")
                {
                    // An FT-Company folder is searched under the root folder given by
                    // pushFolderId, other folders under the current parent; pushFolderId.Value
                    // throws when the hierarchy did not start from a root folder, and
                    // parentFolder.Id throws when there is no parent.
                    selectedChildFolder = XmlHelper.GetUnmappedComFolder(
                        companyDbContext,
                        pushFolderId.Value,
                        folderSort,
                        2,
                        sortOrder
                    );
                }
                else
                {
                    selectedChildFolder = XmlHelper.GetUnmappedComFolder(
                        companyDbContext,
                        parentFolder.Id,
                        folderSort,
                        1,
                        sortOrder
                    );
                }

                // Create folder if it is still null.

                if (selectedChildFolder == null)
                {
                    // A new folder is created only when neither a linked nor an unmapped folder
                    // was found; its link attributes are then written through SynchronizeFolder
                    // with the sixth segment part.
                    selectedChildFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "FT", linkProviderText, 7, (int)iconId, folderRelationText);

                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, selectedChildFolder, folderInstructions[5]);       // Update or add 'stretched' link attributes.
                }
                else
                {
                    // An unmapped folder found by its sort value is mapped to this entity instead
                    // of creating another folder beside it.
                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, selectedChildFolder, folderName, "FT", linkProviderText, folderRelationText, true);

                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, selectedChildFolder, folderInstructions[5]);       // Update or add 'stretched' link attributes.
                }
            }
            else
            {
                // For an already linked folder the attributes are synchronized only when
                // UpdateEntityFolder returns true.
                if (XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, selectedChildFolder, folderName))
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, selectedChildFolder, folderInstructions[5]);      // Update or add 'stretched' link attributes.
            }

            return selectedChildFolder;
        }

        /// <summary>
        /// Walks a backslash-separated path expression, passing each segment to ProcessExpression
        /// with the previous result as parent. When the first segment is not a $ jump, the path is
        /// rooted at the external root folder for this windows folder id and database qualifier,
        /// below a one-letter grouping folder taken from the first segment's name. For a name Acme
        /// the chain starts under folder A, created if absent, beneath that root.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression)
        {
            ComFolder windowsRoot = null;
            
            ComFolder pushFolder = null;

            var expressionArray = expression.Split('\\');

            for (int i = 0; i < expressionArray.Length; i++)
            {
                var folderExpression = expressionArray[i];

                if (i == 0)
                {
                    if (!folderExpression.StartsWith("$"))
                    {
                        // The root must be configured for both the windows folder id and the
                        // qualifier and must also be in ComFoldersLive; otherwise the message is
                        // rejected.
                        var extRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().FirstOrDefault(
                            p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier);

                        if (extRootFolder == null)
                            throw new Exception("Unknown External Database: " + databaseQualifier);

                        pushFolder = (from x in companyDbContext.ComFolders.AsNoTracking()
                                      join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                      where x.Id == extRootFolder.ComFolderId
                                      select x)
                                     .FirstOrDefault();

                        if (pushFolder == null)
                            throw new Exception("ExternalApplicationRootFolder missing.");

                        // pushFolder keeps the root for every segment and is passed on as
                        // pushFolderId, while windowsRoot moves down the chain.
                        windowsRoot = pushFolder;

                        var instructions = folderExpression.Split('#');
                        string fodderExpression = instructions[0];

                        // Only the name part of the first segment is evaluated here, to pick the
                        // letter folder; ProcessExpression evaluates the full segment again below.
                        var folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, fodderExpression, GetAttributeValue_ByName);

                        folderName = CompanyRepository.GetCleanValue(folderName);

                        // Folders are grouped under a folder named after the first letter of the folder name.
                        var x1
                            = from x in companyDbContext.ComFolders.AsNoTracking()
                              join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                              where x.ParentFolderId == pushFolder.Id
                                 && x.Name == folderName.Substring(0, 1)
                              select x;

                        var firstLevelFolder = x1.FirstOrDefault();

                        if (firstLevelFolder != null)
                        {
                            windowsRoot = firstLevelFolder;
                        }
                        else
                        {
                            // The letter folder is created directly under the root; this Substring
                            // runs locally, so an empty folder name throws here.
                            windowsRoot = XmlHelper.CreateFolder(
                                xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, windowsRoot, folderName.Substring(0, 1), null, "Unclassified", 8, 21, "NotApplicable");
                        }
                    }
                }

                // With a leading $ segment windowsRoot and pushFolder stay null, and the jump in
                // ProcessExpression supplies the first parent.
                windowsRoot = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, windowsRoot, folderExpression, pushFolder?.Id); 
            }
        }

        /// <summary>
        /// Entry point for one message: parses the XML, validates the application and entity tags,
        /// and for an FT-Claim entity with action CreatedOrModified runs the path expressions
        /// stored as FT features 14, 15 and 16 in that order. Any other entity type or action
        /// returns without changes.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            StringReader xmlSR = new StringReader(xmlChunkModel.XmlChunk);

            DataSet dataSet = new DataSet();

            // DTD processing is prohibited and no resolver is set, so the reader does not fetch or
            // expand external content.
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

            // DataSet.ReadXml infers tables from element names, so the application, entity and
            // attribute tables are null when those elements are absent.
            using (XmlReader xmlReader = XmlReader.Create(xmlSR, xmlReaderSettings))
                dataSet.ReadXml(xmlReader);

            DataTable applicationTable = dataSet.Tables["application"];
            DataTable entityTable = dataSet.Tables["entity"];
            DataTable attributeTable = dataSet.Tables["attribute"];

            // The qualifier is checked before the entity tag, so a missing or disabled FT
            // application rejects every message whatever its entity.
            string databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            // Entity type

            if (entityTable == null)
                throw new Exception("Missing Entity Tag.");

            // Only the first entity row is read; further entity elements are ignored.
            if (entityTable.Rows[0].IsNull("type"))
                throw new Exception("Missing value of EntityType.");

            if (entityTable.Rows[0].IsNull("action"))
                throw new Exception("Missing value of EntityAction.");

            string entityType = entityTable.Rows[0]["type"].ToString();
            string entityAction = entityTable.Rows[0]["action"].ToString();


            if (entityType == "FT-Claim")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // First throws when a feature row is missing, while a null or empty value just
                    // skips that path; each later path sees the folders and attributes saved by
                    // the earlier ones.
                    var featureActionListText = companyDbContext.ComExternalApplicationFeatures
                        .First(p => p.ComExternalApplicationCd == "FT" && p.Id == 14).StringValue;

                    if (!String.IsNullOrEmpty(featureActionListText))
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, featureActionListText); 

                    featureActionListText = companyDbContext.ComExternalApplicationFeatures
                        .First(p => p.ComExternalApplicationCd == "FT" && p.Id == 15).StringValue;

                    if (!String.IsNullOrEmpty(featureActionListText))
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, featureActionListText);

                    featureActionListText = companyDbContext.ComExternalApplicationFeatures
                        .First(p => p.ComExternalApplicationCd == "FT" && p.Id == 16).StringValue;

                    if (!String.IsNullOrEmpty(featureActionListText))
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, featureActionListText);
                }
            }
        }
    }
}
