/*
 * Deletes one document and every row tied to it across many tables, using bulk deletes issued in a
 * fixed order inside a single database transaction. Only the document's Id is read. The order
 * matters where a query joins through a parent table: blobs are found through versions, and
 * participants and reminders through notifications. Those rows must therefore go before their
 * parents, or the join would match nothing and leave them behind.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SqlClient;
using Breeze.ContextProvider;
using Breeze.ContextProvider.EF6;
using AppModel.Company;
using Z.EntityFramework.Extensions;
using System.Linq.Expressions;

namespace AppUow.Company
{
    public partial class CompanyRepository: EFContextProvider<CompanyDbContext>
    {
        /// <summary>
        /// Reports success as a bool instead of throwing, so callers must check the result to know
        /// whether anything was deleted.
        /// </summary>
        public async Task<bool> DeleteDocumentAttributes(ComDocument comDocument)
        {
            // Stays false unless every delete and the commit complete.
            bool Result = false;
            // Each BulkDelete runs inside one transaction. If one throws, the rows already
            // removed are restored when the transaction rolls back and the method returns false.
            using (var transaction = Context.Database.BeginTransaction())
            {
            // Keep the join-based deletes ahead of the deletes of the tables they join on. Moving
            // the version or notification delete earlier would strand the blobs, participants or
            // reminders.
            try
            {
                #region Delete document data
                //Delete attributes
                Context.BulkDelete(Context.ComDocumentAttributes.Where(x=>x.ComDocumentId==comDocument.Id));

                //delete simple documnet
                Context.BulkDelete(Context.ComSimpleDocuments.Where(x => x.Id == comDocument.Id));

                //Delete att blobs
                Context.BulkDelete(from x in Context.ComDocumentVersionBlobs
                 join y in Context.ComDocumentVersions on x.Id equals y.Id
                 where y.ComDocumentId==comDocument.Id
                 select x);

                //document version
                Context.BulkDelete(Context.ComDocumentVersions.Where(x => x.ComDocumentId == comDocument.Id));

                //Delete audit
                Context.BulkDelete(Context.ComAuditEntries.Where(x => x.AuditObjectDocumentId == comDocument.Id));

                //Delete notification participants
                Context.BulkDelete(from x in Context.ComNotificationParticipants
                 join y in Context.ComNotifications on x.ComNotificationId equals y.Id
                 where y.ComDocumentId == comDocument.Id
                 select x);

                //Delelte reminders
                Context.BulkDelete(from x in Context.ComReminders
                 join y in Context.ComNotifications on x.ComNotificationId equals y.Id
                 where y.ComDocumentId == comDocument.Id
                 select x);

                //Delete notifications on document
                Context.BulkDelete(from x in Context.ComNotifications
                 join y in Context.ComDocuments on x.ComDocumentId equals y.Id
                 where y.Id == comDocument.Id
                 select x);

                //reminders on document
                Context.BulkDelete(Context.ComReminders.Where(x => x.ComDocumentId == comDocument.Id));

                //Comdocument notes
                Context.BulkDelete(Context.ComNotes.Where(x => x.ComDocumentId == comDocument.Id));

                //DocDelPOints
                Context.BulkDelete(Context.ComDocumentDeletionPoints.Where(x => x.ComDocumentId == comDocument.Id));

                //Delete from deleted
                Context.BulkDelete(Context.ComDocumentsDeleted.Where(x => x.Id == comDocument.Id));

                //Delete from live
                Context.BulkDelete(Context.ComDocumentsLive.Where(x => x.Id == comDocument.Id));

                //delete native
                Context.BulkDelete(Context.ComDocuments.Where(x => x.Id == comDocument.Id));
                #endregion
                // Nothing is made permanent until this point, so a failure in any earlier delete
                // leaves the database unchanged.
                transaction.Commit();
                // Set only after Commit returns. If Commit itself throws, control goes to the
                // catch and the result stays false.
                Result = true;
            }
            catch(Exception ex)
            {
                // The exception is swallowed here, so the caller learns only that the delete
                // failed, not why.
                Result = false;
                transaction.Rollback();
            }
            }
                // Returned after the using block, so the transaction has already been disposed.
                return Result;
        }
    }
}
