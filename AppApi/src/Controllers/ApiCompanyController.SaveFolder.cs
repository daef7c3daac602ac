/*
 * Creates a new folder under a live parent, or updates a live folder, from a JSON request, all
 * inside one database transaction. The request's folderInformation section supplies the ids, name,
 * icon, category and attribute list. Liveness, duplicate-name and permission checks run first. A
 * new folder then gets its paths, live row, audit entry and attributes, plus an optional note,
 * notification and reminder. An update applies name, icon and category changes, rewrites
 * descendants' name paths after a rename, and syncs attribute rows. Any exception rolls back and
 * is rethrown through ExceptionHelper as its innermost exception.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;
using Breeze.ContextProvider.EF6;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Breeze.WebApi2;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using AppApi.Providers;
using Microsoft.AspNet.Identity;
using AppApi.Helpers;
using Z.EntityFramework.Plus;

namespace AppApi.Controllers
{
    public partial class ApiCompanyController : ApiController
    {
        /// <summary>
        /// This method creates or updates a folder and its attributes. 
        /// </summary> 
        [HttpPost]
        public IHttpActionResult SaveFolder(long comFolderId, JObject inputValues)
        {
            // Every write below runs under this transaction, so checks, inserts and updates are
            // committed together only when the commit near the end is reached.
            using (var transaction = _repository.Context.Database.BeginTransaction())
            {
                try
                {
                    // A null folderId after parsing selects the create path and a value selects
                    // the update path. The -1 defaults remain when a property is absent from
                    // folderInformation.
                    Int64? folderId = null;
                    Int64 parentFolderId = -1;

                    Int64 folderCategoryId = -1;
                    String folderName = null;
                    Int64 folderIconId = -1;

                    ComFolder folder = null;

                    // Each section is read with SelectToken, so a section missing from the request
                    // yields null rather than an empty token.
                    var folderInformation = inputValues.SelectToken("folderInformation");
                    var folderNoteInformation = inputValues.SelectToken("noteInformation");
                    var folderNotificationInformation = inputValues.SelectToken("notificationInformation");
                    var folderReminderInformation = inputValues.SelectToken("reminderInformation");

                    // Properties are matched by exact name and case; unknown property names are
                    // ignored.
                    foreach (JToken x in folderInformation.Children().ToList())
                    {
                        var prop = (JProperty)x;
                        if (prop.Name == "parentFolderId")
                        {
                            var comPerId = (String)prop.Value;
                            // The value is converted straight to Int64, so a missing or
                            // non-numeric parentFolderId makes the conversion throw and the whole
                            // call roll back.
                            parentFolderId = (Int64)prop.Value;
                        }
                        if (prop.Name == "folderId")
                        {
                            var identifier = (String)prop.Value;
                            // An empty or absent folderId string leaves folderId null, which is
                            // how a client asks for a new folder.
                            if (!String.IsNullOrEmpty(identifier))
                            {
                                folderId = (Int64)prop.Value;
                            }
                        }
                        if (prop.Name == "folderIconId")
                        {
                            var iconId = (String)prop.Value;
                            // If no icon is sent, folderIconId stays -1 and an update keeps the folder's icon.
                            if (!String.IsNullOrEmpty(iconId))
                            {
                                folderIconId = (Int64)prop.Value;
                            }
                        }
                        if (prop.Name == "folderCategoryId")
                        {
                            // Unlike folderId and folderIconId, there is no empty-string guard
                            // here, so the category id must be numeric whenever the property is
                            // sent.
                            folderCategoryId = (Int64)prop.Value;
                        }
                        if (prop.Name == "folderName")
                        {
                            folderName = (String)prop.Value;
                            var maximumFolderNameLength = 254;
                            // Only names longer than 254 characters are touched. A 300-character
                            // name becomes its first 253 characters and then goes through
                            // GetCleanValue. A name of 254 characters or fewer is kept exactly as
                            // sent.
                            if (folderName.Length > maximumFolderNameLength)
                            {
                                folderName = folderName.Substring(startIndex: 0, length: maximumFolderNameLength - 1);
                                folderName = CompanyRepository.GetCleanValue(folderName);
                            }
                        }
                    }

                    //above information has been extracted, now we need to save Attributes
                    JToken folderArray = folderInformation.SelectToken("folderAttributeList");
                    var folderCategoryAttributes = _repository.ComFolderCategoryAttributes.Where(p => p.ComFolderCategoryId == folderCategoryId).ToList();
                    // The identity id drives permission checks and audit entries, and the user
                    // name goes into CreatedBy and the audit text.
                    var userId = HttpContext.Current.User.Identity.GetUserId();
                    var currentLoggedInUser = HttpContext.Current.User.Identity.GetUserName();

                    if (folderId == null)
                    {
                        // For a create, the parent must have a matching row in ComFoldersLive. A
                        // folder row without a live row counts as not live.
                        var parentFolderIsLive =
                            (from x in _repository.Context.ComFolders
                             join y in _repository.Context.ComFoldersLive on x.Id equals y.Id
                             where x.Id == parentFolderId
                             select x).FirstOrDefault();
                        if (parentFolderIsLive == null)
                        {
                            throw new Exception("Folder can be created only in the live folder! Kindly goto into the live folder and create this folder inside it.");
                        }
                    }
                    else
                    {
                        // For an update, the folder itself must be live. Otherwise nothing is
                        // changed and the exception rolls everything back.
                        var thisFolderIsLive =
                           (from x in _repository.Context.ComFolders
                            join y in _repository.Context.ComFoldersLive on x.Id equals y.Id
                            where x.Id == folderId
                            select x).FirstOrDefault();
                        if (thisFolderIsLive == null)
                        {
                            throw new Exception("Only the live folder can be modified!");
                        }
                    }


                    // Looks for another live folder under the same parent with the same name.
                    // Excluding folderId lets an update that keeps its own name pass this check.
                    var sameParentFolderWithSameName =
                         (from x in _repository.Context.ComFolders
                          join y in _repository.Context.ComFoldersLive on x.Id equals y.Id
                          where x.ParentFolderId == parentFolderId && x.Name == folderName && x.Id != folderId
                          select x).FirstOrDefault();

                    if (sameParentFolderWithSameName != null)
                    {
                        throw new Exception("The Folder with given name already exists! Kindly provide some other name for the folder.");
                    }

                    if (folderId == null)
                    {
                        //Folder Save Scenario
                        //here apply the logic of copying parent auto populated attributes
                        var parentFolder = (from x in _repository.ComFolders.AsNoTracking()
                                            join y in _repository.ComFoldersLive.AsNoTracking() on x.Id equals y.Id
                                            where x.Id == parentFolderId
                                            select x).FirstOrDefault();

                        if (parentFolder == null)
                        {
                            Exception ex = new Exception(ExceptionEnums.VeltevikExceptionFolderCreationFailedParentFolderDoesNotExist.ToString());
                            throw ex;
                        }

                        // Creation needs the ContentCreationAndModification operation on the
                        // parent folder for the current user.
                        var folderWithWritePermission = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, parentFolderId, userId);
                        if (!folderWithWritePermission.Contains((Int64)FolderOperationsEnum.ContentCreationAndModification))
                        {
                            Exception ex = new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                            throw ex;
                        }

                        folder = new ComFolder();

                        folder.ParentFolderId = parentFolder.Id;
                        folder.Name = folderName;
                        // Every new folder gets FolderKind Folder. Under a LiveFolder or Folder
                        // parent the icon is forced to Yellow. Under any other kind the requested
                        // icon is used, which is -1 if the request sent none.
                        if (parentFolder.FolderKind == ((int)(FolderKindsEnum.LiveFolder)))
                        {
                            folder.FolderKind = ((int)(FolderKindsEnum.Folder));
                            folder.ComIconId = (Int64)IconsEnum.Yellow;
                        }
                        else if (parentFolder.FolderKind == ((int)(FolderKindsEnum.Folder)))
                        {
                            folder.FolderKind = ((int)(FolderKindsEnum.Folder));
                            folder.ComIconId = (Int64)IconsEnum.Yellow;
                        }
                        else
                        {
                            folder.FolderKind = ((int)(FolderKindsEnum.Folder));
                            folder.ComIconId = folderIconId;
                        }

                        folder.ComFolderCategoryId = folderCategoryId;
                        folder.ComExternalApplicationCd = parentFolder.ComExternalApplicationCd;
                        // Depth is one more than the parent's, so a child of a depth-2 folder gets
                        // depth 3.
                        folder.Depth = parentFolder.Depth + 1;
                        // The real IdPath needs the new Id, which is not known until the first
                        // SaveChanges. A unique GUID fills the column until then.
                        folder.IdPath = Guid.NewGuid().ToString();
                        // NamePath appends the name and a backslash to the parent's path. For
                        // example, parent "Root\Docs\" and name "Invoices" give
                        // "Root\Docs\Invoices\".
                        folder.NamePath = parentFolder.NamePath + folder.Name + "\\";
                        folder.ObjectState = (int)ObjectStatesEnum.Live;
                        var actionDateTime = DateTimeOffset.UtcNow;
                        folder.CreatedBy = currentLoggedInUser;
                        folder.CreatedDatetime = actionDateTime;

                        _repository.Context.ComFolders.Add(folder);

                        // This insert makes Entity Framework fill folder.Id from the database,
                        // which the IdPath below depends on.
                        _repository.Context.SaveChanges();
                        // With parent IdPath "1\5\" and new Id 42, this gives "1\5\42\".
                        // Descendant lookups during a rename rely on this prefix form.
                        folder.IdPath = parentFolder.IdPath + folder.Id + "\\";

                        // PopulateLinks receives the final IdPath, so it must run after the
                        // reassignment above, and its changes are saved right away.
                        ComFolderHelper.PopulateLinks(_repository.Context, folder.IdPath); 
                        _repository.Context.SaveChanges();
                        //The folder is by default the live folder & it has been added in this function
                        var folderLive = new ComFolderLive();
                        folderLive.Id = folder.Id;
                        _repository.Context.ComFoldersLive.Add(folderLive);
                        _repository.Context.SaveChanges();

                        // The audit value packs the name path and id path into one string,
                        // separated by '?'.
                        CompanyRepository.AddAuditEntry(_repository.Context.Database, ComActivityTypesEnum.CreatedFolder, userId, currentLoggedInUser,
                                auditObjectFolderId: folder.Id, objecttype: ObjectTypesEnum.Folder,
                                value: folder.NamePath + '?' + folder.IdPath, auditObjectFolderId2: folder.ParentFolderId);


                        // Runs before the requested attributes are added, using the same timestamp
                        // and user as the folder's creation fields.
                        ComFolderHelper.PopulateComFolderAttributes(_repository.Context, folder, actionDateTime, userId, currentLoggedInUser);

                        // Each entry in folderAttributeList becomes a new attribute row. The
                        // attribute's atomic data type decides which value property is read:
                        // String, DateTime and Boolean have their own, and every other type is
                        // read as IntegerValue.
                        foreach (JToken x in folderArray.Children().ToList())
                        {
                            Int64 attributeId = (Int64)((JValue)x["ComAttributeId"]).Value;
                            var comFolderAttribute = new ComFolderAttribute();
                            // First throws if the ComAttributeId does not exist, which rolls back
                            // the folder created above as well.
                            var comAttribute = _repository.ComAttributes.First(p => p.Id == attributeId);

                            comFolderAttribute.ComAttributeId = attributeId;
                            comFolderAttribute.ComFolderId = folder.Id;

                            if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                            {
                                var value = (String)x["StringValue"].Value<string>();
                                if (comFolderAttribute.StringValue != value)
                                {
                                    comFolderAttribute.StringValue = value;
                                }
                            }
                            else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                            {
                                // The DateTime is converted to DateTimeOffset using its Kind: a
                                // UTC value gets offset zero, and a local or unspecified value
                                // gets the server's local offset.
                                var value = (DateTime)x["DateTimeValue"].Value<DateTime>();
                                if (comFolderAttribute.DateTimeValue != (DateTimeOffset)value)
                                {
                                    comFolderAttribute.DateTimeValue = (DateTimeOffset)value;
                                }
                            }
                            else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                            {
                                var value = (bool)x["BooleanValue"].Value<bool>();
                                if (comFolderAttribute.BooleanValue != value)
                                {
                                    comFolderAttribute.BooleanValue = value;
                                }
                            }
                            else
                            {
                                var value = (Int64)x["IntegerValue"].Value<Int64>();

                                if (comFolderAttribute.IntegerValue != value)
                                {
                                    comFolderAttribute.IntegerValue = value;
                                }
                            }

                            _repository.Context.ComFolderAttributes.Add(comFolderAttribute);



                        }
                        // Attribute rows are saved before the note, notification and reminder
                        // helpers run, so they can see the folder's complete data.
                        _repository.Context.SaveChanges();
                        // Each optional section is handled only when it has content. The helper
                        // receives the whole inputValues object, not just its section.
                        if(folderNoteInformation.HasValues)
                        {
                            var note = SharedMethods.SaveNote(folderId: folder.Id, letterId: null, inputValues: inputValues, _repository: _repository, userId: userId, currentLoggedInUser: currentLoggedInUser);
                            if(note == null)
                            {
                                // Returning here skips the commit. The transaction is disposed
                                // uncommitted, so the folder and attributes saved earlier in this
                                // call are rolled back.
                                return NotFound();
                            }
                        }
                        if (folderNotificationInformation.HasValues)
                        {
                            var notification = SharedMethods.SaveNotification(folderId: folder.Id, letterId: null, inputValues: inputValues, _repository: _repository, userId: userId, currentLoggedInUser: currentLoggedInUser);
                            if (notification == null)
                            {
                                return NotFound();
                            }
                        }
                        if(folderReminderInformation.HasValues)
                        {
                            var reminder = SharedMethods.SaveReminder(folderId: folder.Id, letterId: null, inputValues: inputValues, _repository: _repository, userId: userId, currentLoggedInUser: currentLoggedInUser);
                            if(reminder == null)
                            {
                                return NotFound();
                            }
                        }
                    }
                    else
                    {
                        // Audit entries for renamed descendants are attributed to the account
                        // named "System". First throws if no such user exists.
                        var sysUser = _repository.Context.ComUsers.AsNoTracking().First(p => p.UserName == "System");
                        // Updating an existing folder requires the ContentDeletion operation on
                        // that folder itself, not on its parent.
                        var folderWithDeleteOperationPermission = ComFolderQueryHelper.GetAllowedOperations(_repository.Context, (Int64)folderId, userId);
                        if (!folderWithDeleteOperationPermission.Contains((Int64)FolderOperationsEnum.ContentDeletion))
                        {
                            Exception ex = new Exception(ExceptionEnums.VeltevikExceptionOperationFailedYouDoNotHavePermission.ToString());
                            throw ex;
                        }

                        folder = _repository.Context.ComFolders.First(p => p.Id == folderId);
                        _repository.Context.ComFolders.Attach(folder);

                        bool nameUpdated = false;
                        var oldNamePath = folder.NamePath;
                        // A rename sets the new name, lets ApplyFolderName react to it, and
                        // records that descendants' name paths must be rewritten after the save.
                        if (folderName != folder.Name)
                        {
                            nameUpdated = true;
                            folder.Name = folderName;
                            ComFolderHelper.ApplyFolderName(_repository.Context, folder);
                        }
                        // ApplyFolderIcon runs only when the icon actually changes.
                        if (folderIconId != -1 && folderIconId != folder.ComIconId)
                        {
                            folder.ComIconId = folderIconId;
                            ComFolderHelper.ApplyFolderIcon(_repository.Context, folder);
                        }

                        // The new category id is set before DetachFolderCategory and
                        // ApplyFolderCategory run, and those two always run in that order.
                        if (folderCategoryId != folder.ComFolderCategoryId)
                        {
                            folder.ComFolderCategoryId = folderCategoryId;
                            ComFolderHelper.DetachFolderCategory(_repository.Context, folder);
                            ComFolderHelper.ApplyFolderCategory(_repository.Context, folder);
                        }

                        // Saves the name, icon and category changes before the rename logic below
                        // reads folder rows from the database.
                        _repository.Context.SaveChanges();
                        if (nameUpdated)
                        {
                            // Descendants are the folders whose IdPath starts with this folder's
                            // IdPath. They are loaded before the bulk update, so their in-memory
                            // NamePath values are still the old ones.
                            var childFolders = _repository.Context.ComFolders.Where(x => x.Id != folder.Id && x.IdPath.StartsWith(folder.IdPath)).ToList();
                            var parentFolder = _repository.Context.ComFolders.First(p => p.Id == folder.ParentFolderId);
                            // Rebuilds this folder's name path from its parent. The tracked change
                            // is saved by the final SaveChanges.
                            folder.NamePath = parentFolder.NamePath + folder.Name + "\\";

                            var oldNamePathLength = oldNamePath.Length;

                            // A single set-based update swaps each descendant's old prefix for the
                            // new one, outside the change tracker. With old path "Root\Old\" (9
                            // characters), the child "Root\Old\Sub\" keeps Substring(9) = "Sub\"
                            // and becomes "Root\New\Sub\".
                            _repository.Context.ComFolders.Where(x => x.Id != folder.Id && x.IdPath.StartsWith(folder.IdPath))
                                .Update(x => new ComFolder { NamePath = folder.NamePath + x.NamePath.Substring(oldNamePathLength) });

                            if (nameUpdated)
                            {
                                if (childFolders.Count > 0)
                                {
                                    // One RenamedFolder audit entry is built per descendant, using
                                    // the old paths captured before the update. All of them are
                                    // inserted in one bulk operation.
                                    var auditEntries = childFolders.Select(x => new ComAuditEntry()
                                    {
                                        ActorSid = sysUser.Sid,
                                        AuditDateTime = DateTimeOffset.UtcNow,
                                        ComActivityTypeId = (Int64)ComActivityTypesEnum.RenamedFolder,
                                        AuditObjectFolderId = x.Id,
                                        AuditObjectFolderId2 = x.ParentFolderId,
                                        Description = CompanyRepository.GetDescription(_repository.Context.Database, ComActivityTypesEnum.RenamedFolder, sysUser.Sid, sysUser.UserName,
                                                auditObjectFolderId: x.Id, objecttype: ObjectTypesEnum.Folder,
                                                value: parentFolder.NamePath + x.NamePath.Substring(oldNamePathLength) + '?' + x.IdPath,
                                                auditObjectFolderId2: x.ParentFolderId)

                                    });
                                    _repository.Context.BulkInsert(auditEntries);
                                }
                            }
                        }

                        var availableComAttributes = _repository.Context.ComAttributes;
                        var existingAttributes = _repository.Context.ComFolderAttributes.Where(p => p.ComFolderId == folderId);

                        //ignoring records having the applicable flag as task as it is auto populated by the trigger
                        var attributesList = (from x in existingAttributes
                                              join y in availableComAttributes on x.ComAttributeId equals y.Id
                                              where y.IsBuiltIn == true && y.ComExternalApplicationCd == null
                                               && (y.ApplicableObjectKind == null || y.ApplicableObjectKind == ((Int32)ObjectKindsEnum.Folder))
                                               && y.IsAvailableForManualAddition == false
                                               && y.Name != "TASK STATUS"
                                              select x);

                        // Every other attribute row of this folder may be deleted if the request
                        // leaves it out.
                        var kindsOfFolderAttributesNotAvailableInRequest = _repository.Context.ComFolderAttributes.Where(p => p.ComFolderId == folderId).Except(attributesList);
                        // Collects the ComFolderAttributeId values the request sends back. These
                        // rows are kept, not deleted.
                        var comFolderAttributesValuesToDelete = (from x in folderArray.Children().ToList()
                                                                 where !String.IsNullOrEmpty((String)x["ComFolderAttributeId"])
                                                                 select (Int64)x["ComFolderAttributeId"]);

                        // Rows to delete are the deletable rows whose ids the request did not
                        // send. For example, if a folder has protected row 10 and rows 11 and 12,
                        // and the request sends 11 plus a new entry, only 12 is deleted.
                        var comFolderAttributeIds = kindsOfFolderAttributesNotAvailableInRequest.Select(p => p.Id).Except(comFolderAttributesValuesToDelete);
                        var comFolderAttributesToDelete = _repository.Context.ComFolderAttributes.Where(
                            p => comFolderAttributeIds.Contains(p.Id));

                        // The bulk delete runs as one database operation, before the loop that
                        // inserts and updates attributes.
                        _repository.Context.BulkDelete(comFolderAttributesToDelete);

                        // An entry without a ComFolderAttributeId is inserted as a new row, the
                        // same way as on create. An entry with one updates the matching existing
                        // row.
                        foreach (JToken x in folderArray.Children().ToList())
                        {
                            var comFolderAttributeId = (String)x["ComFolderAttributeId"];
                            if (String.IsNullOrEmpty(comFolderAttributeId))
                            {
                                Int64 attributeId = (Int64)((JValue)x["ComAttributeId"]).Value;
                                var comFolderAttribute = new ComFolderAttribute();
                                var comAttribute = _repository.ComAttributes.First(p => p.Id == attributeId);

                                comFolderAttribute.ComAttributeId = attributeId;
                                comFolderAttribute.ComFolderId = folder.Id;

                                if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                                {
                                    var value = (String)x["StringValue"].Value<string>();
                                    if (comFolderAttribute.StringValue != value)
                                    {
                                        comFolderAttribute.StringValue = value;
                                    }
                                }
                                else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                                {
                                    var value = (DateTime)x["DateTimeValue"].Value<DateTime>();
                                    if (comFolderAttribute.DateTimeValue != (DateTimeOffset)value)
                                    {
                                        comFolderAttribute.DateTimeValue = (DateTimeOffset)value;
                                    }
                                }
                                else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                                {
                                    var value = (bool)x["BooleanValue"].Value<bool>();
                                    if (comFolderAttribute.BooleanValue != value)
                                    {
                                        comFolderAttribute.BooleanValue = value;
                                    }
                                }
                                else
                                {
                                    var value = (Int64)x["IntegerValue"].Value<Int64>();

                                    if (comFolderAttribute.IntegerValue != value)
                                    {
                                        comFolderAttribute.IntegerValue = value;
                                    }
                                }
                                _repository.Context.ComFolderAttributes.Add(comFolderAttribute);
                                
                            }
                            else
                            {
                                Int64 attributeId = (Int64)((JValue)x["ComAttributeId"]).Value;
                                var folderAttributeId = (Int64)((JValue)x["ComFolderAttributeId"]).Value;
                                // The lookup also filters by folderId, so an id that belongs to
                                // another folder is skipped rather than updated.
                                var comFolderAttribute = _repository.Context.ComFolderAttributes.FirstOrDefault(p => p.ComFolderId == folderId && p.Id == folderAttributeId);

                                //Following condition arises when the folder attribute cannot be found as its value
                                //has null, thus the entry was deleted in the earlier step. Only insert, do not update
                                if (comFolderAttribute == null)
                                {
                                    continue;
                                }

                                var comAttribute = _repository.ComAttributes.First(p => p.Id == attributeId);

                                // The attribute and folder ids are rewritten from the request, so
                                // an entry can point an existing row at a different attribute.
                                comFolderAttribute.ComAttributeId = attributeId;
                                comFolderAttribute.ComFolderId = folder.Id;

                                if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.String)
                                {
                                    var value = (String)x["StringValue"].Value<string>();
                                    if (comFolderAttribute.StringValue != value)
                                    {
                                        comFolderAttribute.StringValue = value;
                                    }
                                }
                                else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.DateTime)
                                {
                                    var value = (DateTime)x["DateTimeValue"].Value<DateTime>();
                                    if (comFolderAttribute.DateTimeValue != (DateTimeOffset)value)
                                    {
                                        comFolderAttribute.DateTimeValue = (DateTimeOffset)value;
                                    }
                                }
                                else if (comAttribute.ComAtomicDataTypeId == (long)AtomicDataTypesEnum.Boolean)
                                {
                                    var value = (bool)x["BooleanValue"].Value<bool>();
                                    if (comFolderAttribute.BooleanValue != value)
                                    {
                                        comFolderAttribute.BooleanValue = value;
                                    }
                                }
                                else
                                {
                                    var value = (Int64)x["IntegerValue"].Value<Int64>();

                                    if (comFolderAttribute.IntegerValue != value)
                                    {
                                        comFolderAttribute.IntegerValue = value;
                                    }
                                }
                            }
                        }
                    }
                    // Persists the tracked update changes, including the recomputed NamePath,
                    // attribute edits and new rows. This is followed by the commit that makes all
                    // of this call's writes durable.
                    _repository.Context.SaveChanges(); 
                    transaction.Commit();

                    // The folder entity is returned wrapped in an anonymous object under the
                    // property name "folder".
                    var result = new { folder };

                    // Return the payload with root entities which have full object graph
                    return Ok(result);
                }
                catch (Exception ex)
                {
                    // Rollback discards every write made since BeginTransaction, including the
                    // bulk updates, deletes and inserts.
                    transaction.Rollback();
                    // Unwraps to the innermost exception, which usually carries the database or
                    // validation message, before ExceptionHelper turns it into an HTTP response
                    // exception.
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    throw ExceptionHelper.ThrowHttpResponseException(ex);
                }
            }
        }
    }
}
