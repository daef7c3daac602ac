using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppModel.Company;
using AppUow.Company;

namespace AppUow.Helpers
{
    /// <summary>
    /// Keeps a document's built-in attribute rows ("DOCUMENT ...", EmailAttachment, EmailId) and the
    /// ComDocument columns that mirror them (CreatedDatetime, ModifiedBy, ModificationDateTime,
    /// UploadedBy, UploadedDatetime, DocumentSize, HasAttachments) in step.
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// Gives a new document a row for every built-in DOCUMENT attribute (the lock, deletion,
        /// restoration and archive rows empty, as the later operations update them in place), one
        /// EmailAttachment row per attachment name and one EmailId row per mail id, and saves.
        /// The callers pass the content length as <paramref name="comDocumentVersionNo"/>, the
        /// attachment names as <paramref name="lstAllowableFileExtensions"/> and the mail ids as
        /// <paramref name="lstVisibilitySids"/>. With <paramref name="isCreateMode"/> the rows the
        /// caller has already written keep their values; otherwise they take the values given here.
        /// </summary>
        public static void AddComDocumentDefaultAttributes(CompanyDbContext context, ComDocument comDocument, string comDocumentDescription, string comDocumentCategoryTypeCd,
            long comDocumentVersionNo, DateTimeOffset? creationDate, DateTimeOffset? modificationDate, string comUserSysName, string createdOrModifiedBy,
            IEnumerable<string> lstAllowableFileExtensions, IEnumerable<string> lstVisibilitySids, bool isCreateMode)
        {
            var now = DateTimeOffset.UtcNow;
            var userName = CompanyRepository.GetCleanValue(createdOrModifiedBy);
            var className = context.ComDocumentClasses.AsNoTracking().Where(p => p.Id == comDocument.ComDocumentClassId).Select(p => p.Name).FirstOrDefault();
            var extension = context.ComDocumentExtensions.AsNoTracking().Where(p => p.Id == comDocument.ComDocumentExtensionId).Select(p => p.Name).FirstOrDefault()
                            ?? Path.GetExtension(comDocument.Name ?? "");

            var values = new Dictionary<string, Action<ComDocumentAttribute>>
            {
                { "DOCUMENT NAME", a => a.StringValue = CompanyRepository.GetCleanValue(comDocument.Name) },
                { "DOCUMENT DESCRIPTION", a => a.StringValue = CompanyRepository.GetCleanValue(comDocumentDescription) },
                { "DOCUMENT TYPE", a => a.StringValue = CompanyRepository.GetCleanValue(comDocumentCategoryTypeCd) },
                { "DOCUMENT CLASS", a => a.StringValue = CompanyRepository.GetCleanValue(className) },
                { "DOCUMENT EXTENSION", a => a.StringValue = CompanyRepository.GetCleanValue(extension) },
                { "DOCUMENT SIZE", a => a.IntegerValue = comDocumentVersionNo },
                { "DOCUMENT ID", a => a.IntegerValue = comDocument.Id },
                { "DOCUMENT STATUS", a => a.StringValue = "LIVE" },
                { "DOCUMENT HAS NOTES", a => a.BooleanValue = false },
                { "DOCUMENT CREATION DATE", a => a.DateTimeValue = creationDate },
                { "DOCUMENT MODIFICATION DATE", a => a.DateTimeValue = modificationDate },
                { "DOCUMENT MODIFIED BY", a => a.StringValue = userName },
                { "DOCUMENT UPLOAD DATE", a => a.DateTimeValue = now },
                { "DOCUMENT UPLOADED BY", a => a.StringValue = userName },
            };

            var existing = ExistingRows(context, comDocument.Id);
            var attributes = context.ComAttributes.AsNoTracking().Where(p => p.IsBuiltIn && p.Name.StartsWith("DOCUMENT ")).ToList();
            foreach (var attribute in attributes)
            {
                var row = existing.FirstOrDefault(p => p.ComAttributeId == attribute.Id);
                if (row == null)
                {
                    row = AddRow(context, comDocument, attribute.Id);
                }
                else if (isCreateMode)
                {
                    continue;
                }

                if (values.TryGetValue(attribute.Name, out var setValue))
                    setValue(row);
            }

            var attachmentNames = (lstAllowableFileExtensions ?? Enumerable.Empty<string>()).ToList();
            ReplaceRows(context, comDocument, existing, "EmailAttachment", attachmentNames, !isCreateMode);
            ReplaceRows(context, comDocument, existing, "EmailId", (lstVisibilitySids ?? Enumerable.Empty<string>()).ToList(), !isCreateMode);

            var createdRow = existing.Concat(context.ComDocumentAttributes.Local.Where(p => p.ComDocumentId == comDocument.Id))
                .FirstOrDefault(p => attributes.Any(a => a.Id == p.ComAttributeId && a.Name == "DOCUMENT CREATION DATE"));
            foreach (var document in Instances(context, comDocument))
            {
                document.CreatedDatetime = createdRow?.DateTimeValue ?? creationDate;
                document.ModificationDateTime = modificationDate;
                document.ModifiedBy = userName;
                document.UploadedBy = userName;
                document.UploadedDatetime = now;
                document.DocumentSize = comDocumentVersionNo;
                document.HasAttachments = attachmentNames.Count > 0;
            }

            context.SaveChanges();
        }

        /// <summary>
        /// After a new version: the size, modification date and modifier (and the document type when
        /// given) on the attribute rows and the document. The caller saves.
        /// </summary>
        public static void SyncComDocumentAttributesOverwrite(CompanyRepository repository, ComDocument comDocument, string comDocumentCategoryTypeCd, long contentLength,
            DateTimeOffset modificationDate, string modifiedBy)
        {
            var context = repository.Context;
            var userName = CompanyRepository.GetCleanValue(modifiedBy);

            SetValue(context, comDocument, "DOCUMENT SIZE", a => a.IntegerValue = contentLength);
            SetValue(context, comDocument, "DOCUMENT MODIFICATION DATE", a => a.DateTimeValue = modificationDate);
            SetValue(context, comDocument, "DOCUMENT MODIFIED BY", a => a.StringValue = userName);
            if (comDocumentCategoryTypeCd != null)
                SetValue(context, comDocument, "DOCUMENT TYPE", a => a.StringValue = CompanyRepository.GetCleanValue(comDocumentCategoryTypeCd));

            foreach (var document in Instances(context, comDocument))
            {
                document.DocumentSize = contentLength;
                document.ModificationDateTime = modificationDate;
                document.ModifiedBy = userName;
            }
        }

        /// <summary>
        /// For a document made before its attributes were kept: adds the built-in rows it lacks,
        /// replaces its EmailAttachment and EmailId rows with the names and ids found when its
        /// preview was made, and saves.
        /// </summary>
        public static void SyncComDocumentAttributesOverwriteForOldDocuments(CompanyRepository repository, ComDocument comDocument, IEnumerable<string> attachmentNames, IEnumerable<string> mailIds)
        {
            var context = repository.Context;
            var existing = ExistingRows(context, comDocument.Id);
            var attributes = context.ComAttributes.AsNoTracking().Where(p => p.IsBuiltIn && p.Name.StartsWith("DOCUMENT ")).ToList();
            foreach (var attribute in attributes.Where(a => existing.All(p => p.ComAttributeId != a.Id)))
            {
                var row = AddRow(context, comDocument, attribute.Id);
                if (attribute.Name == "DOCUMENT NAME")
                    row.StringValue = CompanyRepository.GetCleanValue(comDocument.Name);
                else if (attribute.Name == "DOCUMENT ID")
                    row.IntegerValue = comDocument.Id;
                else if (attribute.Name == "DOCUMENT STATUS")
                    row.StringValue = "LIVE";
            }

            var names = (attachmentNames ?? Enumerable.Empty<string>()).ToList();
            ReplaceRows(context, comDocument, existing, "EmailAttachment", names, true);
            ReplaceRows(context, comDocument, existing, "EmailId", (mailIds ?? Enumerable.Empty<string>()).ToList(), true);
            foreach (var document in Instances(context, comDocument))
                document.HasAttachments = names.Count > 0;

            context.SaveChanges();
        }

        /// <summary>The given document and, when that one is not the instance the context tracks, the tracked one.</summary>
        private static IEnumerable<ComDocument> Instances(CompanyDbContext context, ComDocument comDocument)
        {
            yield return comDocument;
            var tracked = context.ComDocuments.Local.FirstOrDefault(p => p.Id == comDocument.Id) ?? context.ComDocuments.Find(comDocument.Id);
            if (tracked != null && !ReferenceEquals(tracked, comDocument))
                yield return tracked;
        }

        /// <summary>The document's attribute rows, saved or only added to the context so far.</summary>
        private static List<ComDocumentAttribute> ExistingRows(CompanyDbContext context, long comDocumentId)
        {
            return context.ComDocumentAttributes.Where(p => p.ComDocumentId == comDocumentId).ToList()
                .Concat(context.ComDocumentAttributes.Local.Where(p => p.ComDocumentId == comDocumentId))
                .Distinct()
                .ToList();
        }

        private static ComDocumentAttribute AddRow(CompanyDbContext context, ComDocument comDocument, long comAttributeId)
        {
            var row = new ComDocumentAttribute { ComDocumentId = comDocument.Id, ComAttributeId = comAttributeId };
            context.ComDocumentAttributes.Add(row);
            if (comDocument.ComDocumentAttributes != null && !comDocument.ComDocumentAttributes.Contains(row))
                comDocument.ComDocumentAttributes.Add(row);
            return row;
        }

        /// <summary>One row per value for a repeated attribute; with <paramref name="replace"/> the old rows go first.</summary>
        private static void ReplaceRows(CompanyDbContext context, ComDocument comDocument, List<ComDocumentAttribute> existing, string attributeName, List<string> values, bool replace)
        {
            var attribute = context.ComAttributes.AsNoTracking().FirstOrDefault(p => p.Name == attributeName);
            if (attribute == null)
                return;
            var rows = existing.Where(p => p.ComAttributeId == attribute.Id).ToList();
            if (rows.Count > 0 && !replace)
                return;
            foreach (var row in rows)
            {
                comDocument.ComDocumentAttributes?.Remove(row);
                context.ComDocumentAttributes.Remove(row);
            }

            foreach (var value in values)
                AddRow(context, comDocument, attribute.Id).StringValue = CompanyRepository.GetCleanValue(value);
        }

        private static void SetValue(CompanyDbContext context, ComDocument comDocument, string attributeName, Action<ComDocumentAttribute> setValue)
        {
            var attribute = context.ComAttributes.AsNoTracking().FirstOrDefault(p => p.Name == attributeName);
            if (attribute == null)
                return;
            var row = ExistingRows(context, comDocument.Id).FirstOrDefault(p => p.ComAttributeId == attribute.Id)
                      ?? AddRow(context, comDocument, attribute.Id);
            setValue(row);
        }
    }
}
