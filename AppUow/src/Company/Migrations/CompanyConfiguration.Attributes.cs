/*
 * Seeds the ComAttributes table with a fixed catalogue of built-in attribute definitions and
 * writes them in one batch. Each row is upserted by its Name through Entity Framework's
 * AddOrUpdate: a Name not yet stored is inserted, and a stored Name has its other columns reset to
 * the values written here. The rows fall into groups: a few with neither an object kind nor an
 * external code, the FOLDER rows, the DOCUMENT and TASK rows, and rows tagged with a short
 * external application code that also prefixes their Name. Nothing reaches the database until the
 * single SaveChanges at the end.
 */
using System.Data.Entity.Migrations;
using AppModel.Company;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        /// <summary>
        /// The caller supplies the context; the method neither creates nor disposes it. Each
        /// AddOrUpdate call queries the database for its Name when it runs, but the insert or
        /// update it decides on stays pending in the context until SaveChanges. Those lookups see
        /// only committed rows, not entities added earlier in this method, so a Name listed twice
        /// here would be inserted twice. The method only adds or updates and never deletes:
        /// removing an entry from this list leaves the stored row as it is, and renaming one adds a
        /// new row beside the old one.
        /// </summary>
        public void SeedAttirbutes(CompanyDbContext context)
        {
            // p => p.Name is the match key. On an empty table the first run inserts TAG. On every
            // later run the stored TAG row is found and its columns are overwritten from this
            // initializer. AddOrUpdate copies every property of the supplied object, not just the
            // ones set here. TAG sets neither ApplicableObjectKind nor ComExternalApplicationCd,
            // so both are written back as whatever ComAttribute holds when they are left unset,
            // replacing any stored value. If the table holds two rows named TAG, the single-row
            // lookup throws.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "TAG", ComAtomicDataTypeId = 0L, IsBuiltIn = true,IsAvailableForManualAddition = false});
            // Every row whose Name starts with FOLDER sets ApplicableObjectKind to 2, and no other
            // row in the list uses 2. Worked example: if FOLDER CATEGORY's kind were changed to 1
            // directly in the database, the next run would find the row by Name and set it back to
            // 2 at SaveChanges. A value changed by hand in any column written here therefore lasts
            // only until this method runs again.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER CATEGORY", ComAtomicDataTypeId = 0L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER NAME", ComAtomicDataTypeId = 0L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            // Exactly the rows whose Name ends in DATE or Date carry ComAtomicDataTypeId 1; here
            // that covers the creation, deletion, restoration and archival rows of this group.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER CREATION DATE", ComAtomicDataTypeId = 1L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            // Each FOLDER ... BY row follows its DATE row and takes type id 0. The two are
            // separate rows with separate keys, so editing or dropping one entry changes nothing
            // about the other.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER CREATED BY", ComAtomicDataTypeId = 0L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER COLOUR", ComAtomicDataTypeId = 0L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER DELETION DATE", ComAtomicDataTypeId = 1L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER DELETED BY", ComAtomicDataTypeId = 0L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER RESTORATION DATE", ComAtomicDataTypeId = 1L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            // Property order inside an object initializer has no effect. Each assignment runs
            // before AddOrUpdate receives the object, so this row is stored the same way as its
            // neighbours with the order swapped.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER RESTORED BY", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 2, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER ARCHIVAL DATE", ComAtomicDataTypeId = 1L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "FOLDER ARCHIVED BY", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 2, IsBuiltIn = true, IsAvailableForManualAddition = false });
            // FOLDER HAS NOTES and DOCUMENT HAS NOTES are the only two rows that use
            // ComAtomicDataTypeId 2.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER HAS NOTES", ComAtomicDataTypeId = 2L, ApplicableObjectKind = 2, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER STATUS", ComAtomicDataTypeId = 0L, IsBuiltIn = true,ApplicableObjectKind = 2, IsAvailableForManualAddition = false});
            // FOLDER ID, DOCUMENT SIZE and DOCUMENT ID are the only rows with ComAtomicDataTypeId
            // 3. Each of these three rows also sets an ApplicableObjectKind: 2 here, 1 for the
            // other two.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FOLDER ID", ComAtomicDataTypeId = 3L, ApplicableObjectKind = 2, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // From here through DOCUMENT CHECKOUT LOCATION, every DOCUMENT row sets
            // ApplicableObjectKind to 1, as do EmailAttachment and every TASK row further down.
            // Each of these rows sets IsAvailableForManualAddition to false, matching the FOLDER
            // rows and TAG.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT CLASS", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT TYPE", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT NAME", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT DESCRIPTION", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // DOCUMENT CREATION DATE and DOCUMENT UPLOAD DATE are two separate keys, each with
            // type id 1. Only DOCUMENT UPLOAD DATE is followed by a BY row.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT CREATION DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT UPLOAD DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT UPLOADED BY", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT MODIFICATION DATE", ComAtomicDataTypeId = 1L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT MODIFIED BY", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT DELETION DATE", ComAtomicDataTypeId = 1L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT DELETED BY", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // The three lock rows sit between DELETED BY and ARCHIVE LOCATION. Their position has
            // no effect, because each call is matched by Name alone. Reordering these lines
            // changes only the order in which entities are queued, not which rows end up stored.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "DOCUMENT LOCK TYPE", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "DOCUMENT LOCKING DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "DOCUMENT LOCKED BY", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "DOCUMENT ARCHIVE LOCATION", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "DOCUMENT EXTENSION", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            // The L suffix makes each type id a long literal. The ComAtomicDataTypeId property
            // must therefore accept a long, since a property of type int would not compile against
            // these assignments.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "DOCUMENT SIZE", ComAtomicDataTypeId = 3L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT ARCHIVAL DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT ARCHIVED BY", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT RESTORATION DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT RESTORED BY", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT HAS NOTES", ComAtomicDataTypeId = 2L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT STATUS", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT ID", ComAtomicDataTypeId = 3L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // DOCUMENT CHECKOUT LOCATION closes the run of DOCUMENT rows with kind 1. Its values
            // follow the same pattern as DOCUMENT ARCHIVE LOCATION: type id 0, not built for
            // manual addition.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "DOCUMENT CHECKOUT LOCATION", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // EmailId, PhoneNumber and ExternalDatabase are the only rows that set
            // IsAvailableForManualAddition to true without also naming an external application
            // code. Like TAG, they leave ApplicableObjectKind unset.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "EmailId", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = true }); //global
            // EmailAttachment has no FOLDER or DOCUMENT prefix and no external code, yet it takes
            // ApplicableObjectKind 1 and false for manual addition, the same values as the
            // DOCUMENT rows.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "EmailAttachment", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // TASK rows use ApplicableObjectKind 1 rather than a kind of their own. They are
            // spread across the list, with TASK KIND, TASK SUPERVISOR and TASK PRIORITY further
            // down, but the stored result is the same as if they were adjacent. Each date row here
            // takes type id 1, following the Name rule.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "TASK START DATE", ComAtomicDataTypeId = 1L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "TASK DUE DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "TASK COMPLETION DATE", ComAtomicDataTypeId = 1L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "TASK STATUS", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "TASK PARTICIPANT", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "TASK OWNER", ComAtomicDataTypeId = 0L,ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false});
            // PhoneNumber, like EmailId, sets neither ApplicableObjectKind nor
            // ComExternalApplicationCd. A rerun therefore writes ComAttribute's unset values for
            // both over whatever the stored PhoneNumber row holds.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "PhoneNumber", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "ExternalDatabase", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = true });
            // Each external-application row sets ComExternalApplicationCd to the same code that
            // begins its Name before the hyphen. In every such group, rows whose Name ends in
            // UniqueHandle set IsAvailableForManualAddition to false, and every other row carrying
            // a code sets it to true. The WB group has one handle row followed by nine rows open
            // to manual addition.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-ClientUniqueHandle", ComExternalApplicationCd = "WB", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "WB-ClientCode",  ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-ClientName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-ClientServicer", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "WB-PolicyClass", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-PolicyClassDescription", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-PolicyNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-AltClaimNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "WB-UWClaimNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "WB-ClaimNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "WB", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // The BA group has two handle rows, this one and BA-SubAgentUniqueHandle. Both are
            // false for manual addition, while each of the ten other BA rows is true.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-ClientUniqueHandle", ComExternalApplicationCd = "BA", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-ClientNo_IDX", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-ClientName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "BA-ClientExecutive", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-SubAgentUniqueHandle", ComExternalApplicationCd = "BA", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-SubAgentNo_IDX", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "BA-SubAgentName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-PolicyClassCode", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-PolicyClass", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-PolicyNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "BA-MemoNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // BA-ClaimNumber matches the tail of WB-ClaimNumber and of the ClaimNumber rows in
            // later groups. Only the code prefix keeps these Names distinct, and that distinct
            // Name is all that AddOrUpdate matches on.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "BA-ClaimNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "BA", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // TASK KIND is placed among the external groups but still takes kind 1 and false for
            // manual addition like the other TASK rows. Its position only affects when its lookup
            // query runs.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "TASK KIND", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            // FOLDER LINK STATUS is the one FOLDER row outside the block above. It still carries
            // ApplicableObjectKind 2, keeping the rule that every FOLDER-prefixed row, and only
            // those rows, uses 2.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "FOLDER LINK STATUS", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 2, IsBuiltIn = true, IsAvailableForManualAddition = false });
            // The FT group opens with its handle row, false for manual addition, followed by five
            // rows that are true.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "FT-CompanyUniqueHandle", ComExternalApplicationCd = "FT", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "FT-CompanyCode", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "FT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FT-CompanyName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "FT", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "FT-ClaimantName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "FT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "FT-ClaimNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "FT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "FT-ClaimantNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "FT", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // The RC group repeats the FT field names except that RC-InsuredName takes the place
            // of ClaimantNumber. Because the prefixes differ, RC rows never match FT rows on the
            // Name key.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "RC-CompanyUniqueHandle", ComExternalApplicationCd = "RC", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "RC-CompanyCode", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "RC", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "RC-CompanyName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "RC", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "RC-ClaimantName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "RC", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "RC-ClaimNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "RC", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "RC-InsuredName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "RC", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // The IN group starts here with its handle row. Two further IN rows, IN-ClientBranchId
            // and IN-ClientSalesTeamId, appear after the GL block and carry the same code and
            // prefix.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClientUniqueHandle", ComExternalApplicationCd = "IN", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClientId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "IN-ClientName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-AuthorisedRepId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-PolicyClassOfRiskId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-PolicyClassOfRiskName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "IN-PolicyId", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-PolicyNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClaimId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClaimDescription", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "IN-InsurerClaimsRef", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClientRef", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // TASK SUPERVISOR and TASK PRIORITY follow the TASK pattern: kind 1, type id 0, false
            // for manual addition, and no external code.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "TASK SUPERVISOR", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1,IsBuiltIn = true, IsAvailableForManualAddition = false});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "TASK PRIORITY", ComAtomicDataTypeId = 0L, ApplicableObjectKind = 1, IsBuiltIn = true, IsAvailableForManualAddition = false });
            // The PT group has a single handle row followed by six rows open to manual addition,
            // each with type id 0.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "PT-ClientUniqueHandle", ComExternalApplicationCd = "PT", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "PT-ClientCode", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "PT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "PT-ClientName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "PT", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "PT-ClientType", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "PT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "PT-Product", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "PT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "PT-PolicyNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "PT", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "PT-ClaimNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "PT", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // SF-UniqueHandle has no entity word between the code and UniqueHandle, but it still
            // ends in UniqueHandle and follows that group's rule: false for manual addition.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-UniqueHandle", ComExternalApplicationCd = "SF", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-AccountId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-AccountName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-Type", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-TradingAs", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "SF-LegalEntityName", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-State", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "SF-Country", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "SF", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // The GL group holds five handle rows: Associate, Licence, Permission, Case and Event.
            // Each handle is false for manual addition, and every GL row after a handle is true.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-AssociateUniqueHandle", ComExternalApplicationCd = "GL", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-AssociateNo_IDX", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-AssociateName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-AssociateEmail", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-AssociateWorkPhone", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-AssociateHomePhone", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-AssociateMobilePhone", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-AssociateHunterAccreditation", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // The Licence rows start a pattern used by the Permission, Case and Event rows too.
            // Each date appears as a Date row and a DateString row.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-LicenceUniqueHandle", ComExternalApplicationCd = "GL", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-LicenceNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-LicenceType", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-LicenceStatus", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // GL-LicenceStartDate takes type id 1 because its Name ends in Date, while its twin
            // GL-LicenceStartDateString on the next line takes 0. They are two rows with two keys,
            // so adding or removing one leaves the other untouched.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-LicenceStartDate", ComAtomicDataTypeId = 1L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-LicenceStartDateString", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-LicenceEndDate", ComAtomicDataTypeId = 1L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-LicenceEndDateString", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // The Permission rows repeat the Licence layout: a handle, descriptive rows with type
            // id 0, then start and end dates each paired with a DateString row.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-PermissionUniqueHandle", ComExternalApplicationCd = "GL", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-PermissionNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-PermissionArea", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-PermissionAreaDescription", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-PermissionStartDate", ComAtomicDataTypeId = 1L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-PermissionStartDateString", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-PermissionEndDate", ComAtomicDataTypeId = 1L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-PermissionEndDateString", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // In the Case rows, GL-CaseCreateDate and GL-CaseFinaliseDate take type id 1, and
            // their DateString twins take 0.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseUniqueHandle", ComExternalApplicationCd = "GL", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseStatusDescription", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CasePoliceCaseNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-CaseOtherAgencyNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseOfficer", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseOfficerName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseCreateDate", ComAtomicDataTypeId = 1L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-CaseCreateDateString", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseFinaliseDate", ComAtomicDataTypeId = 1L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-CaseFinaliseDateString", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // The Event rows follow the Case layout, with start and end dates in place of create
            // and finalise dates, and the same Date and DateString pairing.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventUniqueHandle", ComExternalApplicationCd = "GL", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventNumber", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventTypeDescription", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventGLURegionDescription", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-EventOfficer", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventOfficerName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventStartDate", ComAtomicDataTypeId = 1L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventStartDateString", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "GL-EventEndDate", ComAtomicDataTypeId = 1L,ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true});
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "GL-EventEndDateString", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "GL", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // These two IN rows sit apart from the earlier IN block but share its code and prefix
            // and follow the same rule: not a handle, so true for manual addition. Their place in
            // the list changes nothing about what is stored.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClientBranchId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "IN-ClientSalesTeamId", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "IN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // The EN group has one handle row followed by three rows open to manual addition. Like
            // every external group here, it leaves ApplicableObjectKind unset, so reruns rewrite
            // that column with ComAttribute's unset value.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "EN-InsuredUniqueHandle", ComExternalApplicationCd = "EN", ComAtomicDataTypeId = 0L, IsBuiltIn = true, IsAvailableForManualAddition = false });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "EN-InsuredName", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "EN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute { Name = "EN-ProductReference", ComAtomicDataTypeId = 0L, ComExternalApplicationCd = "EN", IsBuiltIn = true, IsAvailableForManualAddition = true });
            // EN-PolicyNumber is the last row queued. Any new attribute has to be added before the
            // SaveChanges below, or its AddOrUpdate would leave an entity pending in the context
            // without writing it.
            context.ComAttributes.AddOrUpdate(p => p.Name, new ComAttribute {Name = "EN-PolicyNumber", ComAtomicDataTypeId = 0L,ComExternalApplicationCd = "EN", IsBuiltIn = true, IsAvailableForManualAddition = true});
            // All the inserts and updates queued above are sent in this one SaveChanges, which
            // Entity Framework runs inside a single transaction. If any row fails, for example on
            // a database constraint, the whole batch is rolled back and none of the rows is
            // stored. The exception is not caught here, so it reaches the caller.
            context.SaveChanges();
        }
    }
}
