/*
 * Turns one XML message from the GL external application into folders and folder attributes in the
 * company database. ProcessXmlChunk reads the message into a DataSet, checks its application and
 * entity headers, and picks a folder expression for the entity type from a GL feature row.
 * SynchronizeFolderHierarchy walks that expression's backslash-separated segments, starting from a
 * registered root folder. For each segment it calls ProcessExpression, which finds, claims, moves
 * or creates the folder for that level, and each result becomes the parent of the next segment.
 * SynchronizeFolder then writes attribute rows through AddAttributeValue or UpdateAttributeValue,
 * and all values come from GetAttributeValue_ByName reading the one shared attribute table.
 */
using System;
using Z.EntityFramework.Plus;
using System.Linq;
using System.Data;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.IO.Compression;
using System.Web;
using DataTable = System.Data.DataTable;
using AppModel;
using AppModel.Company;
using AppApi.Models;
using AppUow.Company;
using Newtonsoft.Json;
using System.Data.Entity;

namespace AppApi.Helpers.PostDataHelpers
{
    public static partial class GlHelper
    {
        /// <summary>
        /// Reads the external database name from the first application row and returns it only
        /// after confirming that a GL row exists in ComExternalApplications and is enabled. Each
        /// failure throws a plain Exception, and ProcessXmlChunk calls this before any entity
        /// checks or folder work, so nothing is written for a message that fails here.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            // Only row 0 is consulted, and a null database column is rejected before any query
            // runs; the value itself is not otherwise validated.
            if (applicationTable.Rows[0].IsNull("database"))
            {
                throw new Exception("Missing value of Application Database.");
            }
            string databaseQualifier = applicationTable.Rows[0]["database"].ToString();

            // The GL row is only read for its IsEnabled flag, so it is loaded without change
            // tracking; FirstOrDefault gives null when no row has code GL, which the next check
            // turns into an exception.
            AppModel.Company.ComExternalApplication comExternalApplication = (from p in companyDbContext.ComExternalApplications.AsNoTracking()
                                                                              where p.Cd == "GL"
                                                                              select p).FirstOrDefault();
            if (comExternalApplication == null)
            {
                throw new Exception("Unknown Application Id: GL");
            }
            if (!comExternalApplication.IsEnabled)
            {
                throw new Exception("Support for Application: GL is not enabled.");
            }

            return databaseQualifier;
        }

        /// <summary>
        /// Resolves one named value from the message. A leading '?' marks it optional, so a missing
        /// or empty value comes back as an empty string instead of throwing. A few names are
        /// synthesized rather than read: ExternalDatabase returns the qualifier, the *UniqueHandle
        /// names join a number with the windows folder id and the qualifier, and the *DateString
        /// names pass through the matching date attribute. Every other name is looked up by the id
        /// column of attributeTable. ProcessExpression and SynchronizeFolderHierarchy also hand
        /// this method to XmlHelper.GetValueFromExpression as its value resolver.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            // Example: '?GL-CaseNumber' sets isOptional and carries on as 'GL-CaseNumber', while
            // 'GL-CaseNumber' without the prefix stays required. Only one leading '?' is stripped.
            bool isOptional = attributeName.StartsWith("?");
            if (isOptional)
            {
                attributeName = attributeName.Substring(1);
            }

            // ExternalDatabase is never read from the attribute table, so it always equals the
            // qualifier from GetDatabaseQualifier, whatever the message contains.
            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier;
            }
            else if (attributeName == "GL-AssociateUniqueHandle")
            {
                // The number is fetched without '?', so a missing one throws from the recursive
                // call, whose message names the inner attribute. The caller's own '?' flag is not
                // forwarded, which means a handle is always required even when asked for
                // optionally.
                string glAssociateNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-AssociateNo");
                if (String.IsNullOrEmpty(glAssociateNo))
                {
                    throw new Exception("Missing value for GL-AssociateUniqueHandle.");
                }

                // The unique handle combines the number with the external application folder and the database,
                // so that handles coming from different sites do not collide.
                string glAssociateUniqueHandle = glAssociateNo + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                // Example: associate number 1234, windows folder id 5 and qualifier DB1 give 1234,
                // the fixed marker text, 5 and DB1 joined by hyphens. The same number from another
                // windows folder or database yields a different handle.
                return glAssociateUniqueHandle;
            }
            else if (attributeName == "GL-LicenceUniqueHandle")
            {
                // As with the associate handle, the licence number is read as required, so a
                // missing number throws even for '?GL-LicenceUniqueHandle'.
                string glLicenceNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-LicenceNumber");
                if (String.IsNullOrEmpty(glLicenceNumber))
                {
                    throw new Exception("Missing value for GL-LicenceUniqueHandle.");
                }

                // Same layout as the associate handle: licence number, fixed marker, windows
                // folder id and qualifier, joined by hyphens.
                var tmp = glLicenceNumber + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return tmp;
            }
            else if (attributeName == "GL-PermissionUniqueHandle")
            {
                // Permission handles follow the same layout, built from GL-PermissionNumber.
                string glPermissionNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-PermissionNumber");
                if (String.IsNullOrEmpty(glPermissionNumber))
                {
                    throw new Exception("Missing value for GL-PermissionUniqueHandle.");
                }

                var tmp = glPermissionNumber + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return tmp;
            }
            else if (attributeName == "GL-CaseUniqueHandle")
            {
                // Case handles follow the same layout, built from GL-CaseNumber; ProcessExpression
                // looks them up without a parent restriction.
                string glCaseNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-CaseNumber");
                if (String.IsNullOrEmpty(glCaseNumber))
                {
                    throw new Exception("Missing value for GL-CaseUniqueHandle.");
                }

                var tmp = glCaseNumber + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return tmp;
            }
            else if (attributeName == "GL-EventUniqueHandle")
            {
                // Event handles follow the same layout, built from GL-EventNumber, and like cases
                // they are matched across the whole tree.
                string glEventNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-EventNumber");
                if (String.IsNullOrEmpty(glEventNumber))
                {
                    throw new Exception("Missing value for GL-EventUniqueHandle.");
                }

                var tmp = glEventNumber + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return tmp;
            }
            else if (attributeName == "GL-AssociateUniqueHandleOld")
            {
                // The old-style handle is built from GL-OldClientNo with the same layout.
                // ProcessExpression uses it to find a client folder stored under the previous
                // number. The error text names GL-AssociateUniqueHandle, not this Old variant.
                string glClientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-OldClientNo");
                if (String.IsNullOrEmpty(glClientNo))
                {
                    throw new Exception("Missing value for GL-AssociateUniqueHandle.");
                }

                string glAssociateUniqueHandle = glClientNo + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return glAssociateUniqueHandle;
            }
            else if (attributeName == "GL-CaseCreateDateString")
            {
                // The underlying date is read optionally, so its absence yields an empty string,
                // and only this name's own '?' flag decides whether that is an error. The text is
                // returned unchanged, with no parsing or reformatting here.
                string glCaseCreateDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-CaseCreateDate");
                if (!isOptional && String.IsNullOrEmpty(glCaseCreateDate))
                {
                    throw new Exception("Missing value for GL-CaseCreateDateString.");
                }
                else
                {
                    return glCaseCreateDate;
                }
            }
            else if (attributeName == "GL-CaseFinaliseDateString")
            {
                // Same pass-through as the case create date, for the case finalise date.
                string glCaseFinaliseDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-CaseFinaliseDate");
                if (!isOptional && String.IsNullOrEmpty(glCaseFinaliseDate))
                {
                    throw new Exception("Missing value for GL-CaseFinaliseDateString.");
                }
                else
                {
                    return glCaseFinaliseDate;
                }
            }
            else if (attributeName == "GL-EventStartDateString")
            {
                // Same pass-through for the event start date; an optional request returns an empty
                // string when the message has none.
                string glEventStartDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-EventStartDate");
                if (!isOptional && String.IsNullOrEmpty(glEventStartDate))
                {
                    throw new Exception("Missing value for GL-EventStartDateString.");
                }
                else
                {
                    return glEventStartDate;
                }
            }
            else if (attributeName == "GL-EventEndDateString")
            {
                // Same pass-through for the event end date.
                string glEventEndDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-EventEndDate");
                if (!isOptional && String.IsNullOrEmpty(glEventEndDate))
                {
                    throw new Exception("Missing value for GL-EventEndDateString.");
                }
                else
                {
                    return glEventEndDate;
                }
            }
            else if (attributeName == "GL-LicenceStartDateString")
            {
                // Same pass-through for the licence start date.
                string glLicenceStartDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-LicenceStartDate");
                if (!isOptional && String.IsNullOrEmpty(glLicenceStartDate))
                {
                    throw new Exception("Missing value for GL-LicenceStartDateString.");
                }
                else
                {
                    return glLicenceStartDate;
                }
            }
            else if (attributeName == "GL-LicenceEndDateString")
            {
                // Same pass-through for the licence end date.
                string glLicenceEndDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-LicenceEndDate");
                if (!isOptional && String.IsNullOrEmpty(glLicenceEndDate))
                {
                    throw new Exception("Missing value for GL-LicenceEndDateString.");
                }
                else
                {
                    return glLicenceEndDate;
                }
            }
            else if (attributeName == "GL-PermissionStartDateString")
            {
                // Same pass-through for the permission start date.
                string glPermissionStartDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-PermissionStartDate");
                if (!isOptional && String.IsNullOrEmpty(glPermissionStartDate))
                {
                    throw new Exception("Missing value for GL-PermissionStartDateString.");
                }
                else
                {
                    return glPermissionStartDate;
                }
            }
            else if (attributeName == "GL-PermissionEndDateString")
            {
                // Same pass-through for the permission end date.
                string glPermissionEndDate = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-PermissionEndDate");
                if (!isOptional && String.IsNullOrEmpty(glPermissionEndDate))
                {
                    throw new Exception("Missing value for GL-PermissionEndDateString.");
                }
                else
                {
                    return glPermissionEndDate;
                }
            }else
            {
                string attributeValue = null;
                // DataView filter syntax puts strings in single quotes, so each embedded quote is
                // doubled: O'Brien becomes 'O''Brien'. The filter is set on the table's shared
                // DefaultView, so each call replaces the previous call's filter. The view is read
                // immediately after, before any recursive call can change it again.
                attributeTable.DefaultView.RowFilter = "id = '" + attributeName.Replace("'", "''") + "'";

                // Only the first matching row counts, and any duplicate ids after it are ignored.
                // A DBNull value converts to an empty string, so null and empty are treated alike.
                if (attributeTable.DefaultView.Count > 0)
                {
                    var tmp = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                    if (String.IsNullOrEmpty(tmp))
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
                    // This fallback applies only when no row with this id exists at all; a
                    // GL-AssociateNo row that is present but empty is not redirected. The
                    // comparison ignores case. The redirect asks for GL-ClientNo without '?', so a
                    // missing client number throws even if the caller asked for '?GL-AssociateNo'.
                    if (attributeName.ToLower() == "GL-AssociateNo".ToLower())
                    {
                        return GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-ClientNo");
                    }
                    else if (attributeName.ToLower() == "GL-AssociateNo_IDX".ToLower())
                    {
                        return GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "GL-ClientNo_IDX");
                    }
                    // Any other absent name becomes empty, so optional callers receive an empty
                    // string and required ones throw below.
                    attributeValue = "";
                }

                if (!isOptional && String.IsNullOrEmpty(attributeValue))
                {
                    // The message uses the name after its '?' has been stripped.
                    throw new Exception(String.Format("Missing value for {0}", attributeName));
                }
                else
                {
                    return attributeValue;
                }
            }
        }

        /// <summary>
        /// Finds a direct child of parentFolderId with exactly this name, counting only folders
        /// whose id also appears in ComFoldersLive. It returns null when nothing matches. With
        /// several matches, FirstOrDefault takes whichever row the query yields first, because no
        /// ordering is applied.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            var subQry =

                from y in (from p in companyDbContext.ComFolders.AsNoTracking() where (p.ParentFolderId == parentFolderId && p.Name == attributeValue) select p)
                join z in companyDbContext.ComFoldersLive.AsNoTracking() on y.Id equals z.Id
                select y;

            var subFolder = subQry.FirstOrDefault();
            return subFolder;
        }

        /// <summary>
        /// Keeps a single value row for one attribute on one folder. It looks up the existing
        /// ComFolderAttribute by folder id and attribute id and overwrites it, or adds a new row
        /// when there is none. The value is read optionally, so a missing attribute writes an empty
        /// string or a null date rather than failing. Changes are only tracked here; the
        /// SaveChanges at the end of SynchronizeFolder persists them.
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {

            // First() throws when attributeName is not registered in ComAttributes, so every name
            // SynchronizeFolder passes must exist there.
            var comAttribute = (from p in companyDbContext.ComAttributes where p.Name == attributeName select p).First();
            var comFolderAttribute = (from p in companyDbContext.ComFolderAttributes
                                      where p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id
                                      select p).FirstOrDefault();

            String attributeValue = "";
            // The '?' prefix turns an absent attribute into an empty string. Synthesized names
            // such as the unique handles still throw when their number is missing.
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);

            if (comFolderAttribute == null)
            {
                comFolderAttribute = new AppModel.Company.ComFolderAttribute();
                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;

                // Data type 0 stores cleaned text and type 1 parses a date. For any other type id,
                // the new row is added with neither value set.
                if (comAttribute.ComAtomicDataTypeId == 0)
                {
                    comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
                }
                else if (comAttribute.ComAtomicDataTypeId == 1)
                {
                    // The expected date format is the GlDateTimeFormat feature row, and First()
                    // throws if that row is missing. ParseExact uses the invariant culture, and
                    // AssumeUniversal reads a value without an offset as UTC (+00:00). Text that
                    // does not fit the format throws FormatException, and an empty value stores
                    // null.
                    var tmpFormat = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().Where(p => p.Name == ComExternalApplicationFeaturesEnum.GlDateTimeFormat.ToString()).First();
                    DateTimeOffset? tmpValue = !String.IsNullOrEmpty(attributeValue) ? (DateTimeOffset?)DateTimeOffset.ParseExact(attributeValue, tmpFormat.StringValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) : (DateTimeOffset?)null;
                    comFolderAttribute.DateTimeValue = tmpValue;
                }
                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                // For an existing row the same type switch applies, but only the value column is
                // replaced; for other type ids the row is left unchanged.
                if (comAttribute.ComAtomicDataTypeId == 0)
                {
                    comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
                }
                else if (comAttribute.ComAtomicDataTypeId == 1)
                {
                    // Unlike AddAttributeValue, the raw value reaches ParseExact here without
                    // passing through GetCleanValue.
                    var tmpFormat = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().Where(p => p.Name == ComExternalApplicationFeaturesEnum.GlDateTimeFormat.ToString()).First();                 
                    DateTimeOffset? tmpValue = !String.IsNullOrEmpty(attributeValue) ? (DateTimeOffset?)DateTimeOffset.ParseExact(attributeValue, tmpFormat.StringValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) : (DateTimeOffset?)null;
                    comFolderAttribute.DateTimeValue = tmpValue;
                }
            }
        }

        /// <summary>
        /// Adds a value row unless one with this exact value already exists for the folder and
        /// attribute. Because the value is part of the lookup, a changed value adds a second row
        /// beside the old one instead of replacing it, so attributes written here can build up
        /// several values over time. UpdateAttributeValue is the single-value counterpart. The
        /// value is cleaned before both the text match and the date parse.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            // First() throws for an attribute name that is not registered in ComAttributes.
            var comAttribute = (from p in companyDbContext.ComAttributes where p.Name == attributeName select p).First();

            String attributeValue = "";
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

            if (comAttribute.ComAtomicDataTypeId == 0)
            {
                // Matching on the cleaned text makes a repeat run of the same message find the
                // existing row, which is then rewritten with the same text, so no duplicate is
                // added.
                var comFolderAttribute = (from p in companyDbContext.ComFolderAttributes
                                          where p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue
                                          select p).FirstOrDefault();

                if (comFolderAttribute == null)
                {
                    comFolderAttribute = new AppModel.Company.ComFolderAttribute();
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
            else if (comAttribute.ComAtomicDataTypeId == 1)
            {
                // The value is parsed before the lookup so that the match compares DateTimeOffset
                // values; an empty value gives null. The lookup also requires a non-null
                // StringValue on the existing row.
                var tmpFormat = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().Where(p => p.Name == ComExternalApplicationFeaturesEnum.GlDateTimeFormat.ToString()).First();
                DateTimeOffset? dateTimeValue = !String.IsNullOrEmpty(attributeValue) ? (DateTimeOffset?)DateTimeOffset.ParseExact(attributeValue, tmpFormat.StringValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) : (DateTimeOffset?)null;

                var comFolderAttribute = (from p in companyDbContext.ComFolderAttributes
                                          where p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.DateTimeValue == dateTimeValue
                                          select p).FirstOrDefault();

                // A new date row is added with only DateTimeValue set, and like every write here
                // it stays unsaved until the caller's SaveChanges.
                if (comFolderAttribute == null)
                {
                    comFolderAttribute = new AppModel.Company.ComFolderAttribute();
                    comFolderAttribute.ComAttributeId = comAttribute.Id;
                    comFolderAttribute.ComFolderId = comFolder.Id;
                    comFolderAttribute.DateTimeValue = dateTimeValue;
                    companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
                }
                else
                {
                    comFolderAttribute.DateTimeValue = dateTimeValue;
                }
            }
        }

        /// <summary>
        /// Document-level twin of the text branch in AddAttributeValue. A ComDocumentAttribute row
        /// is added unless one with the same cleaned text already exists for this document and
        /// attribute. The attribute's data type is not consulted, so date values are stored as text
        /// too. The new row is only tracked, because this method does not call SaveChanges.
        /// </summary>
        public static void AddAttributeValueDocument(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComDocument comDocument, string attributeName, string folderIdentifierAttributeName)
        {
            var comAttribute = (from p in companyDbContext.ComAttributes where p.Name == attributeName select p).First();

            String attributeValue = "";
            // The value is read optionally, so an absent attribute is stored as an empty string.
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);

                var comFolderAttribute = (from p in companyDbContext.ComDocumentAttributes
                                          where p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue
                                          select p).FirstOrDefault();

                if (comFolderAttribute == null)
                {
                    comFolderAttribute = new AppModel.Company.ComDocumentAttribute();
                    comFolderAttribute.ComAttributeId = comAttribute.Id;
                    comFolderAttribute.ComDocumentId = comDocument.Id;
                    comFolderAttribute.StringValue = attributeValue;
                    companyDbContext.ComDocumentAttributes.Add(comFolderAttribute);
                }
                else
                {
                    comFolderAttribute.StringValue = attributeValue;
                }
        }

        /// <summary>
        /// Applies a comma-separated list of entity types to one folder. Each known type writes a
        /// fixed group of attributes. A leading '~' switches that group to UpdateAttributeValue,
        /// which keeps one overwritten row per attribute; otherwise AddAttributeValue keeps
        /// distinct values side by side. Unknown tokens match no branch and are skipped. One
        /// SaveChanges after the loop persists every row touched, so an exception in any attribute
        /// step skips it.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList, string folderIdentifierAttributeName)
        {
            // First() throws if the folder's category id has no matching row in
            // ComFolderCategories.
            var comFolderCategory = (from p in companyDbContext.ComFolderCategories.AsNoTracking() where p.Id == comFolder.ComFolderCategoryId select p).First();

            // Example: 'GL-Client,~GL-Licence' adds the client attributes and overwrites the
            // licence attributes. Tokens are not trimmed, so ' GL-Licence' with a leading space
            // matches nothing.
            var entityTypeArray = entityTypeList.Split(',');

            foreach (var entityTypeString in entityTypeArray)
            {
                var entityTypeStringTmp = entityTypeString;
                bool removeIt = entityTypeStringTmp.StartsWith("~");
                if (removeIt)
                {
                    entityTypeStringTmp = entityTypeStringTmp.Substring(1);
                }

                // Client folders also receive ExternalDatabase and the synthesized
                // GL-AssociateUniqueHandle, which is built from GL-AssociateNo or its GL-ClientNo
                // fallback.
                if (entityTypeStringTmp == "GL-Client")
                {
                    if (removeIt)
                    {
                        // In '~' mode every attribute in the group is overwritten with the message
                        // value, which is empty or null when the message lacks it. A missing
                        // associate number still throws through the handle.
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateNo_IDX", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateEmail", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateWorkPhone", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateHomePhone", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateMobilePhone", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateHunterAccreditation", null);
                    }
                    else
                    {
                        // In add mode each listed attribute gains a row for any value not already
                        // stored on the folder.
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "ExternalDatabase", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateNo_IDX", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateEmail", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateWorkPhone", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateHomePhone", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateMobilePhone", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-AssociateHunterAccreditation", null);
                    }
                }

                // Licence, permission, case and event groups follow the same pattern, and each
                // writes its unique handle first. A missing number makes the handle lookup throw
                // before this method's SaveChanges is reached.
                if (entityTypeStringTmp == "GL-Licence")
                {
                    if (removeIt)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceType", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceStatus", null);
                        // Order within a group does not matter, because nothing is saved until the
                        // loop ends.
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceStartDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceStartDateString", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceEndDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceEndDateString", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceType", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceStatus", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceStartDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceEndDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceStartDateString", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-LicenceEndDateString", null);
                    }
                }

                // Permission attributes include both the parsed dates and their raw DateString
                // pass-throughs.
                if (entityTypeStringTmp == "GL-Permission")
                {
                    if (removeIt)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionArea", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionAreaDescription", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionStartDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionEndDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionStartDateString", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionEndDateString", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionArea", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionAreaDescription", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionStartDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionEndDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionStartDateString", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-PermissionEndDateString", null);
                    }
                }

                // Case folders store the raw create and finalise date strings alongside the dates.
                if (entityTypeStringTmp == "GL-Case")
                {
                    if (removeIt)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseStatusDescription", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CasePoliceCaseNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseOtherAgencyNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseOfficer", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseOfficerName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseCreateDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseFinaliseDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseCreateDateString", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseFinaliseDateString", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseStatusDescription", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CasePoliceCaseNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseOtherAgencyNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseOfficer", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseOfficerName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseCreateDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseFinaliseDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseCreateDateString", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-CaseFinaliseDateString", null);
                    }
                }

                // Event attributes follow the same shape as cases, with start and end dates.
                if (entityTypeStringTmp == "GL-Event")
                {
                    if (removeIt)
                    {
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventUniqueHandle", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventNumber", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventTypeDescription", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventGLURegionDescription", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventOfficer", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventOfficerName", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventStartDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventEndDate", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventStartDateString", null);
                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventEndDateString", null);
                    }
                    else
                    {
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventUniqueHandle", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventNumber", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventTypeDescription", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventGLURegionDescription", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventOfficer", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventOfficerName", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventStartDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventEndDate", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventStartDateString", null);
                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, "GL-EventEndDateString", null);
                    }
                }

            }

            // A single save for the whole list, so the rows for all entity types in one call are
            // persisted together.
            companyDbContext.SaveChanges();
        }

        /// <summary>
        /// Resolves one '#'-separated segment to a folder under parentFolder, creating or re-homing
        /// folders as needed, and returns it as the parent for the next segment. A segment starting
        /// with '$' only looks up an existing folder by attribute value. Otherwise the fields are:
        /// 0 a folder name expression, optionally prefixed with '!'; 1 an icon name; 2 an entity
        /// type; 3 an identifier attribute or FOLDER NAME; 4 a sort expression with an optional '^'
        /// or '*'; 5 an entity list for SynchronizeFolder; and 6 and 7 the optional placeholder
        /// name and icon used when a client folder is restructured.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {
            String folderIdentifierAttributeName;

            ComFolder comFolder = null;

            // If first char is "$", the value is an attribute e.g. "$GL-ClientUniqueHandle", we just want to finalize pointing variable comFolder pointing to this attribute.
            //
            if (folderExpression.StartsWith("$"))
            {
                // The lookup passes null for the parent, so the folder is found wherever it sits
                // in the tree. The attribute value is read as required, so a missing value throws
                // here.
                String folderIdentifierAttributeNameTmp = folderExpression.Substring(1);
                String attributeValueTmp = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeNameTmp);
                ComFolder comFolderTmp = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeNameTmp, attributeValueTmp);
                if (comFolderTmp == null)
                {
                    if (folderIdentifierAttributeNameTmp.ToLower() == "$GL-ClientUniqueHandle".ToLower())
                    {
                        throw new Exception("Specified Client Folder does not exist.");
                    }
                    else if (folderIdentifierAttributeNameTmp.ToLower() == "$GL-LicenceUniqueHandle".ToLower())
                    {
                        throw new Exception("Specified License Folder does not exist.");
                    }
                    else if (folderIdentifierAttributeNameTmp.ToLower() == "$GL-PermissionUniqueHandle".ToLower())
                    {
                        throw new Exception("Specified Permission Folder does not exist.");
                    }
                }

                // A null result goes back to SynchronizeFolderHierarchy, which then stops without
                // processing any later segments.
                return comFolderTmp;
            }
            else
            {
                // At this point, we are having a FolderExpression
                //
                var expressionArray = folderExpression.Split('#');
                // Fields 0 to 4 are read unconditionally, so a segment without '$' that has fewer
                // than five '#' parts throws IndexOutOfRangeException, and field 5 is needed
                // whenever SynchronizeFolder runs. Example:
                // 'Name#Green#GL-Case#GL-CaseUniqueHandle#^GL-CaseNumber#GL-Case' has six parts.
                var folderNameExpression = expressionArray[0];

                var folderNamePrefix = "Linked";

                // Use first char "!" to determine if code is a linked or delinked Entity
                // Linked data means the folder is sync'd from external app
                // Delinked data means the folder is populated from this app i.e. through Excel uploads by end-users
                //
                if (folderNameExpression.StartsWith("!"))
                {
                    folderNameExpression = folderNameExpression.Substring(1);
                    folderNamePrefix = "Delinked";
                }

                // The name expression is evaluated with GetAttributeValue_ByName as its resolver
                // and then cleaned, so folder names go through the same cleaning as stored
                // attribute values.
                var folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderNameExpression, GetAttributeValue_ByName);
                
                folderName = CompanyRepository.GetCleanValue(folderName);

                string folderType = expressionArray[1];
                IconsEnum folderTypeIconsEnum;
                // The result of TryParse is ignored. An unknown icon name leaves the enum at its
                // default value rather than failing, and that value is passed on as the folder
                // icon.
                Enum.TryParse(folderType, out folderTypeIconsEnum);

                string folderEntityType = expressionArray[2];

                folderIdentifierAttributeName = expressionArray[3];

                var nodeOrder = expressionArray[4];

                // SortOrder: first char "^" indicates descending numeric sort, first char "*" indicates ascending numeric sort.
                // The order direction is passed on when looking up unmapped folders.

                var orderDirection = 0;

                // Example: '^GL-CaseNumber' gives direction -1 and evaluates 'GL-CaseNumber',
                // '*GL-CaseNumber' gives 1, and no prefix leaves 0. Only one prefix is stripped,
                // and '^' is checked first.
                bool descendingN = nodeOrder.StartsWith("^");
                if (descendingN)
                {
                    orderDirection = -1;
                    nodeOrder = nodeOrder.Substring(1);
                }
                else
                {
                    bool ascendingN = nodeOrder.StartsWith("*");
                    if (ascendingN)
                    {
                        orderDirection = 1;
                        nodeOrder = nodeOrder.Substring(1);
                    }
                }

                // The evaluated sort value is the key that GetUnmappedComFolder receives below,
                // together with the direction.
                var nodeOrderExpression = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, nodeOrder, GetAttributeValue_ByName);
                nodeOrderExpression = CompanyRepository.GetCleanValue(nodeOrderExpression);

                // FOLDER NAME identifies the folder by its evaluated name among the parent's
                // children, instead of by an attribute value.
                if (folderIdentifierAttributeName == "FOLDER NAME")
                {
                    comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, folderIdentifierAttributeName, folderName);
                }
                else
                {
                    // Client folders are searched without a parent restriction, so a client folder
                    // is matched wherever it is currently placed.
                    if (folderEntityType == "GL-Client")
                    {
                        // We need to move a customer folder around so it sits where it belongs in the folder hierarchy.

                        var glClientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);

                        // When the message carries GL-OldClientNo, the client is matched by its
                        // old handle, the identifier name plus 'Old' (for example
                        // GL-AssociateUniqueHandleOld), built from the old number. If that folder
                        // exists, its identifier attribute is rewritten to the current value and
                        // saved at once, so later lookups by the new value find it. If no folder
                        // carries the old handle, comFolder stays null and the unmapped-folder
                        // search below runs.
                        var glOldClientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?GL-OldClientNo");
                        if (!String.IsNullOrWhiteSpace(glOldClientNo))
                        {
                            var tmpFolderIdentifierAttributeName = folderIdentifierAttributeName + "Old";
                            var glAssociateUniqueHandleOld = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, tmpFolderIdentifierAttributeName);
                            comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, glAssociateUniqueHandleOld);
                            if (comFolder != null)
                            {
                                // First() throws if the identifier attribute is not registered.
                                // The folder's row for it is assigned without a null check, so the
                                // matched folder must already carry that attribute.
                                var attributeHandleId = (from p in companyDbContext.ComAttributes where p.Name == folderIdentifierAttributeName select p).First().Id;
                                var tmpAttribute = (from p in companyDbContext.ComFolderAttributes where p.ComFolderId == comFolder.Id && p.ComAttributeId == attributeHandleId select p).FirstOrDefault();
                                tmpAttribute.StringValue = glClientNo;
                                companyDbContext.SaveChanges();
                            }
                        }
                        else
                        {
                            comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, glClientNo);
                        }
                    }
                    else if (folderEntityType == "GL-Case" || folderEntityType == "GL-Event")
                    {
                        // We need to place cases and events at the root of the GL DATABASE.
                        // So, we are doing the search we have always done but not taking parent into consideration.

                        var attributeValue_GlCaseUniqueHandle = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                        // Cases and events are matched by their handle with a null parent, so an
                        // existing case or event folder is reused wherever it sits.
                        comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, attributeValue_GlCaseUniqueHandle);

                    }
                    else
                    {
                        // Normal entity.

                        var tmpValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                        // Any other entity type is matched only among folders under parentFolder,
                        // with the identifier value read as required.
                        comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, folderIdentifierAttributeName, tmpValue);
                    }
                }
                // No folder is mapped to this entity yet, so the code first looks for an unmapped
                // folder keyed on the sort value and direction, and creates a folder only if none
                // is found.
                if (comFolder == null)
                {
                    if (folderEntityType == "GL-Client")
                    {
                        // Clients search below the push folder and pass 2; everything else
                        // searches below the current parent and passes 1. pushFolderId.Value
                        // throws InvalidOperationException when the walk began with a '$' segment
                        // and so has no push folder.
                        comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, nodeOrderExpression, 2, orderDirection);
                    }
                    else
                    {
                        comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, nodeOrderExpression, 1, orderDirection);
                    }


                    // Clients always enter this block, even when a candidate was found, so that a
                    // found client folder can be mapped or restructured. Other types enter only
                    // when nothing was found; when something was found they go to the mapping
                    // branch at the end.
                    if (comFolder == null || folderEntityType == "GL-Client")
                    {
                        if (folderEntityType == "GL-Client")
                        {
                            if (comFolder == null)
                            {
                                // Fallback search: every root folder registered for this windows
                                // folder id and database is tried in list order, and the first
                                // unmapped match is taken.
                                var tmpComExternalApplicationRootFolders = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier).ToList();
                                for (int i = 0; i < tmpComExternalApplicationRootFolders.Count; i++)
                                {
                                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, tmpComExternalApplicationRootFolders[i].ComFolderId, nodeOrderExpression, 2, orderDirection);
                                    if (comFolder != null)
                                    {
                                        break;
                                    }
                                }
                            }


                            if (comFolder == null)
                            {
                                // No candidate was found anywhere, so a fresh client folder is
                                // created under parentFolder, passing 7 and the parsed icon.
                                comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "GL", folderEntityType, 7, (int)folderTypeIconsEnum, folderNamePrefix);
                            }
                            else
                            {
                                // Segments with fewer than seven fields have no placeholder name
                                // in field 6, so the found folder is mapped where it stands
                                // instead of being moved under a new folder.
                                if (expressionArray.Length < 7)
                                {
                                    // we have an old-style expression. 
                                    //
                                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder, folderName, "GL", folderEntityType, folderNamePrefix, true);
                                }
                                else
                                {
                                    // we have found a manually created folder that is handled by a new expression -> we need to pull this manually created folder
                                    // out of where it is and place it under the new path. This path will be created in folder the next block

                                    // 1. Backup the existing folder type
                                    //
                                    var existingFolderToBeMoved = comFolder;
                                    // The category name is read before the folder is remapped, so
                                    // the old folder keeps its former type when it is mapped into
                                    // the placeholder.
                                    var legacyComFolderCategoryName = (from p in companyDbContext.ComFolderCategories where p.Id == existingFolderToBeMoved.ComFolderCategoryId select p).First().Name;

                                    // 2. Move out the now unmapped folder temporarily.
                                    //
                                    var tmpFolder = comFolder;
                                    String tmpOldFolderName = null;
                                    String tmpOldNamePath = null;
                                    String tmpOldIdPath = null;

                                    int idPathLength = 0;
                                    int namePathLength = 0;

                                    if (tmpFolder != null)
                                    {
                                        // Attach makes the context track the folder, so the name
                                        // and path edits below are written by the next
                                        // SaveChanges.
                                        companyDbContext.ComFolders.Attach(tmpFolder);
                                        tmpOldFolderName = tmpFolder.Name;
                                        tmpOldNamePath = tmpFolder.NamePath;
                                        tmpOldIdPath = tmpFolder.IdPath;
                                        // A random GUID replaces the name, which frees the old
                                        // name and name path while the new entity folder is
                                        // created; the original name is put back after the
                                        // mapping.
                                        tmpFolder.Name = Guid.NewGuid().ToString();

                                        var tmpParentFolder = (from p in companyDbContext.ComFolders where p.Id == tmpFolder.ParentFolderId select p).First();

                                        // The lengths are captured before NamePath changes, so
                                        // that descendants can drop exactly the old prefix.
                                        namePathLength = tmpFolder.NamePath.Length;
                                        idPathLength = tmpFolder.IdPath.Length;
                                        tmpFolder.NamePath = tmpParentFolder.NamePath + tmpFolder.Name + "\\";
                                        // Descendants are found by IdPath prefix, which this
                                        // rename leaves unchanged, and each NamePath is rebuilt as
                                        // the new prefix plus its old suffix in one batch update
                                        // run in the database. Example: with old path 'R\Smith\'
                                        // (8 characters), a child at 'R\Smith\Docs\' becomes the
                                        // GUID path followed by 'Docs\'.
                                        companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).Update(x => new AppModel.Company.ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(namePathLength) });
                                        // Saves the renamed folder itself, since the batch update
                                        // above has already run against the database.
                                        companyDbContext.SaveChanges();
                                    }


                                    //3. Populate the root of the branch with the new folder
                                    //
                                    comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "GL", folderEntityType, 7, (int)folderTypeIconsEnum, folderNamePrefix);

                                    // Create a folder as a placeholder for the unclassified children.
                                    //
                                    var nodeOrderUnclasssified = "Gray";
                                    // Field 7, when present, names the placeholder icon; otherwise
                                    // 'Gray' is parsed.
                                    if (expressionArray.Length > 7)
                                    {
                                        nodeOrderUnclasssified = expressionArray[7];
                                    }

                                    IconsEnum folderTypeIconsEnumUnclasssified;
                                    // As with the main icon, an unparsable name leaves the enum at
                                    // its default value.
                                    Enum.TryParse(nodeOrderUnclasssified, out folderTypeIconsEnumUnclasssified);

                                    // The placeholder is named by field 6 and created under the
                                    // new entity folder with category Unclassified, and it
                                    // receives the old folder next.
                                    var comFolderTmp = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, comFolder, expressionArray[6], "GL", "Unclassified", 7, (int)folderTypeIconsEnumUnclasssified, folderNamePrefix);

                                    // Attach the old folder inside the placeholder folder for the unclassified children.

                                    XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, comFolderTmp, existingFolderToBeMoved, existingFolderToBeMoved.Name, "GL", legacyComFolderCategoryName, folderNamePrefix, (tmpFolder != null) ? false : true);

                                    // Restoring mirrors the rename: capture the folder's current
                                    // path lengths, put the saved name back, rebuild NamePath from
                                    // the parent found by ParentFolderId, and batch-update
                                    // descendants so that their paths lose the GUID segment.
                                    if (tmpFolder != null)
                                    {
                                        // Now restore the name and refresh the NamePaths of all children so that folder moves remain functional.

                                        // first for the remaining removed folder.

                                        namePathLength = tmpFolder.NamePath.Length;
                                        idPathLength = tmpFolder.IdPath.Length;

                                        tmpFolder.Name = tmpOldFolderName;
                                        // The parent is looked up again by the folder's current
                                        // ParentFolderId instead of reusing the one from the
                                        // rename step.
                                        var tmpParentFolder = (from p in companyDbContext.ComFolders where p.Id == tmpFolder.ParentFolderId select p).First();
                                        tmpFolder.NamePath = tmpParentFolder.NamePath + tmpFolder.Name + "\\";
                                        companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).Update(x => new AppModel.Company.ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(namePathLength) });
                                        // Persists the restored name and path, after the batch
                                        // update for the descendants has already run.
                                        companyDbContext.SaveChanges();

                                        // And then for audit purposes the custom named path events
                                        //
                                        var systemUser = (from p in companyDbContext.ComUsers where p.UserName == "System" select p).First();
                                        // One audit entry for the moved folder records its old and
                                        // new locations, each as NamePath and IdPath joined by
                                        // '?'. The old pair is the one captured before the GUID
                                        // rename.
                                        AppUow.Company.CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, tmpFolder.Id, null, null, null, 0, null, tmpOldNamePath + '?' + tmpOldIdPath, tmpFolder.ParentFolderId, null, null, null, null, tmpFolder.NamePath + '?' + tmpFolder.IdPath, comFolder.ParentFolderId);
                                        // Every descendant, found again by IdPath prefix, gets its
                                        // own entry. Its old path is rebuilt as the saved old
                                        // folder path plus the descendant's suffix: for example
                                        // 'R\Smith\' plus 'Docs\' gives 'R\Smith\Docs\'.
                                        var modifiedDevicePaths = companyDbContext.ComFolders.Where(x => x.Id != tmpFolder.Id && x.IdPath.StartsWith(tmpFolder.IdPath)).ToList();
                                        // The projection is lazy: entries are built while
                                        // BulkInsert enumerates them, and each is stamped with the
                                        // current UTC time and the FolderLocationChanged activity.
                                        IEnumerable<ComAuditEntry> AuditEntriesQry = modifiedDevicePaths.Select(x =>
                                        {
                                            var tmp = new ComAuditEntry { ActorSid = systemUser.Sid, AuditDateTime = DateTimeOffset.UtcNow, ComActivityTypeId = (long)ComActivityTypesEnum.FolderLocationChanged, AuditObjectFolderId = x.Id, AuditObjectFolderId2 = x.ParentFolderId};
                                            tmp.Description = CompanyRepository.GetDescription(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName, null, null, null, null, null, null, x.Id, null, null, null, 0, null, tmpOldNamePath + x.NamePath.Substring(tmpFolder.NamePath.Length) + '?' + tmpOldIdPath + x.IdPath.Substring(tmpFolder.IdPath.Length), x.ParentFolderId, null, null, null, null, x.NamePath + '?' + x.IdPath);                                        
                                            return tmp;
                                        });
                                        companyDbContext.BulkInsert(AuditEntriesQry);
                                        companyDbContext.SaveChanges();

                                    }
                                }
                            }
                        }
                        else
                        {
                            // A non-client entity with neither a mapped nor an unmapped folder is
                            // created under parentFolder.
                            comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "GL", folderEntityType, 7, (int)folderTypeIconsEnum, folderNamePrefix);
                        }
                    }
                    else
                    {
                        // We got a match on the non-curated bin. We need to map it to the administratively sanctioned GL folder
                        //
                        XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder, folderName, "GL", folderEntityType, folderNamePrefix, true);
                    }

                    // Every newly created or newly mapped folder gets the attributes of the entity
                    // types listed in field 5.
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, expressionArray[5], folderIdentifierAttributeName);
                }
                else
                {
                    // An already-mapped folder is refreshed through UpdateEntityFolder, and its
                    // attributes are rewritten only when that call returns true.
                    if (XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder, folderName))
                    {
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, expressionArray[5], folderIdentifierAttributeName);
                    }
                }
            }

            // Returned as the parent for the next segment of SynchronizeFolderHierarchy.
            return comFolder;
        }

        /// <summary>
        /// Walks a backslash-separated folder expression from the registered root down to the
        /// entity folder. Unless the first segment starts with '$', it selects the root (push)
        /// folder for this database and, for types other than cases and events, a one-letter
        /// placeholder folder. Each segment containing '#' then goes through ProcessExpression with
        /// the previous folder as its parent. A later segment without '#' is an entity list applied
        /// to the current folder. Example: 'A#…\B#…\~GL-Licence' finds or creates A, then B, then
        /// overwrites the licence attributes of B.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression, string entityType)
        {
            ComFolder comFolder = null;
            ComFolder pushFolder = null;

            // Expression pattern
            // FolderName/FolderName/FolderName#node#order
            // Where node e.g. GL-Case and order e.g. GL-CaseNumber


            // Split the folder path expression into its component parts, delimited by "\"
            //
            var expressionArr = expression.Split('\\');

            // comFolder carries the current parent from one iteration to the next; pushFolder is
            // set only on the first segment and is passed to every ProcessExpression call.
            for (int i = 0; i < expressionArr.Length; i++)
            {
                String folderNameExpression = expressionArr[i];

                if (i == 0)
                {
                    // Decipher the first expression and create the common root folders
                    //
                    if (!folderNameExpression.StartsWith("$"))
                    {
                        String tmp = null;

                        // For cases and events, the naming convention feature for the type
                        // supplies an expression that is evaluated over the attribute table to
                        // choose a sub-qualified root. Other types leave tmp null and go straight
                        // to the unsubsetted root.
                        if (entityType.ToLower() == "GL-Case".ToLower())
                        {
                            tmp = "GlCaseNamingConvention";
                        }
                        else if (entityType.ToLower() == "GL-Event".ToLower())
                        {
                            tmp = "GlEventNamingConvention";
                        }

                        AppModel.Company.ComExternalApplicationRootFolder comExternalApplicationRootFolder = null;

                        String subQualifier = null;
                        if (tmp != null)
                        {
                            // Get naming convention

                            var fetureExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Name == tmp select p).First().LocationExpression;
                            // The feature row is found here by name and its LocationExpression
                            // column is used, whereas ProcessXmlChunk reads a feature's
                            // StringValue by id. First() throws if the named row is missing.
                            subQualifier = XmlHelper.EvaluateExpression(fetureExpression, attributeTable);

                            // Subsetted

                            if(!String.IsNullOrEmpty(subQualifier))
                            {
                                // A root folder registered with this sub-qualifier, windows folder
                                // id and database takes precedence; an empty sub-qualifier skips
                                // this search.
                                comExternalApplicationRootFolder = (from p in companyDbContext.ComExternalApplicationRootFolders.AsNoTracking() where p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == subQualifier && p.DatabaseQualifier == databaseQualifier select p).FirstOrDefault();
                            }
                        }

                        // Unsubsetted

                        if (comExternalApplicationRootFolder == null) comExternalApplicationRootFolder = (from p in companyDbContext.ComExternalApplicationRootFolders.AsNoTracking() where p.ComExternalApplicationWindowsFolderId == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == null && p.DatabaseQualifier == databaseQualifier select p).FirstOrDefault();

                        // since we have a value ffom the first expression, there must be a corresponding folder in the database register. If not, the installation is faulty. This should never happen.
                        //
                        if (comExternalApplicationRootFolder == null)
                        {
                            throw new Exception("Unknown External Database: " + databaseQualifier);
                        }

                        // The root folder must still be live: the join with ComFoldersLive leaves
                        // out folders absent from that set, and a missing root throws.
                        pushFolder = (from x in companyDbContext.ComFolders.AsNoTracking()
                                      join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                         where x.Id == comExternalApplicationRootFolder.ComFolderId
                                      select x).FirstOrDefault();

                        if (pushFolder == null)
                        {
                            throw new Exception("ExternalApplicationRootFolder missing.");
                        }
                        // The root becomes the starting parent and may be replaced by the letter
                        // placeholder below.
                        comFolder = pushFolder;

                        // Check if we are dealing with customer data and insert an alphabetic sublevel placeholder folder
                        // named with the first letter of the folder name.
                        // 
                        var tmpExpressionArray = folderNameExpression.Split('#');
                        var tmpExpression = tmpExpressionArray[0];
                        // Only field 0 of the first segment is evaluated here, to get the name
                        // whose first character picks the placeholder. The same segment is
                        // processed again by ProcessExpression further down.
                        var folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, tmpExpression, GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        // Example: a client folder named 'Smith' is placed under placeholder 'S'
                        // below the root, which is created if missing with category Unclassified,
                        // argument 8, a green icon and prefix NotApplicable. An empty evaluated
                        // name makes Substring throw.
                        if (entityType != "GL-Case" && entityType != "GL-Event")
                        {
                            var tmpComFolder = (from x in companyDbContext.ComFolders.AsNoTracking()
                                                join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                                where x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1)
                                                select x).FirstOrDefault();

                            if (tmpComFolder != null)
                            {
                                // Found the placeholder folder
                                comFolder = tmpComFolder;
                            }
                            else
                            {
                                // Not found, need to create it
                                //

                                comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, comFolder, folderName.Substring(0, 1), null, "Unclassified", 8, (int) IconsEnum.Green, "NotApplicable");
                            }
                        }
                    }
                }
                else
                {
                    // Segments after the first that contain no '#' are entity lists such as
                    // 'GL-Client,~GL-Licence'. They are applied to the folder built so far and do
                    // not change comFolder.
                    if (folderNameExpression.IndexOf("#") == -1)
                    {
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, folderNameExpression, null);
                        continue;
                    }
                }

                // The first segment also reaches here. A '$' segment resolves an existing folder
                // regardless of parent, and any other segment is placed under the root or letter
                // folder.
                comFolder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, folderNameExpression, pushFolder?.Id);
                // A null folder ends the walk quietly, and the remaining segments are not
                // processed.
                if (comFolder == null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Entry point for one message. It parses XmlChunk into a DataSet, whose application,
        /// entity and attribute tables come from the matching XML elements, validates the headers,
        /// and dispatches on the type in the first entity row. Only the action CreatedOrModified
        /// does anything; any other action, or an unknown type, returns without changes. Each
        /// handled type reads its folder expression from a GL feature row by id, and an empty
        /// expression skips processing.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            var sr = new StringReader(xmlChunkModel.XmlChunk);
            var theDataset = new DataSet();
            // ReadXml infers a schema from the XML, so each element name becomes a table and its
            // attributes or simple child values become columns; a table that is looked up by name
            // is null when its element is absent.
            theDataset.ReadXml(sr);
            var applicationTable = theDataset.Tables["application"];
            var entityTable = theDataset.Tables["entity"];
            var attributeTable = theDataset.Tables["attribute"];

            // The qualifier is resolved before entity validation, so a disabled or unknown GL
            // application fails even when the entity data is malformed.
            var databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            if (entityTable == null)
            {
                throw new Exception("Missing Entity Tag.");
            }
            // Only the first entity row is read, and both its type and action are required.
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


            if (entityType == "GL-PermissionDocument")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // First() throws if the feature row is missing, and its StringValue is the
                    // expression passed on.
                    var folderExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Id == (long)ComExternalApplicationFeaturesEnum.GlImportPermissionDocument select p).First().StringValue;
                    if (!String.IsNullOrEmpty(folderExpression))
                    {
                        // Permission documents go to InsertFile instead of the folder hierarchy
                        // walk.
                        InsertFile(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderExpression);
                    }
                }
            }

            if (entityType == "GL-Client")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // Each entity type has its own feature id. The checks are separate ifs, but
                    // the type strings are distinct, so at most one branch runs.
                    var folderExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Id == (long)ComExternalApplicationFeaturesEnum.GlClientNamingConvention select p).First().StringValue;
                    if (!String.IsNullOrEmpty(folderExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderExpression, entityType);
                    }
                }
            }

            if (entityType == "GL-Licence")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // The licence expression comes from the GlImportLicenceLocation feature, so
                    // licence folders are placed without a sub-qualified root lookup.
                    var folderExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Id == (long)ComExternalApplicationFeaturesEnum.GlImportLicenceLocation select p).First().StringValue;
                    if (!String.IsNullOrEmpty(folderExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderExpression, entityType);
                    }
                }
            }

            if (entityType == "GL-Permission")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // Permission folders use the GlImportPermissionLocation feature in the same
                    // way.
                    var folderExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Id == (long)ComExternalApplicationFeaturesEnum.GlImportPermissionLocation select p).First().StringValue;
                    if (!String.IsNullOrEmpty(folderExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderExpression, entityType);
                    }
                }
            }

            if (entityType == "GL-Case")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // The case expression comes from the feature chosen by id here, while the
                    // hierarchy walk separately looks up a feature named GlCaseNamingConvention
                    // for its LocationExpression.
                    var folderExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Id == (long)ComExternalApplicationFeaturesEnum.GlCaseNamingConvention select p).First().StringValue;
                    if (!String.IsNullOrEmpty(folderExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderExpression, entityType);
                    }
                }
            }

            if (entityType == "GL-Event")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // Events are handled like cases, with the GlEventNamingConvention feature
                    // supplying the expression.
                    var folderExpression = (from p in companyDbContext.ComExternalApplicationFeatures where p.ComExternalApplicationCd == "GL" && p.Id == (long)ComExternalApplicationFeaturesEnum.GlEventNamingConvention select p).First().StringValue;
                    if (!String.IsNullOrEmpty(folderExpression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderExpression, entityType);
                    }
                } 
            }
        }
    }
}
