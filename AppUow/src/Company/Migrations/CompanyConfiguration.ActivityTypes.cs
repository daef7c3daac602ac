/*
 * Seeds the company database's lookup table of activity types, pairing each listed
 * ComActivityTypesEnum member with a fixed numeric Id and a display template. SeedActivityTypes
 * builds the rows one after another and hands each to AddOrUpdate keyed on Id. It then commits the
 * whole batch with a single SaveChanges at the end, so running the seed again updates rows in
 * place instead of duplicating them. The templates contain placeholder tokens in braces such as
 * {actor}, {user}, {folder}, {document}, {value} and {value1}. The class is a partial of the EF6
 * migrations configuration for CompanyDbContext, and this part contributes only this seeding step.
 */
namespace AppUow.Company.Migrations
{
    using AppModel;
    using AppModel.Company;
    using System.Data.Entity.Migrations;

    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        /// <summary>
        /// Upserts 82 rows with Ids 1 through 82, each used exactly once, though they are not
        /// written in ascending order; because matching is by Id, the order of the statements does
        /// not change the result. The method only adds or overwrites: a row already in the table
        /// whose Id is not listed here is left untouched, so removing a line does not delete that
        /// activity type. It saves on its own, so the caller does not need to call SaveChanges
        /// afterward.
        /// </summary>
        public void SeedActivityTypes(CompanyDbContext context)
        {
            // Name stores the enum member's identifier through ToString, e.g.
            // "CreatedThisCompany", not its numeric value, so renaming an enum member changes the
            // stored Name on the next run while the Id stays 1. Every Id here is written out by
            // hand and is never read from the enum.
            var activity = new ComActivityType { Id = 1, Name = ComActivityTypesEnum.CreatedThisCompany.ToString(), FormatString = "'{actor}' created this company" };
            // AddOrUpdate from System.Data.Entity.Migrations looks for a row whose Id equals 1. If
            // none exists it inserts this entity; otherwise it copies this entity's values onto
            // the existing row, so edits to Name or FormatString here reach the database on the
            // next seed. Changing an Id instead creates a new row and leaves the old one in place.
            // Reusing the activity variable is fine because each statement creates a fresh object
            // before passing it in.
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 2, Name = ComActivityTypesEnum.CreatedUser.ToString(), FormatString = "'{actor}' created user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Id 3's template uses a second marker style: #objecttype# appears as plain text and
            // again inside braces as {#objecttype#}, so it renders fully only if that marker is
            // substituted along with {actor}, {property} and {value}.
            activity = new ComActivityType { Id = 3, Name = ComActivityTypesEnum.UpdatedProperty.ToString(), FormatString = "'{actor}' updated #objecttype# {#objecttype#}: [{property}] to [{value}]" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 4, Name = ComActivityTypesEnum.GrantedRoleToTheUser.ToString(), FormatString = "'{actor}' granted role {role} to user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 5, Name = ComActivityTypesEnum.RevokedRoleFromTheUser.ToString(), FormatString = "'{actor}' revoked role {role} from user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 6, Name = ComActivityTypesEnum.GrantedCompanyAccessToTheUser.ToString(), FormatString = "'{actor}' granted company access to user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 7, Name = ComActivityTypesEnum.RevokedCompanyAccessFromTheUser.ToString(), FormatString = "'{actor}' revoked company access from user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Ids 9 and 11 come before 8 and 10 here; only the Id value decides which row is
            // touched, so entries can be reordered freely as long as each keeps its number.
            activity = new ComActivityType { Id = 9, Name = ComActivityTypesEnum.RevokedFolderAccessRoleFromTheUser.ToString(), FormatString = "'{actor}' revoked role {folderrole} from user {user} on folder {folder}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 11, Name = ComActivityTypesEnum.RevokedFolderAccessRoleFromTheGroup.ToString(), FormatString = "'{actor}' revoked role {folderrole} from group {group} on folder {folder}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Folder-level grants and revokes (Ids 8 to 11) use the {folderrole} token, while the
            // user role entries at Ids 4 and 5 use {role`}`; these token names are what the stored
            // strings contain, so renaming one here changes the text every reader of that row
            // receives.
            activity = new ComActivityType { Id = 8, Name = ComActivityTypesEnum.GrantedFolderAccessRoleToTheUser.ToString(), FormatString = "'{actor}' granted role {folderrole} to {user} on {folder}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 10, Name = ComActivityTypesEnum.GrantedFolderAccessRoleToTheGroup.ToString(), FormatString = "'{actor}' granted role {folderrole} to group {group} on folder {folder}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 12, Name = ComActivityTypesEnum.InActivatedUser.ToString(), FormatString = "'{actor}' inactivated user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 13, Name = ComActivityTypesEnum.ActivatedUser.ToString(), FormatString = "'{actor}' activated user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 14, Name = ComActivityTypesEnum.ResetPasswordOfTheUser.ToString(), FormatString = "'{actor}' reset the password of user {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Id 15 uses {actor} alone, which distinguishes it from Id 14, where the actor resets
            // the password of another user named by {user}.
            activity = new ComActivityType { Id = 15, Name = ComActivityTypesEnum.ResetPassword.ToString(), FormatString = "'{actor}' reset his/her password" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 16, Name = ComActivityTypesEnum.CreatedGroup.ToString(), FormatString = "'{actor}' created group {group}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 17, Name = ComActivityTypesEnum.AddedUserToGroup.ToString(), FormatString = "'{actor}' added user {user} to group {group}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 18, Name = ComActivityTypesEnum.RemovedUserFromGroup.ToString(), FormatString = "'{actor}' removed user {user} from group {group}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // The {archivedatabase} token appears here and again in Id 31, where a document is
            // archived into that database.
            activity = new ComActivityType { Id = 19, Name = ComActivityTypesEnum.CreatedArchiveDatabase.ToString(), FormatString = "'{actor}' created archived database {archivedatabase}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Folder entries 20, 22, 23 and 24 carry the folder in {value}, while Id 21 uses
            // {folder} for the folder and {value} for the new property value, so the token that
            // holds the folder name differs from Id to Id.
            activity = new ComActivityType { Id = 20, Name = ComActivityTypesEnum.CreatedFolder.ToString(), FormatString = "'{actor}' created folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 21, Name = ComActivityTypesEnum.UpdatedFolderAttribute.ToString(), FormatString = "'{actor}' updated folder {folder} : {property} set to {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 22, Name = ComActivityTypesEnum.DeletedFolder.ToString(), FormatString = "'{actor}' deleted folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 23, Name = ComActivityTypesEnum.ArchivedFolder.ToString(), FormatString = "'{actor}' archived folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 24, Name = ComActivityTypesEnum.UnArchivedFolder.ToString(), FormatString = "'{actor}' unarchived folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Moves and renames add a second token, {value1}, for the destination next to {value}
            // for the source; for example Id 27 reads "from {value} to {value1}".
            activity = new ComActivityType { Id = 27, Name = ComActivityTypesEnum.FolderLocationChanged.ToString(), FormatString = "'{actor}' changed folder location from {value} to {value1}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // The @ prefix makes the backslash between {value} and {document} a literal character,
            // giving text like "{value}\{document}"; without it "\{" is not a valid C# escape and
            // the line would not compile. Later @ strings that contain no backslash are unaffected
            // by the prefix.
            activity = new ComActivityType { Id = 29, Name = ComActivityTypesEnum.CreatedDocument.ToString(), FormatString = @"'{actor}' created document {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 30, Name = ComActivityTypesEnum.UpdatedDocumentAttribute.ToString(), FormatString = "'{actor}' updated document {document} : {property} set to {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 31, Name = ComActivityTypesEnum.ArchivedDocument.ToString(), FormatString = @"'{actor}' archived document {value}\{document} to {archivedatabase}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 32, Name = ComActivityTypesEnum.DeletedDocument.ToString(), FormatString = @"'{actor}' deleted document {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 33, Name = ComActivityTypesEnum.ModifiedDocumentContent.ToString(), FormatString = "'{actor}' modified document content for {document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 34, Name = ComActivityTypesEnum.ViewedDocument.ToString(), FormatString = @"'{actor}' viewed document {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 35, Name = ComActivityTypesEnum.RestoredDocumentToDefault.ToString(), FormatString = @"'{actor}' restored document {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Ids 36 and 37 are the only templates in this method that use the {activitytype}
            // token.
            activity = new ComActivityType { Id = 36, Name = ComActivityTypesEnum.CreatedFavourite.ToString(), FormatString = "'{actor}' added folder {value} to {activitytype}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 37, Name = ComActivityTypesEnum.RemovedFavourite.ToString(), FormatString = "'{actor}' removed folder {value} from {activitytype}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 38, Name = ComActivityTypesEnum.NoteAddedOnFolder.ToString(), FormatString = "'{actor}' added note on {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 39, Name = ComActivityTypesEnum.NoteAddedOnFile.ToString(), FormatString = @"'{actor}' added note on {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 25, Name = ComActivityTypesEnum.RestoredFolderFromArchived.ToString(), FormatString = "'{actor}' restored archived folder to {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 26, Name = ComActivityTypesEnum.RestoredFolderFromDeletedToDefault.ToString(), FormatString = "'{actor}' restored deleted folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Ids 44 and 45 repeat the {folder} or {document} token on both sides, so one name
            // appears under two parent paths, {value} before the move and {value1} after it.
            activity = new ComActivityType { Id = 44, Name = ComActivityTypesEnum.RestoredFolderToDifferentLocation.ToString(), FormatString = @"'{actor}' restored folder from {value}\{folder} to {value1}\{folder}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 45, Name = ComActivityTypesEnum.RestoredDocumentToDifferentLocation.ToString(), FormatString = @"'{actor}' restored document from {value}\{document} to {value1}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Id 28 fills the gap between 27 and 29 even though it is seeded after Id 45.
            activity = new ComActivityType { Id = 28, Name = ComActivityTypesEnum.ArchivedFolderInsteadOfDeletion.ToString(), FormatString = "'{actor}' archived folder {value} instead of deletion" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 40, Name = ComActivityTypesEnum.CreatedTemplateFolder.ToString(), FormatString = "'{actor}' created template folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 41, Name = ComActivityTypesEnum.DeletedTemplateFolder.ToString(), FormatString = "'{actor}' deleted template folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 42, Name = ComActivityTypesEnum.CreatedDocumentClass.ToString(), FormatString = "'{actor}' created document class {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 43, Name = ComActivityTypesEnum.CreatedFolderCategory.ToString(), FormatString = "'{actor}' created folder category {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 46, Name = ComActivityTypesEnum.RenamedDocument.ToString(), FormatString = @"'{actor}' renamed document from {value}\{document} to {value1}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 47, Name = ComActivityTypesEnum.RenamedFolder.ToString(), FormatString = "'{actor}' renamed folder from {value} to {value1}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // From Id 48 onward the templates speak of "this task" and usually quote {value}; for
            // example Id 49 renders as "'{actor}' made '{value}' owner of this task", so the task
            // itself has no token in these templates.
            activity = new ComActivityType { Id = 48, Name = ComActivityTypesEnum.TaskCreation.ToString(), FormatString = "'{actor}' created this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 49, Name = ComActivityTypesEnum.OwnerDefined.ToString(), FormatString = "'{actor}' made '{value}' owner of this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 50, Name = ComActivityTypesEnum.ParticipantAdded.ToString(), FormatString = "'{actor}' added '{value}' as participant of this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 51, Name = ComActivityTypesEnum.TaskStartDate.ToString(), FormatString = "'{actor}' set Task Start Date to '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 52, Name = ComActivityTypesEnum.TaskDueDate.ToString(), FormatString = "'{actor}' set Task Due Date to '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 53, Name = ComActivityTypesEnum.TaskCompletionDate.ToString(), FormatString = "'{actor}' set Task Completion Date to '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 54, Name = ComActivityTypesEnum.TaskFileCreation.ToString(), FormatString = "'{actor}' added file '{value}' to this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 55, Name = ComActivityTypesEnum.ParticipantDeletion.ToString(), FormatString = "'{actor}' removed participant '{value}' from this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 56, Name = ComActivityTypesEnum.UpdateParticipantTaskStatus.ToString(), FormatString = "'{actor}' updated his/her task status to '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 57, Name = ComActivityTypesEnum.TaskStatusChange.ToString(), FormatString = "'{actor}' marked this task as '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 58, Name = ComActivityTypesEnum.ReopenedTask.ToString(), FormatString = "'{actor}' reopend this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 59, Name = ComActivityTypesEnum.ReOpenTaskForParticipant.ToString(), FormatString = "'{actor}' reopend this task for '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 60, Name = ComActivityTypesEnum.TaskNameChanged.ToString(), FormatString = "'{actor}' renamed task to {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 61, Name = ComActivityTypesEnum.DelinkedFolder.ToString(), FormatString = "'{actor}' delinked folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 62, Name = ComActivityTypesEnum.RelinkedFolder.ToString(), FormatString = "'{actor}' relinked folder {value}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Ids 63 to 66 share one pattern, {value}\{document}, and differ only in the fixed
            // destination words at the end.
            activity = new ComActivityType { Id = 63, Name = ComActivityTypesEnum.SendToOutlook.ToString(), FormatString = @"'{actor}' sent document {value}\{document} to outlook" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 64, Name = ComActivityTypesEnum.SendFileToMailRecipient.ToString(), FormatString = @"'{actor}' sent document {value}\{document} to MailRecipient" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 65, Name = ComActivityTypesEnum.SendToMyDocument.ToString(), FormatString = @"'{actor}' sent document {value}\{document} to MyDocument" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 66, Name = ComActivityTypesEnum.SendToClipboard.ToString(), FormatString = @"'{actor}' sent document {value}\{document} to clipboard" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 67, Name = ComActivityTypesEnum.Checkout.ToString(), FormatString = @"'{actor}' checkedout document {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 68, Name = ComActivityTypesEnum.DataExtraction.ToString(), FormatString = @"'{actor}' extracted document {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 69, Name = ComActivityTypesEnum.CopyPasteContentToDifferentLocation.ToString(), FormatString = @"'{actor}' duplicated content from {value}\{document} to {value1}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 70, Name = ComActivityTypesEnum.CutPasteContentToDifferentLocation.ToString(), FormatString = @"'{actor}' cut  & paste content from {value}\{document} to {value1}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 71, Name = ComActivityTypesEnum.ImportedFromOldNordetra.ToString(), FormatString = @"'{actor}' Imported {value}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 72, Name = ComActivityTypesEnum.DocumentLocationChanged.ToString(), FormatString = @"'{actor}' changed document location from {value}\{document} to {value1}\{document}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 73, Name = ComActivityTypesEnum.SupervisorDefined.ToString(), FormatString = "'{actor}' made '{value}' supervisor of this task" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 74, Name = ComActivityTypesEnum.OwnershipRevoked.ToString(), FormatString = "'{actor}' revoked ownership of '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 75, Name = ComActivityTypesEnum.SupervisorshipRevoked.ToString(), FormatString = "'{actor}' revoked supervision from '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Id 76 wraps {value}\{document} in single quotes and also names {user}, giving it
            // three tokens besides {actor}.
            activity = new ComActivityType { Id = 76, Name = ComActivityTypesEnum.ImportedTask.ToString(), FormatString = @"'{actor}' imported task '{value}\{document}' on behalf of {user}" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 77, Name = ComActivityTypesEnum.TaskPriorityChanged.ToString(), FormatString = @"'{actor}' changed task priority to '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 78, Name = ComActivityTypesEnum.TaskKindChanged.ToString(), FormatString = @"'{actor}' changed task kind to '{value}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // Ids 80 and 79 are listed in reverse order, and the PurgedTask entry at Id 81 also
            // puts its subject in the {document} token.
            activity = new ComActivityType { Id = 80, Name = ComActivityTypesEnum.PurgedFolder.ToString(), FormatString = @"'{actor}' purged folder '{folder}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 79, Name = ComActivityTypesEnum.PurgedDocument.ToString(), FormatString = @"'{actor}' purged document '{document}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            activity = new ComActivityType { Id = 81, Name = ComActivityTypesEnum.PurgedTask.ToString(), FormatString = @"'{actor}' purged task '{document}'" };
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // The folder link stays in the description; AddAuditEntry stores no folder id for this kind.
            activity = new ComActivityType { Id = 82, Name = ComActivityTypesEnum.AddRemoveHideFolder.ToString(), FormatString = @"'{actor}' added or removed hidden folder '{folder}'" };
            // Id 82 is the highest Id seeded, completing the range 1 to 82 with no gaps.
            context.ComActivityTypes.AddOrUpdate(p => p.Id, activity);
            // The upserts above are only tracked until this call; SaveChanges writes them
            // together, and EF6 runs one SaveChanges inside a single transaction by default, so a
            // failure such as a constraint violation leaves none of these rows changed. If an
            // exception is thrown before this line, nothing from this method is saved.
            context.SaveChanges();
        }
    }
}
