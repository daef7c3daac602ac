/*
 * Turns an XML chunk posted for the external application coded "BA" into folders and attribute
 * values in the company database. ProcessXmlChunk parses the chunk into application, entity and
 * attribute tables, checks the application, and picks a configured expression for the entity type.
 * For folder entities, SynchronizeFolderHierarchy walks the expression's '\'-separated segments:
 * it picks a root folder and a first-letter group folder, then calls ProcessExpression once per
 * segment to find, adopt, move or create a folder, which SynchronizeFolder then gives attributes
 * through UpdateAttributeValue or AddAttributeValue. Every value is read through
 * GetAttributeValue_ByName, which filters the shared attribute table's DefaultView. One DbContext
 * is passed through all calls, and SaveChanges runs at several points during processing rather
 * than once at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using Z.EntityFramework.Plus;


namespace AppApi.Helpers.PostDataHelpers
{
    public static partial class BaHelper
    {
        /// <summary>
        /// Requires at least one row in the application table, with a database value, and an
        /// enabled "BA" external application. Any other state throws an exception.
        /// </summary>
        public static string GetDatabaseQualifier(DataTable applicationTable, CompanyDbContext companyDbContext)
        {
            // Content of 'application' datatable:
            // <application>
            // <database>...</database>
            // </application>

            if (applicationTable.Rows[0].IsNull("database"))
                throw new Exception("Missing value of Application Database.");

            // Only the first application row is read, and any later rows are ignored. The value is
            // taken before the external application checks, but it is returned only if both of
            // those checks pass.
            string databaseQualifier = applicationTable.Rows[0]["database"].ToString();

            // The row is looked up by the code "BA" and only read, so it is not tracked. If
            // several rows share the code, FirstOrDefault returns one of them with no defined
            // order.
            ComExternalApplication externalApplication = companyDbContext.ComExternalApplications.AsNoTracking().FirstOrDefault(p => p.Cd == "BA");
            // A missing row and a disabled row throw different messages, so the log shows which of
            // the two cases stopped the chunk.
            if (externalApplication == null)
                throw new Exception("Unknown Application Id: BA");

            if (!externalApplication.IsEnabled)
                throw new Exception("Support for Application: BA is not enabled.");

            // The qualifier is returned unchanged, with no trimming or cleaning. Callers compare
            // it directly with ComExternalApplicationRootFolders.DatabaseQualifier.
            return databaseQualifier;
        }

        /// <summary>
        /// A leading "?" makes the attribute optional, so that a missing or empty value returns ""
        /// instead of throwing. The BA-* names handled first are derived from other attributes and
        /// ignore the "?", so they throw whenever their source value is missing.
        /// </summary>
        public static string GetAttributeValue_ByName(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string attributeName)
        {
            // attributeName starting with the '?' char are optional

            bool optional = attributeName.StartsWith("?");
            // The '?' is removed before any name is compared, so "?ExternalDatabase" and
            // "ExternalDatabase" reach the same branch. The optional flag only affects the generic
            // table lookup at the end.
            if (optional)
                attributeName = attributeName.Substring(1);


            // ExternalDatabase always comes from the qualifier passed in, never from the attribute
            // table. This branch skips the optional check, so it returns whatever the caller
            // supplied.
            if (attributeName == "ExternalDatabase")
            {
                return databaseQualifier; // the 'attribute' table does not return this entity
            }
            else if (attributeName == "BA-ClientUniqueHandle")
            {
                // The recursive call has no '?', so a missing or empty BA-ClientNo throws from the
                // generic lookup even when the outer request was optional.
                string clientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-ClientNo");
                if (string.IsNullOrEmpty(clientNo))
                    throw new Exception("Missing value for BA-ClientUniqueHandle.");

                // Handle format: client number, then "-VELTEVIK-", then the windows folder id, then the
                // database qualifier. For example, client 123 in folder 5 with qualifier DB1 gives
                // "123-VELTEVIK-5-DB1".
                string value = clientNo + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                // The windows folder id comes from the chunk model, not from the attribute table.
                // The same client number therefore gives different handles for different windows
                // folders or database qualifiers.
                return value;
            }
            else if (attributeName == "BA-ClientUniqueHandleOld")
            {
                // Built the same way as the current handle, but from BA-OldClientNo. When the
                // identifier attribute is BA-ClientUniqueHandle, ProcessExpression requests this
                // name by appending "Old", so it can find a folder stored under a client's
                // previous number.
                string oldClientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-OldClientNo");
                if (string.IsNullOrEmpty(oldClientNo))
                    throw new Exception("Missing value for BA-ClientUniqueHandleOld.");

                string value = oldClientNo + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return value;
            }
            else if (attributeName == "BA-SubAgentUniqueHandle")
            {
                // Sub-agents reuse BA-ClientNo. A sub-agent and a client with the same number,
                // windows folder and qualifier therefore get identical handle strings.
                string clientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-ClientNo");
                if (string.IsNullOrEmpty(clientNo))
                    throw new Exception("Missing value for BA-SubAgentUniqueHandle.");

                string value = clientNo + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return value;
            }
            else if (attributeName == "BA-SubAgentUniqueHandleOld")
            {
                // Sub-agent counterpart of BA-ClientUniqueHandleOld. It is also derived from
                // BA-OldClientNo, so renumbering works the same way for both object types.
                string oldClientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-OldClientNo");
                if (string.IsNullOrEmpty(oldClientNo))
                    throw new Exception("Missing value for BA-SubAgentUniqueHandleOld.");

                string value = oldClientNo + "-VELTEVIK-" + xmlChunkModel.ComExternalApplicationWindowsFolderId.ToString() + "-" + databaseQualifier;
                return value;
            }
            else if (attributeName == "BA-SubAgentNo")
            {
                // BA-SubAgentNo is an alias that returns BA-ClientNo unchanged. A missing client
                // number makes the inner call throw.
                string clientNo = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-ClientNo");
                if (string.IsNullOrEmpty(clientNo))
                    throw new Exception("Missing value for BA-SubAgentNo.");

                string value = clientNo;
                return value;
            }
            else if (attributeName == "BA-SubAgentName")
            {
                // BA-SubAgentName is an alias for BA-ClientName and ignores '?', just like the
                // other derived names.
                string clientName = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-ClientName");
                if (string.IsNullOrEmpty(clientName))
                    throw new Exception("Missing value for BA-SubAgentName.");

                string value = clientName;
                return value;
            }
            else if (attributeName == "BA-SubAgentNo_IDX")
            {
                // BA-SubAgentNo_IDX is an alias for BA-ClientNo_IDX. The inner call has no '?', so
                // an absent value throws there.
                string clientNo_IDX = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-ClientNo_IDX");
                if (string.IsNullOrEmpty(clientNo_IDX))
                    throw new Exception("Missing value for BA-SubAgentNo_IDX.");

                string value = clientNo_IDX;
                return value;
            }


            // The rest of the code below is generic...
            
            string attributeValue = null;
            // Single quotes are doubled so that the name forms a valid DataView filter literal.
            attributeTable.DefaultView.RowFilter = "id = '" + attributeName.Replace("'", "''") + "'";
            // Setting RowFilter changes the DefaultView shared by every user of attributeTable,
            // and the filter from the last lookup stays in place after this method returns. If
            // several rows have the same id, only the first row in view order is used.
            if (attributeTable.DefaultView.Count > 0)
            {
                // Convert.ToString turns a DBNull cell into an empty string. A null value is
                // therefore handled the same way as a missing row.
                string value = Convert.ToString(attributeTable.DefaultView[0]["value"]);
                if (string.IsNullOrEmpty(value))
                    attributeValue = ""; // to override the SQL defintion 'Not Null'
                else
                    attributeValue = value;
            }
            else
            {
                attributeValue = ""; // to override the SQL defintion 'Not Null'
            }
            
            // Optional names return "" at this point, while required names throw. Any caller that
            // passes '?' must accept an empty result.
            if (!optional)
            {
                if (string.IsNullOrEmpty(attributeValue))
                    throw new Exception(string.Format("Missing value for {0}", attributeName));
            }
           

            // For example, a required "BA-ClaimNumber" with value "C77" returns "C77". A missing
            // "BA-ClaimNumber" throws "Missing value for BA-ClaimNumber", and "?BA-ClaimNumber"
            // returns "".
            return attributeValue;
        }

        /// <summary>
        /// Returns only live folders, by joining with ComFoldersLive, whose name under the parent
        /// matches exactly.
        /// </summary>
        public static ComFolder GetChildComFolder(CompanyDbContext companyDbContext, long parentFolderId, string attributeValue)
        {
            // The join with ComFoldersLive only filters the folders. The name equality is done by
            // the database, so whether case matters depends on its collation. FirstOrDefault
            // returns null when no live child has that name.
            var t = (from x in companyDbContext.ComFolders.AsNoTracking().Where(p => p.ParentFolderId == parentFolderId && p.Name == attributeValue)
                     join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                     select x).FirstOrDefault();


            // The folder is loaded without tracking. A caller that changes it must attach it
            // before saving.
            return t;
        }

        /// <summary>
        /// Upsert of a single value per folder and attribute. The value is optional, so it may be
        /// stored as "".
        /// </summary>
        public static void UpdateAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            // First throws if no ComAttributes row has this name. SynchronizeFolder only calls
            // this for names it has already found in ComAttributes.
            ComAttribute comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            // This query is tracked, so a new StringValue set on an existing row is written at the
            // next SaveChanges. If several rows exist for the pair, only the first one returned is
            // changed.
            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

            string attributeValue = "";
            // Because of the '?', plain attributes may be empty. The derived BA-* names still
            // throw when their source value is missing.
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);

            // New rows are only added to the context and are not saved here. The caller's
            // SaveChanges writes them together with the other attributes.
            if (comFolderAttribute == null)
            {
                comFolderAttribute = new ComFolderAttribute();
                comFolderAttribute.ComAttributeId = comAttribute.Id;
                comFolderAttribute.ComFolderId = comFolder.Id;
                // GetCleanValue is applied on both branches, so the stored text matches the
                // cleaned value that SynchronizeFolder compares against.
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
                companyDbContext.ComFolderAttributes.Add(comFolderAttribute);
            }
            else
            {
                comFolderAttribute.StringValue = CompanyRepository.GetCleanValue(attributeValue);
            }
        }
        /// <summary>
        /// Unlike UpdateAttributeValue, which overwrites the single row, this keeps one row per
        /// distinct value. A folder can therefore collect several values for one attribute over
        /// time.
        /// </summary>
        public static void AddAttributeValue(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string attributeName, string folderIdentifierAttributeName)
        {
            // First throws when the attribute definition is missing, so the name must exist in
            // ComAttributes.
            ComAttribute comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            string attributeValue = "";
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            // The value is cleaned before the lookup below, so the equality match uses exactly the
            // text that would be stored.
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);
            // A match also requires an equal value. A different value therefore adds a second row
            // rather than replacing the first.
            ComFolderAttribute comFolderAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

            // No row with this exact value exists, so one is added to the context. It is written
            // at the caller's SaveChanges.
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
                // A matched row already holds this value, so this assignment does not change what
                // is stored.
                comFolderAttribute.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// Same add-if-absent rule as AddAttributeValue, applied to document attribute rows keyed
        /// by document id instead of folder id.
        /// </summary>
        public static void AddAttributeValueDocument(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComDocument comDocument, string attributeName, string folderIdentifierAttributeName)
        {
            // First throws if the attribute definition is missing, just like the folder variant.
            ComAttribute comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == attributeName);
            string attributeValue = "";
            attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
            attributeValue = CompanyRepository.GetCleanValue(attributeValue);
            // The query is tracked, and the StringValue != null condition keeps null rows from
            // matching. An existing row with the same cleaned value prevents a duplicate.
            ComDocumentAttribute comDocumentAttribute = companyDbContext.ComDocumentAttributes.FirstOrDefault(p => p.ComDocumentId == comDocument.Id && p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

            if (comDocumentAttribute == null)
            {
                comDocumentAttribute = new ComDocumentAttribute();
                comDocumentAttribute.ComAttributeId = comAttribute.Id;
                comDocumentAttribute.ComDocumentId = comDocument.Id;
                comDocumentAttribute.StringValue = attributeValue;
                // Added but not saved here. Some later SaveChanges on the same context must write
                // it.
                companyDbContext.ComDocumentAttributes.Add(comDocumentAttribute);
            }
            else
            {
                comDocumentAttribute.StringValue = attributeValue;
            }
        }

        /// <summary>
        /// entityTypeList is a comma-separated list. A leading "~" on an entry selects
        /// UpdateAttributeValue, which overwrites one value per attribute; without it,
        /// AddAttributeValue inserts a new row unless an identical value already exists.
        /// SaveChanges runs only if some attribute was written.
        /// </summary>
        public static void SynchronizeFolder(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder comFolder, string entityTypeList, string folderIdentifierAttributeName)
        {
            // changed collects across all entities in the list whether any attribute write was
            // queued. One SaveChanges at the end then covers all of them.
            bool changed = false;

            // Entries are not trimmed. "BA-Client, BA-Claim" gives a second entry " BA-Claim",
            // which matches no branch below and is skipped without error.
            string[] list = entityTypeList.Split(',');

            for (int i = 0; i < list.Length; i++)
            {
                string entityType = list[i];

                // '~' applies to each entry separately. For example, "~BA-Client,BA-Claim"
                // overwrites client attributes in place, while claim attributes go through the add
                // path.
                bool combined = entityType.StartsWith("~");
                if (combined)
                    entityType = entityType.Substring(1);

                // Every entity block below follows the same steps: resolve the attribute ids, read
                // the folder's current values, and write only the attributes whose stored value is
                // missing, empty or different from the cleaned incoming value. The blocks use
                // separate ifs rather than else-if, but an entry can match only one of them.
                if (entityType == "BA-Client")
                {
                    // ExternalDatabase stores the database qualifier on the folder itself.
                    // BA-ClientExecutive is the value SynchronizeFolderHierarchy uses to pick the
                    // client's root folder.
                    List<string> attributeNames = new List<string>()
                    {
                        "ExternalDatabase",
                        "BA-ClientUniqueHandle",
                        "BA-ClientNo_IDX",
                        "BA-ClientName",
                        "BA-ClientExecutive"
                    };

                    // Upper-casing both sides makes the ComAttributes match ignore case regardless
                    // of the database collation.
                    List<string> upperAttributeNames = attributeNames.Select(name => name.ToUpper()).ToList();

                    // Attribute names are matched case-insensitively. Names that are missing from
                    // ComAttributes are skipped silently by the TryGetValue checks below.
                    var tmpAttributes = companyDbContext.ComAttributes.AsNoTracking().Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                        .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

                    // These are the ids of the attributes that exist. If the list is empty, the
                    // folder query below returns no rows, and the loops skip every name at
                    // TryGetValue.
                    List<long> comAttributeIds = tmpAttributes.Values.ToList();

                    // Rows are grouped per attribute first, because AddAttributeValue can leave a
                    // folder with two rows for the same attribute.
                    var attributesFromDb = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolder.Id && comAttributeIds.Contains(p.ComAttributeId))
                        .ToList().GroupBy(p => p.ComAttributeId).ToDictionary(g => g.Key, g => g.First().StringValue);

                    // Combined mode: every write goes through UpdateAttributeValue, so each
                    // attribute keeps a single row.
                    if (combined)
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            // Names without a ComAttributes row are skipped here. This is what
                            // keeps First in UpdateAttributeValue from throwing for them.
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string stringValueFromDb;
                                // If there are no stored rows, or none for this attribute, the
                                // else branch writes the value.
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    // A stored null or empty value is always rewritten, even when
                                    // the incoming value is empty too. In that case changed is
                                    // still set and SaveChanges runs.
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        // The value is compared after GetCleanValue, the same
                                        // cleaning UpdateAttributeValue applies before storing, so
                                        // an unchanged value does not cause a write.
                                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);
                                        // For example, if the stored value is "A1" and the cleaned
                                        // incoming value is "A2", they differ and the existing row
                                        // is overwritten with "A2". Equal strings leave the row
                                        // alone.
                                        if (stringValueFromDb != cleanAttributeValue)
                                        {
                                            changed = true;
                                            UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    // The folder has no row yet for this attribute, so
                                    // UpdateAttributeValue creates one.
                                    changed = true;
                                    UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Add mode: a differing value is stored as an extra row. The comparison
                        // above only sees the first stored row of each attribute, so a folder can
                        // end up holding several values for one attribute.
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);

                                string stringValueFromDb;
                                // Same decision as in the combined branch. A missing, empty or
                                // different first stored value leads to AddAttributeValue, which
                                // adds a row only if no row already has the cleaned value.
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue2 = CompanyRepository.GetCleanValue(attributeValue2);
                                        // The incoming value is compared with the first grouped
                                        // row only. If another row already holds the incoming
                                        // value, AddAttributeValue finds it and adds nothing.
                                        if (stringValueFromDb != cleanAttributeValue2)
                                        {
                                            changed = true;
                                            AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    // The folder has no row for this attribute yet, so
                                    // AddAttributeValue always adds one here.
                                    AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                }


               // Sub-agent block with the same steps as BA-Client. BA-SubAgentUniqueHandle,
               // BA-SubAgentNo_IDX and BA-SubAgentName are derived from client attributes, so they
               // throw when BA-ClientNo, BA-ClientNo_IDX or BA-ClientName is missing, even with
               // '?'.
               if (entityType == "BA-SubAgent")
                {
                    // Unlike the client list, this list has no executive attribute, so no
                    // executive value is written to sub-agent folders.
                    List<string> attributeNames = new List<string>()
                    {
                        "ExternalDatabase",
                        "BA-SubAgentUniqueHandle",
                        "BA-SubAgentNo_IDX",
                        "BA-SubAgentName",
                    };

                    List<string> upperAttributeNames = attributeNames.Select(name => name.ToUpper()).ToList();

                    // Only the names in this list are resolved. A sub-agent name missing from
                    // ComAttributes is skipped without error.
                    var tmpAttributes = companyDbContext.ComAttributes.AsNoTracking().Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                        .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

                    List<long> comAttributeIds = tmpAttributes.Values.ToList();

                    var attributesFromDb = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolder.Id && comAttributeIds.Contains(p.ComAttributeId))
                        .ToList().GroupBy(p => p.ComAttributeId).ToDictionary(g => g.Key, g => g.First().StringValue);

                    // The '~' prefix on "BA-SubAgent" selects single-row overwrites through
                    // UpdateAttributeValue.
                    if (combined)
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        // This call throws for the derived sub-agent names when
                                        // their client source is missing, and that stops the whole
                                        // synchronisation before SaveChanges.
                                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);
                                        if (stringValueFromDb != cleanAttributeValue)
                                        {
                                            changed = true;
                                            UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                // The derived names are read before the stored-value check, so a
                                // missing client source throws here even when the folder already
                                // holds a value.
                                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);

                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue2 = CompanyRepository.GetCleanValue(attributeValue2);
                                        if (stringValueFromDb != cleanAttributeValue2)
                                        {
                                            changed = true;
                                            AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                }


                // Claim block with a single attribute. BA-ClaimNumber goes through the generic
                // lookup, so with '?' a missing number is compared and stored as "".
                if (entityType == "BA-Claim")
                {
                    List<string> attributeNames = new List<string>()
                    {
                        "BA-ClaimNumber",
                    };

                    List<string> upperAttributeNames = attributeNames.Select(name => name.ToUpper()).ToList();

                    var tmpAttributes = companyDbContext.ComAttributes.AsNoTracking().Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                        .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

                    List<long> comAttributeIds = tmpAttributes.Values.ToList();

                    // For a folder that already has claim rows, grouping picks the first row
                    // returned for BA-ClaimNumber as the value to compare.
                    var attributesFromDb = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolder.Id && comAttributeIds.Contains(p.ComAttributeId))
                        .ToList().GroupBy(p => p.ComAttributeId).ToDictionary(g => g.Key, g => g.First().StringValue);


                    if (combined)
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);
                                        if (stringValueFromDb != cleanAttributeValue)
                                        {
                                            changed = true;
                                            UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    // First claim number for this folder: a row is created through
                                    // UpdateAttributeValue.
                                    UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                // In add mode, a new claim number on a folder that already has one
                                // is added next to it rather than replacing it.
                                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);

                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue2 = CompanyRepository.GetCleanValue(attributeValue2);
                                        if (stringValueFromDb != cleanAttributeValue2)
                                        {
                                            changed = true;
                                            AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                }


                // Policy-class block. Both the class and its code are written with the same
                // comparison rules as the other entities.
                if (entityType == "BA-PolicyClass")
                {
                    List<string> attributeNames = new List<string>()
                    {
                        "BA-PolicyClass",
                        "BA-PolicyClassCode",
                    };

                    List<string> upperAttributeNames = attributeNames.Select(name => name.ToUpper()).ToList();

                    var tmpAttributes = companyDbContext.ComAttributes.AsNoTracking().Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                        .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

                    List<long> comAttributeIds = tmpAttributes.Values.ToList();

                    // One query reads the stored rows for both policy-class attributes, grouped by
                    // attribute id.
                    var attributesFromDb = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolder.Id && comAttributeIds.Contains(p.ComAttributeId))
                        .ToList().GroupBy(p => p.ComAttributeId).ToDictionary(g => g.Key, g => g.First().StringValue);


                    if (combined)
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);
                                        if (stringValueFromDb != cleanAttributeValue)
                                        {
                                            changed = true;
                                            UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                // Each of the two names is read and compared separately, so only
                                // the one that differs is written.
                                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);

                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue2 = CompanyRepository.GetCleanValue(attributeValue2);
                                        if (stringValueFromDb != cleanAttributeValue2)
                                        {
                                            changed = true;
                                            AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                }

                // Policy block. Unlike the other blocks, it checks the policy number before
                // touching any attributes.
                if (entityType == "BA-Policy")
                {
                    // Read without '?', so a missing BA-PolicyNumber throws before the TBA test
                    // and before any policy attribute is written.
                    string policyNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "BA-PolicyNumber");
                    // A "to be arranged" policy number stops the whole synchronisation: entity
                    // types later in the list are skipped, and pending changes are saved first.
                    if( policyNumber.ToLower() == "t/b/a" || policyNumber.ToLower() == "tba" )    // to be arranged
                    {
                        companyDbContext.SaveChanges();
                        // Returning here skips the changed check at the end, which is why
                        // SaveChanges is called just before. Entries after BA-Policy in the list
                        // are never processed.
                        return;
                    }

                    // The only policy attribute stored is the number itself. Any other values from
                    // the chunk are not written by this block.
                    List<string> attributeNames = new List<string>()
                    {
                        "BA-PolicyNumber",
                    };

                    List<string> upperAttributeNames = attributeNames.Select(name => name.ToUpper()).ToList();

                    var tmpAttributes = companyDbContext.ComAttributes.AsNoTracking().Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                        .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

                    List<long> comAttributeIds = tmpAttributes.Values.ToList();

                    // Stored policy-number rows for this folder, grouped by attribute id. If there
                    // are several, the first one is used for the comparison.
                    var attributesFromDb = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolder.Id && comAttributeIds.Contains(p.ComAttributeId))
                        .ToList().GroupBy(p => p.ComAttributeId).ToDictionary(g => g.Key, g => g.First().StringValue);


                    if (combined)
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);
                                        if (stringValueFromDb != cleanAttributeValue)
                                        {
                                            changed = true;
                                            UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    // First policy number for this folder: UpdateAttributeValue
                                    // adds the row.
                                    UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);

                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue2 = CompanyRepository.GetCleanValue(attributeValue2);
                                        if (stringValueFromDb != cleanAttributeValue2)
                                        {
                                            changed = true;
                                            AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    // In add mode, a different policy number adds a second row on
                                    // the same folder.
                                    AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                }

                // Memo block. It has the same single-attribute shape as the claim block, keyed on
                // BA-MemoNumber.
                if (entityType == "BA-Memo")
                {
                    List<string> attributeNames = new List<string>()
                    {
                        "BA-MemoNumber",
                    };

                    List<string> upperAttributeNames = attributeNames.Select(name => name.ToUpper()).ToList();

                    var tmpAttributes = companyDbContext.ComAttributes.AsNoTracking().Where(p => upperAttributeNames.Contains(p.Name.ToUpper()))
                        .ToDictionary(p => p.Name.ToUpper(), p => p.Id);

                    List<long> comAttributeIds = tmpAttributes.Values.ToList();

                    // Stored memo-number rows for this folder, grouped by attribute id.
                    var attributesFromDb = companyDbContext.ComFolderAttributes.AsNoTracking().Where(p => p.ComFolderId == comFolder.Id && comAttributeIds.Contains(p.ComAttributeId))
                        .ToList().GroupBy(p => p.ComAttributeId).ToDictionary(g => g.Key, g => g.First().StringValue);


                    if (combined)
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);
                                        if (stringValueFromDb != cleanAttributeValue)
                                        {
                                            changed = true;
                                            UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    // No memo number stored yet, so one row is created.
                                    UpdateAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var attributeName in attributeNames)
                        {
                            long comAttributeId;
                            if (tmpAttributes.TryGetValue(attributeName.ToUpper(), out comAttributeId))
                            {
                                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                string cleanAttributeValue = CompanyRepository.GetCleanValue(attributeValue);

                                string stringValueFromDb;
                                if (attributesFromDb.Count() > 0 && attributesFromDb.TryGetValue(comAttributeId, out stringValueFromDb))
                                {
                                    if (string.IsNullOrEmpty(stringValueFromDb))
                                    {
                                        changed = true;
                                        AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                    }
                                    else
                                    {
                                        string attributeValue2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?" + attributeName);
                                        string cleanAttributeValue2 = CompanyRepository.GetCleanValue(attributeValue2);
                                        if (stringValueFromDb != cleanAttributeValue2)
                                        {
                                            changed = true;
                                            AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                        }
                                    }
                                }
                                else
                                {
                                    changed = true;
                                    // Add mode: a new memo number adds a row, and an existing
                                    // identical one is left untouched.
                                    AddAttributeValue(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, attributeName, null);
                                }
                            }
                        }
                    }
                }
            }

            // A single save covers all the entity types in the list. It is skipped when nothing
            // was queued, which avoids an empty round trip.
            if( changed )
                companyDbContext.SaveChanges();
        }

        /// <summary>
        /// Resolves one '#' segment to a folder under parentFolder. It finds the folder by
        /// identifier, or else adopts an unmapped folder, or else creates one, and then
        /// synchronises the folder's attributes. The return value becomes the next segment's
        /// parent, and null ends the hierarchy.
        /// </summary>
        public static ComFolder ProcessExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, ComFolder parentFolder, string folderExpression, long? pushFolderId)
        {
            // This name stays null for '$' segments, which return before any field [3] is read.
            string folderIdentifierAttributeName = null;

            ComFolder comFolder = null;

            // "$" segments only look up an existing folder by attribute value. A missing client or
            // sub-agent folder throws an exception, and any other missing folder returns null.
            if (folderExpression.StartsWith("$"))
            {
                string attributeName = folderExpression.Substring(1);

                // The value is required unless the segment itself starts with "$?", so a missing
                // value normally throws here.
                string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, attributeName);

                // Called with a null parent id, unlike the parented lookups in the '#' branch.
                ComFolder externalApplicationRootFolder = XmlHelper.GetEntityFolder(companyDbContext, null, attributeName, attributeValue);

                if (externalApplicationRootFolder == null )
                {
                    // attributeName has already had its '$' removed, so it is compared without it.
                    if (attributeName.ToLower() == "BA-ClientUniqueHandle".ToLower())
                    {
                        throw new Exception("Specified Client Folder does not exist.");
                    }
                    else if (attributeName.ToLower() == "BA-SubAgentUniqueHandle".ToLower())
                    {
                        throw new Exception("Specified SubAgent Folder does not exist.");
                    }
                }
                    // Returned directly: '$' segments never create a folder and never run
                    // SynchronizeFolder. A null result for other names ends the hierarchy in the
                    // caller.
                    return externalApplicationRootFolder;

            }
            else
            {
                // Execute the standard logic...
                string[] array = folderExpression.Split('#');
                // Fields separated by '#': [0] name expression, [1] icon, [2] object type, [3]
                // identifier attribute, [4] search operator, [5] entity-type list for
                // SynchronizeFolder, and optionally [6] the child folder name and [7] the child
                // icon. A segment with fewer than 6 fields throws IndexOutOfRangeException.
                string folderNameAttributeExpression = array[0];

                // A leading '!' marks the folder as delinked
                string qualifiedType = "Linked";
                // For example, "!X" is evaluated as "X", and the folder gets the qualified type
                // "Delinked" when it is created or mapped.
                if (folderNameAttributeExpression.StartsWith("!"))
                {
                    folderNameAttributeExpression = folderNameAttributeExpression.Substring(1);
                    qualifiedType = "Delinked";
                }

                 
                // GetAttributeValue_ByName is passed in as the resolver, so attribute names inside
                // the expression follow the same '?' and derived-name rules.
                string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier,  folderNameAttributeExpression, GetAttributeValue_ByName);
                folderName = CompanyRepository.GetCleanValue(folderName);

                string iconText = array[1];
                IconsEnum iconEnumValue;
                // If parsing fails, iconEnumValue is left at the enum's default value.
                Enum.TryParse<IconsEnum>(iconText, out iconEnumValue);

                // objectType chooses the lookup and placement rules below. Values other than
                // BA-Client, BA-SubAgent and BA-Policy follow the generic parented path.
                string objectType = array[2];
                // Field [3] names the attribute that identifies an existing folder. It is also
                // passed on to SynchronizeFolder.
                folderIdentifierAttributeName = array[3];

                // searchOperator is itself an expression. After its prefix is removed, it gives
                // folderIdentifier, the text used to find unmapped folders.
                string searchOperator = array[4];
                int idFilter = 0;
                // The "^" prefix selects idFilter -1 (exact match only) and "*" selects 1 (allow
                // an unmapped entity). With no prefix, idFilter stays 0. These values are passed
                // on to GetUnmappedComFolder.
                bool exactMatchOnly = searchOperator.StartsWith("^");
                if (exactMatchOnly)
                {
                    idFilter = -1;
                    searchOperator = searchOperator.Substring(1);
                }
                else
                {
                    bool allowUnmappedEntity = searchOperator.StartsWith("*");
                    if (allowUnmappedEntity)
                    {
                        idFilter = 1;
                        searchOperator = searchOperator.Substring(1);
                    }
                }

                // For example, "^X" sets idFilter to -1 and evaluates "X", and "*X" sets it to 1.
                // Without a prefix the whole field is evaluated and idFilter stays 0.
                string folderIdentifier = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, searchOperator, GetAttributeValue_ByName);
                folderIdentifier = CompanyRepository.GetCleanValue(folderIdentifier);


                // With the literal "FOLDER NAME", the cleaned folder name itself is passed as the
                // lookup value under the parent, instead of an attribute value.
                if (folderIdentifierAttributeName == "FOLDER NAME")
                {
                    // This is a frequent scenario

                    comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, folderIdentifierAttributeName, folderName);
                }
                else
                {
                    if (objectType == "BA-Client")
                    {
                       // Read with the field [3] name as given, so this throws when that attribute
                       // is required and missing.
                       string newClientNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                       // The '?' makes the old number optional. An empty or whitespace result
                       // selects the plain lookup by the new value.
                       string oldClientNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?BA-OldClientNo");
                        if (!string.IsNullOrWhiteSpace(oldClientNumber))
                        {
                            // When an old client number is present, the folder is looked up by the
                            // old handle, and its handle attribute is then rewritten to the new
                            // value. This carries a renumbered client over to its existing folder.
                            string compareAttributeName = folderIdentifierAttributeName + "Old";
                            // compareAttributeName is the identifier name with "Old" appended. For
                            // example, BA-ClientUniqueHandle becomes BA-ClientUniqueHandleOld,
                            // whose value is built from BA-OldClientNo.
                            string oldClientNumber2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, compareAttributeName);
                            // The old handle is searched in the current identifier attribute,
                            // because the folder still stores its previous handle there. The
                            // search has no parent restriction.
                            comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, oldClientNumber2);
                            if (comFolder != null)
                            {
                                // First throws if the identifier name is not in ComAttributes.
                                long attributeHandleId = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == folderIdentifierAttributeName).Id;

                                var itHandleAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == attributeHandleId);
                                // This throws a NullReferenceException if the found folder has no
                                // attribute row for this handle.
                                itHandleAttribute.StringValue = newClientNumber;
                                // Saved at once, so the renamed handle is in the database before
                                // any later lookup in this run.
                                companyDbContext.SaveChanges();
                            }
                        }
                        else
                        {
                            // Without an old number, the folder is looked up by the new identifier
                            // value anywhere in the tree.
                            comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, newClientNumber);
                        }
                    }
                    else if (objectType == "BA-SubAgent")
                    {
                        // Same renumbering logic as BA-Client. Sub-agents also use BA-OldClientNo
                        // to detect a renumber.
                        string newClientNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                        string oldClientNumber = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?BA-OldClientNo");
                        if (!string.IsNullOrWhiteSpace(oldClientNumber))
                        {
                            string compareAttributeName = folderIdentifierAttributeName + "Old";
                            string oldClientNumber2 = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, compareAttributeName);
                            comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, oldClientNumber2);
                            if (comFolder != null)
                            {
                                long attributeHandleId = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == folderIdentifierAttributeName).Id;

                                var itHandleAttribute = companyDbContext.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == attributeHandleId);
                                // Same direct handle rewrite as for clients. It needs an existing
                                // handle row on the found folder.
                                itHandleAttribute.StringValue = newClientNumber;
                                companyDbContext.SaveChanges();
                            }
                        }
                        else
                        {
                            comFolder = XmlHelper.GetEntityFolder(companyDbContext, null, folderIdentifierAttributeName, newClientNumber);
                        }
                    }
                    else
                    {
                        // Other object types are looked up by their identifier value under the
                        // current parent only. The same number under another parent does not
                        // match.
                        string attributeValue = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                        comFolder = XmlHelper.GetEntityFolder(companyDbContext, parentFolder?.Id, folderIdentifierAttributeName, attributeValue);
                    }
                }

                // No folder carries this identifier yet, so an existing unmapped folder is tried
                // first and a new one is created only if none is found.
                if (comFolder == null)
                {
                    if (objectType == "BA-Policy")
                    {
                        // Policies still "to be arranged" get no folder. Returning null makes
                        // SynchronizeFolderHierarchy stop processing any deeper segments.
                        if (folderIdentifier.ToLower() == "t/b/a" || folderIdentifier.ToLower() == "tba" )    // to be arranged
                        {
                            return null;
                        }
                    }


                    if (objectType == "BA-Client")
                    {
                        // Clients and sub-agents are searched two levels under the push folder,
                        // below the first-letter folders. Other entities are searched one level
                        // under their parent. pushFolderId must be set here, or .Value throws.
                        comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, folderIdentifier, 2, idFilter);
                    }
                    else if (objectType == "BA-SubAgent")
                    {
                        comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, pushFolderId.Value, folderIdentifier, 2, idFilter);
                    }
                    else
                    {
                        // parentFolder.Id is read here, so other object types need a non-null
                        // parent at this point.
                        comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, parentFolder.Id, folderIdentifier, 1, idFilter);
                    }

                    // For non-client entities, an unmapped folder that was found is mapped in
                    // place. Clients and sub-agents go through the root-folder search, and
                    // possibly a move, below.
                    if (comFolder != null && objectType != "BA-Client" && objectType != "BA-SubAgent")
                    {
                        // The final argument is true here. In the move case further down it is
                        // false.
                        XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder,
                        folderName, "BA", objectType, qualifiedType, true);
                    }
                
                    else if (objectType == "BA-Client" || objectType == "BA-SubAgent")
                    {
                        if (comFolder == null)
                        {
                            if (objectType == "BA-Client")
                            {
                                // When no match is found under the push folder, every root folder
                                // for this windows folder and database is tried in turn, stopping
                                // at the first unmapped match.
                                List<ComExternalApplicationRootFolder> t = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId ==
                                    xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier).ToList();

                                // For example, with two root folders registered for this windows
                                // folder and qualifier, each is searched in query order, with no
                                // OrderBy. The first one that holds an unmapped match wins.
                                for (int j = 0; j < t.Count; j++)
                                {
                                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, t[j].ComFolderId, folderIdentifier, 2, idFilter);
                                    if (comFolder != null)
                                        break;
                                }
                            }
                            else // BA-SubAgent
                            {
                                // First throws if the BA sub-agent naming-convention feature row
                                // is missing. Its LocationExpression is evaluated against the
                                // attribute table to give the sub-qualifier.
                                string locationExpression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" && p.Name ==
                                         ComExternalApplicationFeaturesEnum.BaSubAgentNamingConvention.ToString()).LocationExpression;
                                string subQualifier = XmlHelper.EvaluateExpression(locationExpression, attributeTable);

                                // Unlike the client search, only root folders whose sub-qualifier
                                // matches are tried.
                                List<ComExternalApplicationRootFolder> t = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId
                                    == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.DatabaseQualifier == databaseQualifier && p.SubQualifier == subQualifier).ToList();

                                for (int j = 0; j < t.Count; j++)
                                {
                                    comFolder = XmlHelper.GetUnmappedComFolder(companyDbContext, t[j].ComFolderId, folderIdentifier, 2, idFilter);
                                    if (comFolder != null)
                                        break;
                                }
                            }
                        }

                        // Still nothing found, so a new entity folder is created under
                        // parentFolder with the segment's name, icon and qualified type.
                        if (comFolder == null)
                        {
                            comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "BA",
                                objectType, (int)FolderKindsEnum.Entity, (int)iconEnumValue, qualifiedType);
                        }
                        else
                        {
                            // Segments with fewer than 7 '#' fields just adopt the unmapped folder
                            // in place. With 7 or more, array[6] names an "Unclassified" child
                            // under a newly created client folder, and the existing folder is
                            // moved beneath that child.
                            if (array.Length < 7)
                            {
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder,
                                    folderName, "BA", objectType,  qualifiedType, true);
                            }
                            else
                            {
                                // This reference is kept so the original folder can be mapped
                                // after comFolder is replaced by the newly created client folder.
                                ComFolder existingFolderToBeMoved = comFolder;

                                // First throws if the folder's category id has no row. The
                                // category name is passed as the object type when the existing
                                // folder is re-mapped, so it keeps its previous type.
                                var existingFolderCategory = companyDbContext.ComFolderCategories.AsNoTracking()
                                    .First(p => p.Id == existingFolderToBeMoved.ComFolderCategoryId);

                                string categoryName = existingFolderCategory.Name;

                                // Move Sub-Tree Operation
                                ComFolder tmpFolder = comFolder;

                                // The original name and paths are captured before the rename. They
                                // are used to restore the folder and to write the old-location
                                // audit entries.
                                string tmpOldFolderName = null;
                                string tmpOldFolderNamePath = null;
                                string tmpOldFolderIdPath = null;
                                int tmpFolderNamePathMinCharIndex = 0;
                                int len2 = 0;
                                if (tmpFolder != null)
                                {
                                    // Attached so that the Name and NamePath changes below are
                                    // tracked and saved. The folder was loaded without tracking.
                                    companyDbContext.ComFolders.Attach(tmpFolder);

                                    tmpOldFolderName = tmpFolder.Name;
                                    tmpOldFolderNamePath = tmpFolder.NamePath;
                                    tmpOldFolderIdPath = tmpFolder.IdPath;

                                    // A new GUID gives the folder a temporary name that no sibling
                                    // can already have.
                                    tmpFolder.Name = Guid.NewGuid().ToString();

                                    // First throws if the parent row is missing. Paths are formed
                                    // as parent path + name + '\\', so "Root\A\" plus "Smith"
                                    // gives "Root\A\Smith\".
                                    string tmpParentFolderNamePath = companyDbContext.ComFolders.AsNoTracking()
                                        .First(p => p.Id == tmpFolder.ParentFolderId).NamePath;

                                    // len2 is the length of the old NamePath prefix that every
                                    // descendant path starts with, and the bulk update cuts
                                    // exactly that many characters.
                                    len2 = tmpFolder.NamePath.Length;
                                    tmpFolderNamePathMinCharIndex = tmpFolder.IdPath.Length;

                                    // The subtree is renamed to a GUID name before the new client
                                    // folder is created, so a new folder with the same name can be
                                    // created under the same parent without clashing with the
                                    // existing one. The original Name, NamePath and IdPath are
                                    // saved above so they can be restored and audited afterwards.
                                    tmpFolder.NamePath = tmpParentFolderNamePath + tmpFolder.Name + '\\';  

                                    // Bulk update that runs straight in the database and skips the
                                    // change tracker. It rewrites every descendant's NamePath by
                                    // swapping the old prefix of len2 characters for the new one.
                                    // For example, with an old prefix "Root\A\Smith\" (13 chars)
                                    // and a descendant "Root\A\Smith\Docs\", the result is the new
                                    // prefix + "Docs\".
                                    companyDbContext.ComFolders
                                         .Join(companyDbContext.ComFolderLines,
                                             folder => folder.Id,
                                             folderLine => folderLine.ChildFolderId,
                                             (folder, folderLine) => new
                                             {
                                                 folder = folder,
                                                 folderLine = folderLine
                                             })
                                         .Where(joined => joined.folderLine.ParentFolderId == tmpFolder.Id
                                         && joined.folderLine.ChildFolderId != tmpFolder.Id)
                                         .Select(joined => joined.folder)
                                         .Update(x => new ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });

                                    // Saves the tracked Name and NamePath of the renamed folder.
                                    // The descendant Update before it has already been executed in
                                    // the database.
                                    companyDbContext.SaveChanges();
                                }
                              

                                // The new folder is created under the same parent with the
                                // original folderName. That name no longer clashes, because the
                                // old folder now has the GUID name.
                                comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "BA",
                                    objectType, (int)FolderKindsEnum.Entity, (int)iconEnumValue, qualifiedType);


                                // Optional folder icon for the unclassified child folder
                                string iconFolderName = "Gray";
                                // For example, a segment with 8 fields takes its icon name from
                                // field [7]. With exactly 7 fields, the name "Gray" is parsed
                                // instead.
                                if (array.Length > 7)
                                    iconFolderName = array[7];

                                // An unknown icon name leaves enumIconValue at the enum's default
                                // value.
                                Enum.TryParse<IconsEnum>(iconFolderName, out var enumIconValue);

                                // Field [6] gives the child's name. The child is created under the
                                // new client folder with the object type "Unclassified".
                                ComFolder childClientFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, comFolder, array[6],
                                    "BA", "Unclassified", (int)FolderKindsEnum.Entity, (int)enumIconValue, qualifiedType);


                                // The last argument is false whenever tmpFolder is set, which is
                                // always the case here because comFolder is not null on this
                                // branch.
                                XmlHelper.MapManuallyCreatedFolderToEntity(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, childClientFolder, existingFolderToBeMoved,
                                   existingFolderToBeMoved.Name, "BA", categoryName, qualifiedType, tmpFolder == null);


                                if (tmpFolder != null)
                                {
                                    // len2 now holds the length of the GUID-based NamePath set
                                    // above, because descendants carry that prefix after the first
                                    // bulk update. It must be taken before NamePath is restored,
                                    // or the second rewrite would cut the wrong number of
                                    // characters.
                                    len2 = tmpFolder.NamePath.Length;
                                    tmpFolderNamePathMinCharIndex = tmpFolder.IdPath.Length;
                                    // The original Name is restored here, and NamePath is rebuilt
                                    // from the folder's current parent just below.
                                    tmpFolder.Name = tmpOldFolderName;

                                    string tmpParentFolderNamePath = companyDbContext.ComFolders.AsNoTracking()
                                       .First(p => p.Id == tmpFolder.ParentFolderId).NamePath;

                                    // ParentFolderId is read again here because
                                    // MapManuallyCreatedFolderToEntity may have moved the folder
                                    // under childClientFolder. The restored NamePath then reflects
                                    // the new location.
                                    tmpFolder.NamePath = tmpParentFolderNamePath + tmpFolder.Name + '\\';
                                }
                               


                                if( tmpFolder != null)
                                {
                                    // Second prefix rewrite. It replaces the GUID-based prefix on
                                    // all descendants with the final restored NamePath of the
                                    // moved folder.
                                    companyDbContext.ComFolders
                                         .Join(companyDbContext.ComFolderLines,
                                             folder => folder.Id,
                                             folderLine => folderLine.ChildFolderId,
                                             (folder, folderLine) => new
                                             {
                                                 folder = folder,
                                                 folderLine = folderLine
                                             })
                                         .Where(joined => joined.folderLine.ParentFolderId == tmpFolder.Id
                                         && joined.folderLine.ChildFolderId != tmpFolder.Id)
                                         .Select(joined => joined.folder)
                                         .Update(x => new ComFolder { NamePath = tmpFolder.NamePath + x.NamePath.Substring(len2) });

                                    // Saves the restored Name and NamePath of the tracked folder
                                    // after the descendants were rewritten to match it.
                                    companyDbContext.SaveChanges();


                                    // First throws if no user is named "System". That user's Sid
                                    // and name are recorded as the actor in every audit entry
                                    // below.
                                    var systemUser = companyDbContext.ComUsers.AsNoTracking().First(p => p.UserName == "System");


                                    // One audit entry for the moved folder itself. The old path
                                    // pair is the one captured before the GUID rename, and the new
                                    // pair is the path after the move. Each pair is stored as
                                    // "NamePath?IdPath".
                                    CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName, null, null, null, null, null,
                                                null, tmpFolder.Id, null, null, null, ObjectTypesEnum.None, null, tmpOldFolderNamePath + '?' + tmpOldFolderIdPath,
                                                tmpFolder.ParentFolderId, null, null, null, null, tmpFolder.NamePath + '?' + tmpFolder.IdPath, comFolder.ParentFolderId);

                                    // The descendants are loaded again after the second rewrite,
                                    // so their NamePath already carries the final prefix used to
                                    // compute the relative suffixes.
                                    var resultFolders =
                                            companyDbContext.ComFolders
                                            .Join(companyDbContext.ComFolderLines,
                                                    folder => folder.Id,
                                                    folderLine => folderLine.ChildFolderId,
                                                    (folder, folderLine) => new
                                                    {
                                                        folder = folder,
                                                        folderLine = folderLine
                                                    })
                                         .Where(joined => joined.folderLine.ParentFolderId == tmpFolder.Id
                                         && joined.folderLine.ChildFolderId != tmpFolder.Id)
                                         .Select(joined => joined.folder).ToList();

                                    // One audit entry per descendant. Each old path is rebuilt by
                                    // adding the descendant's relative suffix to the moved
                                    // folder's original paths. For example, an old prefix
                                    // "R\Smith\" plus the suffix "Docs\" gives "R\Smith\Docs\".
                                    var result2s = resultFolders.Select(x => new ComAuditEntry
                                    {
                                        Description = CompanyRepository.GetDescription(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged, systemUser.Sid, systemUser.UserName,
                                        null, null, null, null, null, null, x.Id, null, null, null, ObjectTypesEnum.None, null,
                                       (tmpOldFolderNamePath + x.NamePath.Substring(tmpFolder.NamePath.Length)) + '?' + (tmpOldFolderIdPath + x.IdPath.Substring(tmpFolder.IdPath.Length)),
                                       x.ParentFolderId, null, null, null, null, x.NamePath + '?' + x.IdPath),

                                        ActorSid = systemUser.Sid,
                                        AuditDateTime = DateTimeOffset.UtcNow,
                                        ComActivityTypeId = (long)ComActivityTypesEnum.FolderLocationChanged,
                                        AuditObjectFolderId = x.Id,
                                        AuditObjectFolderId2 = x.ParentFolderId,
                                    });

                                    // BulkInsert writes the descendant audit rows in one batch
                                    // instead of adding them one at a time through the context.
                                    companyDbContext.BulkInsert(result2s);

                                    companyDbContext.SaveChanges();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other object types with no unmapped match are created directly under
                        // parentFolder.
                        comFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName, "BA",
                            objectType, (int)FolderKindsEnum.Entity, (int)iconEnumValue, qualifiedType);
                    }

                    // Ensure correct attribution under existing parent...
                    SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, array[5], folderIdentifierAttributeName);
                }
                else
                {
                    // SynchronizeFolder runs only when UpdateEntityFolder reports a change, which
                    // saves a round of attribute queries when nothing has changed.
                    bool changed = XmlHelper.UpdateEntityFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, comFolder, folderName);
                    if (changed)
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, comFolder, array[5], folderIdentifierAttributeName);
                }
            }

            // The found, adopted or created folder becomes the parent of the next segment in
            // SynchronizeFolderHierarchy.
            return comFolder;
        }

        /// <summary>
        /// The expression is a set of '\'-separated segments. Segment 0 picks the push root folder
        /// (or is a "$" lookup), and each later segment descends one level. Segments without '#'
        /// only assign attributes to the current folder.
        /// </summary>
        public static void SynchronizeFolderHierarchy(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression, string entityType)

        {
            // For each separate hierarchy...
            ComFolder parentFolder = null;
            // pushFolder stays null when segment 0 is a '$' lookup. ProcessExpression then
            // receives a null pushFolderId, which the client and sub-agent searches dereference.
            ComFolder pushFolder = null;

            // The  '#' separator must be used correctly !!!
            string[] expressionSegments = expression.Split('\\');

            // For example, "A#…\B#…\BA-Claim" gives three segments: segment 0 sets up the root and
            // group folders and then goes through ProcessExpression, segment 1 descends one level,
            // and segment 2 has no '#' and only synchronises attributes.
            for (int i = 0; i < expressionSegments.Length; i++)
            {
                string expressionSegment = expressionSegments[i];

                // After this block, segment 0 is still passed to ProcessExpression. It therefore
                // both picks the root and finds or creates the entity folder itself.
                if (i == 0)
                {
                    // push segment
                    if (!expressionSegment.StartsWith("$"))
                    {
                        ComExternalApplicationRootFolder externalApplicationRootFolder = null;

                        // Sub-agents choose their root folder by a sub-qualifier evaluated from
                        // configuration, and clients choose theirs by their executive. Both fall
                        // back to the root folder with no sub-qualifier.
                        if (entityType.ToLower() == "BA-SubAgent".ToLower())
                        {
                            string subQualifier = null;


                            // First throws if the sub-agent naming-convention feature row is
                            // missing.
                            string locationExpression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" && p.Name ==
                       ComExternalApplicationFeaturesEnum.BaSubAgentNamingConvention.ToString()).LocationExpression;
                            subQualifier = XmlHelper.EvaluateExpression(locationExpression, attributeTable);

                            // An empty sub-qualifier skips the specific search and goes straight
                            // to the default root folder below.
                            if (!string.IsNullOrEmpty(subQualifier))
                            {
                                externalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId ==
                                    xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == subQualifier && p.DatabaseQualifier == databaseQualifier)
                                    .FirstOrDefault();
                            }
                        }
                        else // BA-Client
                        {
                            // The '?' keeps a missing executive from throwing. The lookup then
                            // falls back to the root folder without a sub-qualifier.
                            string subQualifier = GetAttributeValue_ByName(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, "?BA-ClientExecutive");
                            if (!string.IsNullOrEmpty(subQualifier))
                            {
                                externalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId ==
                                    xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == subQualifier && p.DatabaseQualifier == databaseQualifier)
                                    .FirstOrDefault();
                            }
                        }

                        // This fallback matches only the row whose SubQualifier is null. A row
                        // with an empty sub-qualifier is not chosen here.
                        if (externalApplicationRootFolder == null)
                        {
                            externalApplicationRootFolder = companyDbContext.ComExternalApplicationRootFolders.AsNoTracking().Where(p => p.ComExternalApplicationWindowsFolderId ==
                                xmlChunkModel.ComExternalApplicationWindowsFolderId && p.SubQualifier == null && p.DatabaseQualifier == databaseQualifier)
                                .FirstOrDefault();
                        }

                        // Without any root folder for this windows folder and qualifier, the chunk
                        // cannot be placed, so processing stops.
                        if (externalApplicationRootFolder == null)
                            throw new Exception("Unknown External Database: " + databaseQualifier);

                        // Only a live folder counts. A root folder row that points at a folder
                        // absent from ComFoldersLive is treated as missing.
                        pushFolder = (from x in companyDbContext.ComFolders.AsNoTracking()
                                      join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                      where x.Id == externalApplicationRootFolder.ComFolderId
                                      select x).FirstOrDefault();

                        if (pushFolder == null)     // Produce a backend message (!)
                            throw new Exception("ExternalApplicationRootFolder missing.");

                        parentFolder = pushFolder; // Top Parent within the Evaluated hierarchy

                        // Field [0] of segment 0 is evaluated here for the group folder name, and
                        // again in ProcessExpression for the entity folder name.
                        string[] qualifiedSegment = expressionSegment.Split('#');
                        string clientExpression = qualifiedSegment[0];

                        string folderName = XmlHelper.GetValueFromExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier,  clientExpression, GetAttributeValue_ByName);
                        folderName = CompanyRepository.GetCleanValue(folderName);

                        // Folder named after the first character of the client name
                        ComFolder comFolder = (from x in companyDbContext.ComFolders.AsNoTracking()
                                               join y in companyDbContext.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                               where x.ParentFolderId == pushFolder.Id && x.Name == folderName.Substring(0, 1)
                                               select x).FirstOrDefault();

                        // For example, a client named "Smith" is placed under a group folder "S"
                        // below the push folder. An empty cleaned name makes Substring throw
                        // before this point.
                        if (comFolder != null)
                        {
                            parentFolder = comFolder;
                        }
                        else
                        {
                            // Group folders are created with the kind EntityGroupHead, no
                            // application code and the qualified type "NotApplicable". The client
                            // folder is then created inside this one.
                            parentFolder = XmlHelper.CreateFolder(xmlChunkModel, attributeTable, databaseQualifier, companyDbContext, parentFolder, folderName.Substring(0, 1),
                            null, "Unclassified", (int)FolderKindsEnum.EntityGroupHead, (int)IconsEnum.EntityGroupHead, "NotApplicable");
                        }
                    }
                }
                else
                {
                    // >=1
                    // Segments without a '#' only assign attribute values to the current folder
                    if (expressionSegment.IndexOf("#") == -1)
                    {
                        // A segment without '#' is an entity-type list for SynchronizeFolder, for
                        // example "~BA-Client" or "BA-PolicyClass,BA-Policy".
                        SynchronizeFolder(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, parentFolder, expressionSegment, null);
                        // continue leaves parentFolder unchanged, so the next segment still
                        // descends from the same folder.
                        continue;
                    }
                }

                // The ref of the next parent folder is that of the current child folder...
                parentFolder = ProcessExpression(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, parentFolder, expressionSegment, pushFolder?.Id);
                // A null result (for example a TBA policy) ends this hierarchy without an error.
                if (parentFolder == null)
                    return;
            }
        }

        /// <summary>
        /// Only the first entity row is read. Actions other than "CreatedOrModified" are ignored,
        /// as are unknown entity types.
        /// </summary>
        public static void ProcessXmlChunk(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, long companyId)
        {
            // DataSet.ReadXml infers one table per repeated element, which gives the application,
            // entity and attribute tables. All values are read as text.
            StringReader stringReader = new StringReader(xmlChunkModel.XmlChunk);
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(stringReader);

            // Post data from xml is text only... 
            DataTable applicationTable = dataSet.Tables["application"];
            // Looking up a table for an element that is absent gives null, which is why entity is
            // checked explicitly below.
            DataTable entityTable = dataSet.Tables["entity"];
            DataTable attributeTable = dataSet.Tables["attribute"];

            // Validate the second tag in the <BA> Schema
            string databaseQualifier = GetDatabaseQualifier(applicationTable, companyDbContext);

            // This check runs after GetDatabaseQualifier, so application errors are reported
            // before entity errors.
            if (entityTable == null)
                throw new Exception("Missing Entity Tag.");

            // An entity table with no rows throws IndexOutOfRangeException here, before the type
            // check.
            if (entityTable.Rows[0].IsNull("type"))
                throw new Exception("Missing value of EntityType.");

            if (entityTable.Rows[0].IsNull("action"))
                throw new Exception("Missing value of EntityAction.");

            // The values are compared below exactly and with case, so "ba-client" matches no
            // branch and the chunk does nothing.
            string entityType = entityTable.Rows[0]["type"].ToString();
            string entityAction = entityTable.Rows[0]["action"].ToString();

            // Element types that only have file folder documents are processed separately
            // e.g. Policy Docs and Claim Docs

            if (entityType == "BA-PolicyDocument")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // The feature row is found by an id cast from the enum, and First throws if it
                    // is missing. An empty StringValue turns document import off without error.
                    string folderIdentifierAttributeName = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == 
                        "BA" && p.Id == (long)(ComExternalApplicationFeaturesEnum.BaImportPolicyDocument)).StringValue;

                    if (!string.IsNullOrEmpty(folderIdentifierAttributeName))
                        InsertFile(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                }
            }

            if (entityType == "BA-ClaimDocument")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // Same rule for claim documents, which use their own feature row and
                    // identifier attribute.
                    string folderIdentifierAttributeName = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == 
                        "BA" && p.Id == (long)(ComExternalApplicationFeaturesEnum.BaImportClaimDocument)).StringValue;

                    if (!string.IsNullOrEmpty(folderIdentifierAttributeName))
                        InsertFile(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, folderIdentifierAttributeName);
                }
            }



            /* Processing for other element types is standard - they all represent folders in Image Management */

            if (entityType == "BA-Client")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // The BA client naming-convention feature supplies the '\'-separated
                    // expression. If it is empty, client chunks are accepted but create no
                    // folders.
                    string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" 
                        && p.Id == (long)(ComExternalApplicationFeaturesEnum.BaClientNamingConvention)).StringValue;
                    if (!string.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression, entityType);  // only a single, raw value to support...
                    }
                }
            }

            if (entityType == "BA-SubAgent")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // StringValue holds the hierarchy expression. SynchronizeFolderHierarchy and
                    // ProcessExpression read LocationExpression from the same feature row to get
                    // the sub-qualifier.
                    string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" 
                        && p.Id == (long)(ComExternalApplicationFeaturesEnum.BaSubAgentNamingConvention)).StringValue;
                    if (!string.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression, entityType);  // only a single, raw value to support...
                    }
                }
            }

            // The policy-class hierarchy is processed before the policy hierarchy, so that the
            // class folder exists before the policy folder is placed under it.
            if (entityType == "BA-Policy")
            {
                if (entityAction == "CreatedOrModified")
                {
                    {
                        // The expression for this first pass comes from the BaImportMemoLocation
                        // feature row.
                        string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" && 
                            p.Id == (long)(ComExternalApplicationFeaturesEnum.BaImportMemoLocation)).StringValue;
                        if (!string.IsNullOrEmpty(expression))
                        {
                            SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression, entityType);  // only a single, raw value to support...
                        }
                    }

                    {
                        // A second, independent pass with its own expression from
                        // BaImportPolicyLocation. It runs even when the first expression is empty.
                        string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" &&
                            p.Id == (long)(ComExternalApplicationFeaturesEnum.BaImportPolicyLocation)).StringValue;
                        if (!string.IsNullOrEmpty(expression))
                        {
                            SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression, entityType);  // only a single, raw value to support...
                        }
                    }
                }
            }

            if (entityType == "BA-Claim")
            {
                if (entityAction == "CreatedOrModified")
                {
                    // Claims use the BaImportClaimLocation expression. An empty value means no
                    // claim folders are synchronised.
                    string expression = companyDbContext.ComExternalApplicationFeatures.AsNoTracking().First(p => p.ComExternalApplicationCd == "BA" &&
                            p.Id == (long)(ComExternalApplicationFeaturesEnum.BaImportClaimLocation)).StringValue;
                    if (!string.IsNullOrEmpty(expression))
                    {
                        SynchronizeFolderHierarchy(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression, entityType);  // only a single, raw value to support...
                    }
                }
            }
        }
    }
}
