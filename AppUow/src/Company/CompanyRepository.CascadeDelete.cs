/*
 * Deletes a folder tree and the records tied to its documents by marking entities for removal in
 * the shared EF6 Context. FolderDeleted first gets a deletion point id from a stored procedure and
 * queues a ComFolderDeleted row. It then recurses into each child folder, runs DocumentDeleted for
 * each document, and finally removes the folder itself. DocumentDeleted builds deferred queries
 * keyed on the document id, removes the matching dependent rows, unlinks documents that use it as
 * a source, and removes the document. Only the stored procedure reaches the database at once;
 * SaveChanges is never called here, so every other change stays pending in the change tracker.
 */
namespace AppUow.Company {
    using AppModel.Company;
    using Breeze.ContextProvider;
    using Breeze.ContextProvider.EF6;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using System;
    using Microsoft.AspNet.Identity;

    public partial class CompanyRepository: EFContextProvider<CompanyDbContext> {

        /// <summary>
        /// Each folder at every depth of the tree gets its own deletion point and ComFolderDeleted
        /// row. For a folder with two subfolders, the procedure runs three times and three rows are
        /// added.
        /// </summary>
        private void FolderDeleted(ComFolder comFolder, string userSid, string userName) {
            // SqlQuery bypasses the change tracker, so this procedure runs against the database as
            // soon as Single enumerates it, before any queued removals are saved. Single throws
            // unless exactly one row comes back.
            int intComFolderDeletionPointId = this.Context.Database.SqlQuery<int>("Exec dbo.ComFolderDeletionPointCreate @userName",
                new System.Data.SqlClient.SqlParameter("userName", userName)).Single();
            // The new row stores the deletion point id, the deleting user's SID and the local
            // server time from DateTime.Now.
            ComFolderDeleted comFolderDeleted = new ComFolderDeleted();
            comFolderDeleted.ComFolderDeletionPointId = intComFolderDeletionPointId;
            comFolderDeleted.DeletedByUserSID = userSid;
            comFolderDeleted.DeletedOn = DateTime.Now;
            // Add only marks the row as Added; it is inserted when the context is saved.
            this.Context.ComFoldersDeleted.Add(comFolderDeleted);


            // Move the folder details to the delete definition tables
            foreach (ComFolder childComFolder in Context.ComFolders.Where(cf => cf.ComFolderParentId == comFolder.ComFolderId).ToList()) {
                // This call runs synchronously, so each child folder finishes before its parent
                // continues, and an exception in a child reaches the caller.
                FolderDeleted(childComFolder, userSid, userName);
            }
            // ToList loads every document of this folder before the loop starts. As a result, the
            // queries that DocumentDeleted runs on the same context do not begin while this result
            // is still being read.
            foreach (ComDocument comDocument in Context.ComDocuments.Where(cd => cd.ComFolderId == comFolder.ComFolderId).ToList()) {
                // DocumentDeleted contains no await, so it completes synchronously. GetResult then
                // rethrows its exception directly rather than wrapped in an AggregateException.
                DocumentDeleted(comDocument).GetAwaiter().GetResult();
            }

            // The folder is marked for removal only after its subfolders and documents have been
            // handled.
            Context.ComFolders.Remove(comFolder);
            
        }

        /// <summary>
        /// The method either returns true or throws, and nothing is saved inside it. Every query
        /// declared below is deferred and runs when its foreach enumerates it. Because Remove only
        /// marks entities, re-running a query still returns rows that have already been marked.
        /// </summary>
        private async Task<bool> DocumentDeleted(ComDocument comDocument) {
            IQueryable<ComTaskNoteDocument> comTaskNotesDocument = Context.ComTaskNotesDocuments.Where(ctnd => ctnd.ComDocumentId == comDocument.ComDocumentId);
            // Using one IQueryable inside Any composes both filters into a single SQL query with
            // an EXISTS subquery rather than loading the inner set first.
            IQueryable<ComTaskNote> comTaskNotes = 
                Context.ComTaskNotes.Where(ctn => comTaskNotesDocument.Any(ctnd => ctnd.ComTaskNoteId == ctn.ComTaskNoteId));
            IQueryable<ComTaskNoteMemo> comTaskNotesMemo =
                Context.ComTaskNotesMemoes.Where(ctnm => comTaskNotes.Any(ctn => ctn.ComTaskNotesMemoId == ctnm.ComTaskNotesMemoId));

            // Blobs are matched through their version's document id, so this query covers the
            // blobs of all versions of the document.
            IQueryable<ComDocumentVersionBlob> lstComDocumentVersionBlobs =
                Context.ComDocumentVersionBlobs.Where(cdvb => cdvb.ComDocumentVersion.ComDocumentId == comDocument.ComDocumentId);
            IQueryable<ComDocumentVersion> lstComDocumentVersions = Context.ComDocumentVersions.Where(cdv => cdv.ComDocumentId == comDocument.ComDocumentId);
            IQueryable<ComAuditEntry> lstComAuditEntries
                = Context.ComAuditEntries.Where(cae => cae.ComDocumentId == comDocument.ComDocumentId);
            IQueryable<ComDocumentAttribute> lstComDocumentAttributes
                = Context.ComDocumentAttributes.Where(cda => cda.ComDocumentId == comDocument.ComDocumentId);
            IQueryable<ComDocumentDeletionPoint> lstComDocumentDeletionPoints
                = Context.ComDocumentDeletionPoints.Where(cdd => cdd.ComDocumentId == comDocument.ComDocumentId);
            IQueryable<ComDocumentDeleted> lstComDocumentsDeleteds
                = Context.ComDocumentsDeleteds.Where(cdd => lstComDocumentDeletionPoints.Any(cddp => cddp.DocumentDeletionPointId == cdd.DocumentDeletionPointId));

            // Task documents anchor a chain of queries: history entries and participants hang off
            // them, and the private, public, closed and open task rows hang off the participants.
            IQueryable<ComTaskDocument> lstComTaskDocuments = Context.ComTaskDocuments.Where(ctd => ctd.ComDocumentId == comDocument.ComDocumentId);
            IQueryable<ComTaskHistoryEntry> lstComTaskHistoryEntries = 
                Context.ComTaskHistoryEntries.Where(the => lstComTaskDocuments.Any(ctd => ctd.ComTaskDocumentId == the.ComTaskDocumentId));
            IQueryable<ComTaskParticipant> lstComTaskParticipants = 
                Context.ComTaskParticipants.Where(ctp => lstComTaskDocuments.Any(ctd => ctd.ComTaskDocumentId == ctp.ComTaskDocumentId));
            IQueryable<ComTaskPrivate> lstComTaskPrivates = 
                Context.ComTasksPrivate.Where(ctp => lstComTaskParticipants.Any(p => ctp.ComTaskParticipantId == p.ComTaskParticipantId));
            IQueryable<ComTaskPublic> lstComTaskPublics = 
                Context.ComTasksPublic.Where(ctp => lstComTaskParticipants.Any(p => ctp.ComTaskParticipantId == p.ComTaskParticipantId));
            IQueryable<ComTaskClosed> lstComTaskClosed =
                Context.ComTasksClosed.Where(ctc => lstComTaskParticipants.Any(ctp => ctp.ComTaskParticipantId == ctc.ComTaskParticipantId));
            IQueryable<ComTaskOpen> lstComTaskOpen =
                Context.ComTasksOpen.Where(cto => lstComTaskParticipants.Any(ctp => ctp.ComTaskParticipantId == cto.ComTaskParticipantId));
            IQueryable<ComDocument> lstComDocumentSource = Context.ComDocuments.Where(cd => cd.ComDocumentSourceId == comDocument.ComDocumentId);
            IQueryable<ComTask> lstComTaskChildren = Context.ComTasks.Where(ct => ct.ComDocumentId == comDocument.ComDocumentId);

            try {

                // Remove all the document notes
                foreach (ComTaskNoteDocument comTaskNoteDocument in comTaskNotesDocument) {
                    // FirstOrDefault yields null when no note matches. In that case the memo
                    // lookup is skipped, and only the note-document link is removed.
                    ComTaskNote comTaskNote = comTaskNotes.Where(ctn => ctn.ComTaskNoteId == comTaskNoteDocument.ComTaskNoteId).FirstOrDefault<ComTaskNote>();
                    if (comTaskNote != null) {
                        ComTaskNoteMemo comTaskConMem = comTaskNotesMemo.Where(ctnm => ctnm.ComTaskNotesMemoId == comTaskNote.ComTaskNotesMemoId).FirstOrDefault<ComTaskNoteMemo>();
                        if (comTaskConMem != null) {
                            this.Context.ComTaskNotesMemoes.Remove(comTaskConMem);
                        }
                        this.Context.ComTaskNotes.Remove(comTaskNote);
                    }
                    this.Context.ComTaskNotesDocuments.Remove(comTaskNoteDocument);
                }

                // Remove all the document versions
                foreach (ComDocumentVersion comDocumentVersion in lstComDocumentVersions) {
                    // The blob query is keyed by document, not by this version, so each pass
                    // enumerates every blob of the document.
                    foreach (ComDocumentVersionBlob comDocumentVersionBlap in lstComDocumentVersionBlobs) {
                        this.Context.ComDocumentVersionBlobs.Remove(comDocumentVersionBlap);
                    }
                    this.Context.ComDocumentVersions.Remove(comDocumentVersion);
                }

                // Remove all document audit entries
                foreach (ComAuditEntry comAuditEntry in lstComAuditEntries) {
                    this.Context.ComAuditEntries.Remove(comAuditEntry);
                }

                // Remove all document attributes
                foreach (ComDocumentAttribute comDocumentAttribute in lstComDocumentAttributes) {
                    this.Context.ComDocumentAttributes.Remove(comDocumentAttribute);
                }

                // We can remove the document deletion restore function as we just need them once
                foreach (ComDocumentDeleted comDocumentDeleted in lstComDocumentsDeleteds) {
                    this.Context.ComDocumentsDeleteds.Remove(comDocumentDeleted);
                }

                // The deleted-document records are handled before the deletion points because
                // their query filters through these deletion points.
                foreach (ComDocumentDeletionPoint comDocumentDeletionPoint in lstComDocumentDeletionPoints) {
                    this.Context.ComDocumentDeletionPoints.Remove(comDocumentDeletionPoint);
                }

                // When we delete a task, the dependencies are stored so that the task can be restored
                // we don't need that, so we remove all the dependencies from the context, that will 
                // preventing the dependecies storage
                foreach (ComTaskDocument comTaskDocument in lstComTaskDocuments) {
                    // As with blobs, the history, participant and task-state queries are keyed by
                    // all task documents of this document, not by the current loop item.
                    foreach (ComTaskHistoryEntry comTaskHistoryEntry in lstComTaskHistoryEntries) {
                        this.Context.ComTaskHistoryEntries.Remove(comTaskHistoryEntry);
                    }
                    foreach (ComTaskParticipant comTaskParticipant in lstComTaskParticipants) {
                        foreach (ComTaskPrivate comTaskPrivate in lstComTaskPrivates) {
                            this.Context.ComTasksPrivate.Remove(comTaskPrivate);
                        }
                        foreach (ComTaskPublic comTaskPublic in lstComTaskPublics) {
                            this.Context.ComTasksPublic.Remove(comTaskPublic);
                        }
                        foreach (ComTaskClosed comTaskClosed in lstComTaskClosed) {
                            this.Context.ComTasksClosed.Remove(comTaskClosed);
                        }
                        foreach (ComTaskOpen comTaskOpen in lstComTaskOpen) {
                            this.Context.ComTasksOpen.Remove(comTaskOpen);
                        }
                        this.Context.ComTaskParticipants.Remove(comTaskParticipant);
                    }
                    this.Context.ComTaskDocuments.Remove(comTaskDocument);
                }

                // Remove all sources (Documents which uses the to be deleted one as a template)
                foreach (ComDocument comDocumentSource in lstComDocumentSource) {
                    // Documents that used this one as a template are kept; only their source
                    // reference is cleared, and that change is saved with the rest.
                    comDocumentSource.ComDocumentSourceId = null;
                }

                // Remove all tasks which where created from this document
                foreach (ComTask comtask in lstComTaskChildren) {
                    this.Context.ComTasks.Remove(comtask);
                }
                // The document is marked last, after every dependent row and reference found above
                // has been queued.
                this.Context.ComDocuments.Remove(comDocument);


            }
            catch (Exception ex) {
                throw ex;
            }
            return true;
        }
    }

}
