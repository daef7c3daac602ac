/*
 * Adds SQL Server full-text search over folder and document names and removes it again on
 * downgrade. Up and Down only forward to UpExtension and DownExtension, which send raw SQL through
 * DbMigration.Sql. UpExtension first builds a full-text catalog and index for ComFolder and for
 * ComDocument, then creates two table-valued functions whose CONTAINSTABLE calls read those
 * indexes. The folder function returns matching folders among the ComFolderLine children it
 * reaches, and it takes @objectKind but never reads it. The document function returns matching
 * documents held in those child folders. DownExtension drops each full-text index before its
 * catalog, then drops both functions if they exist.
 */
namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00017 : DbMigration
    {
        /// <summary>
        /// Entry point the Entity Framework migrator calls when moving the database forward past
        /// this migration; it holds no schema change of its own.
        /// </summary>
        public override void Up()
        {
            // All upgrade work lives in UpExtension, which is public, so it can also be called
            // directly on an instance; keep it in step with DownExtension, which undoes it.
            UpExtension();
        }
        
        public void UpExtension()
        {
            // Accent-insensitive catalog, so a search for resume also matches résumé. The index on
            // ComFolder.Name breaks words by the rules for language 1033 (English) and is keyed on
            // PK_dbo.ComFolder, a name that must match the table's primary key exactly.
            // CONTAINSTABLE returns those key values in its [KEY] column, which is why the search
            // functions join k.[key] to the folder Id. SQL Server refuses these full-text
            // statements inside a user transaction, so suppressTransaction is true. As a result, a
            // later failure in this migration does not roll back the catalog and index.
            Sql(@"
                CREATE FULLTEXT CATALOG [FolderName] WITH ACCENT_SENSITIVITY = OFF
                GO

                CREATE FULLTEXT INDEX ON ComFolder
                (   
	                Name Language 1033
                )   
  
                KEY INDEX [PK_dbo.ComFolder] ON FolderName;   
                GO  
                ", suppressTransaction: true);

            // Same setup for ComDocument.Name, in its own catalog and keyed on PK_dbo.ComDocument.
            // The document search function joins CONTAINSTABLE's [KEY] to ComDocument.Id. If the
            // previous call succeeded and this one fails, the FolderName catalog stays in place
            // outside any transaction. A rerun of Up then stops at CREATE FULLTEXT CATALOG
            // [FolderName], because that catalog already exists.
            Sql(@"
                CREATE FULLTEXT CATALOG [DocumentName] WITH ACCENT_SENSITIVITY = OFF
                GO

                CREATE FULLTEXT INDEX ON ComDocument
                (   
	                Name Language 1033
                )   
  
                KEY INDEX [PK_dbo.ComDocument] ON DocumentName;   
                GO  
            ", suppressTransaction: true);


            //  USER DEFINED FUNCTIONS

            Sql(@"

                CREATE FUNCTION [dbo].[fnComFolderNameFreeTextSearch]
                (
	                @comUserId nvarchar(255),
	                @startFolderId bigint,
	                @classCategoryId bigint,
	                @objectState int,
					@objectKind int, --(0)
                    @searchString nvarchar(1000)
                )
                RETURNS @rtnTable TABLE 
                (
                    Id BigInt NOT NULL
                )AS
                BEGIN
	                DECLARE @TempTable table (id bigint)
	
                    DECLARE @startFolderIdPath nvarchar(255)
                    DECLARE @kount BigInt = 0
	                DECLARE @comFolder table (id bigint)
	                DECLARE @accessibleFolderIds table (id bigint)
	                DECLARE @comFolders2 table (id bigint, idPath nvarchar(255))
    
					SET @searchString = '""' + @searchString + '*' + '""'

                    select @startFolderIdPath = IdPath
                    from comfolder
                    where id = @startFolderId

                    insert into @accessibleFolderIds
                    select distinct ComFolderId from
                    (
                        select y.ComFolderId
                        from ComUserFolderRole y
                        where y.ComUserSid = @comUserId
                        union all
                        select y.ComFolderId
                        from ComGroupFolderRole y
                        join ComUserGroup x on y.ComGroupId = x.ComGroupId
                        where x.ComUserSid = @comUserId
                    ) a

                    select @kount = count(*)
                    from @accessibleFolderIds a
                    join ComFolder b on a.id = b.Id
                    where (@startFolderIdPath like b.IdPath + '%')

                    if (@kount = 1)
                    begin
                        if (@classCategoryId = 0)
                        begin
                            if (@objectState = 1)
                            begin
                                insert into @TempTable
                                select top 1000 b.Id
                                from ComFolderLine x
                                join ComFolder a on x.ChildFolderId = a.Id
                                join ComFolderLive aa on a.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = a.id
                                join ComFolder b on a.Id = b.Id
                                where x.ParentFolderId = @startFolderId
                            end
							else if (@objectState = 2)
                            begin
                                insert into @TempTable
                                select top 1000 b.Id
                                from ComFolderLine x
                                join ComFolder a on x.ChildFolderId = a.Id
                                join ComFolderArchived aa on a.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = a.id
                                join ComFolder b on a.Id = b.Id
                                where x.ParentFolderId = @startFolderId
                            end
							else
                            begin
                                insert into @TempTable
                                select top 1000 b.Id
                                from ComFolderLine x
                                join ComFolder a on x.ChildFolderId = a.Id
                                join ComFolderDeleted aa on a.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = a.id
                                join ComFolder b on a.Id = b.Id
                                where x.ParentFolderId = @startFolderId
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
		                else
                        begin
                            if (@objectState = 1)
                            begin
                                insert into @TempTable
                                select top 1000 b.Id
                                from ComFolderLine x
                                join ComFolder a on x.ChildFolderId = a.Id and a.ComFolderCategoryId = @classCategoryId
                                join ComFolderLive aa on a.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = a.id
                                join ComFolder b on a.Id = b.Id
                                where x.ParentFolderId = @startFolderId
                            end
							else if (@objectState = 2)
                            begin
                                insert into @TempTable
                                select top 1000 b.Id
                                from ComFolderLine x
                                join ComFolder a on x.ChildFolderId = a.Id and a.ComFolderCategoryId = @classCategoryId
                                join ComFolderArchived aa on a.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = a.id
                                join ComFolder b on a.Id = b.Id
                                where x.ParentFolderId = @startFolderId
                            end
							else
                            begin
                                insert into @TempTable
                                select top 1000 b.Id
                                from ComFolderLine x
                                join ComFolder a on x.ChildFolderId = a.Id and a.ComFolderCategoryId = @classCategoryId
                                join ComFolderDeleted aa on a.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = a.id
                                join ComFolder b on a.Id = b.Id
                                where x.ParentFolderId = @startFolderId
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
                    end
	                else
                    begin
                        insert into @comFolders2
                        select x.Id, x.IdPath
                        from ComFolder x
                        join @accessibleFolderIds y on x.Id = y.Id
                        where x.IdPath like @startFolderIdPath + '%'

                        if (@classCategoryId = 0)
                        begin
                            if (@objectState = 1)
                            begin
                                insert into @TempTable
                                select top 1000 f.Id
                                from @comFolders2 a
                                join ComFolder y on a.Id = y.Id
                                join ComFolderLine b on y.Id = b.ParentFolderId
                                join ComFolder e on b.ChildFolderId = e.Id
                                join ComFolderLive aa on e.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = e.id
                                join ComFolder f on e.Id = f.Id
                            end
							else if (@objectState = 2)
                            begin
                                insert into @TempTable
                                select top 1000 f.Id
                                from @comFolders2 a
                                join ComFolder y on a.Id = y.Id
                                join ComFolderLine b on y.Id = b.ParentFolderId
                                join ComFolder e on b.ChildFolderId = e.Id
                                join ComFolderArchived aa on e.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = e.id
                                join ComFolder f on e.Id = f.Id
                            end
							else
                            begin
                                insert into @TempTable
                                select top 1000 f.Id
                                from @comFolders2 a
                                join ComFolder y on a.Id = y.Id
                                join ComFolderLine b on y.Id = b.ParentFolderId
                                join ComFolder e on b.ChildFolderId = e.Id
                                join ComFolderDeleted aa on e.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = e.id
                                join ComFolder f on e.Id = f.Id
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
		                else
                        begin
                            if (@objectState = 1)
                            begin
                                insert into @TempTable
                                select top 1000 f.Id
                                from @comFolders2 a
                                join ComFolder y on a.Id = y.Id
                                join ComFolderLine b on y.Id = b.ParentFolderId
                                join ComFolder e on b.ChildFolderId = e.Id and e.ComFolderCategoryId = @classCategoryId
                                join ComFolderLive aa on e.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = e.id
                                join ComFolder f on e.Id = f.Id
                            end
							else if (@objectState = 2)
                            begin
                                insert into @TempTable
                                select top 1000 f.Id
                                from @comFolders2 a
                                join ComFolder y on a.Id = y.Id
                                join ComFolderLine b on y.Id = b.ParentFolderId
                                join ComFolder e on b.ChildFolderId = e.Id and e.ComFolderCategoryId = @classCategoryId
                                join ComFolderArchived aa on e.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = e.id
                                join ComFolder f on e.Id = f.Id
                            end
							else
                            begin
                                insert into @TempTable
                                select top 1000 f.Id
                                from @comFolders2 a
                                join ComFolder y on a.Id = y.Id
                                join ComFolderLine b on y.Id = b.ParentFolderId
                                join ComFolder e on b.ChildFolderId = e.Id and e.ComFolderCategoryId = @classCategoryId
                                join ComFolderDeleted aa on e.Id = aa.Id
                                join Containstable(ComFolder, Name, @searchString) as k on k.[key] = e.id
                                join ComFolder f on e.Id = f.Id
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
                    end

                    return
                END
                GO
            ");

            // @searchString becomes a quoted prefix term, so rep turns into "rep*" and matches a
            // name containing report. Accessible folders are those the user holds a role on
            // directly or through ComUserGroup membership. If exactly one accessible folder is the
            // start folder or has an IdPath that prefixes its path, only documents in
            // ComFolderLine children of the start folder are searched. Otherwise the search covers
            // children of every accessible folder whose IdPath begins with the start path. Class 0
            // skips the ComDocumentClassId filter. objectState 1, 2 and any other value select the
            // Live, Archived and Deleted tables. objectKind 0 accepts any document, while 1, 2 and
            // any other value require a ComSimpleDocument, ComTask or ComTaskDocument row.
            Sql(@"

                CREATE FUNCTION [dbo].[fnComDocumentNameFreeTextSearch]
                (
	                @comUserId nvarchar(255),
	                @startFolderId bigint,
	                @classCategoryId bigint,
	                @objectState int,
					@objectKind int, --All(0), File(1), Task(2), TaskDocument(3),
                    @searchString nvarchar(1000)
                )
                RETURNS @rtnTable TABLE 
                (
                    Id BigInt NOT NULL
                )AS
                BEGIN
	                DECLARE @TempTable table (id bigint)
	
                    DECLARE @startFolderIdPath nvarchar(255)
                    DECLARE @kount BigInt = 0
	                DECLARE @comFolder table (id bigint)
	                DECLARE @accessibleFolderIds table (id bigint)
	                DECLARE @comFolders2 table (id bigint, idPath nvarchar(255))

					SET @searchString = '""' + @searchString + '*' + '""'

                    select @startFolderIdPath = IdPath
                    from comfolder
                    where id = @startFolderId

                    insert into @accessibleFolderIds
                    select distinct ComFolderId from
                    (
                        select y.ComFolderId
                        from ComUserFolderRole y
                        where y.ComUserSid = @comUserId
                        union all
                        select y.ComFolderId
                        from ComGroupFolderRole y
                        join ComUserGroup x on y.ComGroupId = x.ComGroupId
                        where x.ComUserSid = @comUserId

                    ) a

                    select @kount = count(*)
                    from @accessibleFolderIds a
                    join ComFolder b on a.id = b.Id
                    where (@startFolderIdPath like b.IdPath + '%')

                    if (@kount = 1)
                    begin
                        if (@classCategoryId = 0)
                        begin
                            if (@objectState = 1)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComSimpleDocument zz on a.Id = zz.Id
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComTask zz on a.Id = zz.Id
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComTaskDocument zz on a.Id = zz.Id
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
                            end
							else if (@objectState = 2)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComSimpleDocument zz on a.Id = zz.Id
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComTask zz on a.Id = zz.Id
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComTaskDocument zz on a.Id = zz.Id
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
                            end
							else
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComSimpleDocument zz on a.Id = zz.Id
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComTask zz on a.Id = zz.Id
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId
                                    join ComTaskDocument zz on a.Id = zz.Id
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
		                else
                        begin
                            if (@objectState = 1)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComSimpleDocument zz on a.Id = zz.Id
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComTask zz on a.Id = zz.Id
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComTaskDocument zz on a.Id = zz.Id
                                    join ComDocumentLive aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
                            end
							else if (@objectState = 2)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComSimpleDocument zz on a.Id = zz.Id
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComTask zz on a.Id = zz.Id
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComTaskDocument zz on a.Id = zz.Id
                                    join ComDocumentArchived aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
                            end
							else
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComSimpleDocument zz on a.Id = zz.Id
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComTask zz on a.Id = zz.Id
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 b.Id
                                    from ComFolderLine x
                                    join ComDocument a on x.ChildFolderId = a.ComFolderId and a.ComDocumentClassId = @classCategoryId
                                    join ComTaskDocument zz on a.Id = zz.Id
                                    join ComDocumentDeleted aa on a.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = a.id
                                    join ComDocument b on a.Id = b.Id
                                    where x.ParentFolderId = @startFolderId
                                end
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
                    end
	                else
                    begin
                        insert into @comFolders2
                        select x.Id, x.IdPath
                        from ComFolder x
                        join @accessibleFolderIds y on x.Id = y.Id
                        where x.IdPath like @startFolderIdPath + '%'

                        if (@classCategoryId = 0)
                        begin
                            if (@objectState = 1)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComSimpleDocument zz on e.Id = zz.Id
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComTask zz on e.Id = zz.Id
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComTaskDocument zz on e.Id = zz.Id
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
                            end
							else if (@objectState = 2)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComSimpleDocument zz on e.Id = zz.Id
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComTask zz on e.Id = zz.Id
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComTaskDocument zz on e.Id = zz.Id
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
                            end
							else
                            begin

                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComSimpleDocument zz on e.Id = zz.Id
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComTask zz on e.Id = zz.Id
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId
                                    join ComTaskDocument zz on e.Id = zz.Id
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
		                else
                        begin
                            if (@objectState = 1)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComSimpleDocument zz on e.Id = zz.Id
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComTask zz on e.Id = zz.Id
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComTaskDocument zz on e.Id = zz.Id
                                    join ComDocumentLive aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
                            end
							else if (@objectState = 2)
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComSimpleDocument zz on e.Id = zz.Id
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComTask zz on e.Id = zz.Id
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComTaskDocument zz on e.Id = zz.Id
                                    join ComDocumentArchived aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
                            end
							else
                            begin
                                if (@objectKind = 0)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 1)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComSimpleDocument zz on e.Id = zz.Id
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else if (@objectKind = 2)
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComTask zz on e.Id = zz.Id
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
								else
                                begin
                                    insert into @TempTable
                                    select top 1000 f.Id
                                    from @comFolders2 a
                                    join ComFolder y on a.Id = y.Id
                                    join ComFolderLine b on y.Id = b.ParentFolderId
                                    join ComFolder z on b.ChildFolderId = z.Id
                                    join ComDocument e on b.ChildFolderId = e.ComFolderId and e.ComDocumentClassId = @classCategoryId
                                    join ComTaskDocument zz on e.Id = zz.Id
                                    join ComDocumentDeleted aa on e.Id = aa.Id
                                    join Containstable(ComDocument, Name, @searchString) as k on k.[key] = e.id
                                    join ComDocument f on e.Id = f.Id
                                end
                            end

                            insert into @rtnTable
                            SELECT Id FROM @TempTable
                        end
                    end
                    return
                END
                GO
            ");

        }
        
        /// <summary>
        /// Entry point the migrator calls when moving the database back before this migration; it
        /// only forwards to DownExtension.
        /// </summary>
        public override void Down()
        {
            // All downgrade work lives in the public DownExtension, which must remove everything
            // UpExtension created.
            DownExtension();
        }
        
        /// <summary>
        /// Drops the full-text objects before the functions, and each index before its catalog,
        /// because SQL Server will not drop a catalog that still holds a full-text index. The two
        /// full-text calls run outside the migration transaction, while the function drops run
        /// inside it. If a function drop fails, the indexes and catalogs already dropped are not
        /// restored.
        /// </summary>
        public void DownExtension()
        {
            // Unlike the function drops below, these statements have no existence check. Down
            // therefore fails here if the ComFolder full-text index or the FolderName catalog is
            // already gone, for example after an Up that stopped partway.
            Sql(@"
                DROP FULLTEXT INDEX ON ComFolder
                GO

                DROP FULLTEXT CATALOG [FolderName]
                GO
            ", suppressTransaction: true);

            // Runs only after the folder index and catalog are already dropped. If this call
            // fails, those folder objects stay dropped and ComDocument keeps its index and
            // catalog.
            Sql(@"
                DROP FULLTEXT INDEX ON ComDocument
                GO

                DROP FULLTEXT CATALOG [DocumentName]
                GO
            ", suppressTransaction: true);

            // Checks the legacy sysobjects view for a scalar (FN), inline table-valued (IF) or
            // multi-statement table-valued (TF) function with this name. The function created in
            // UpExtension is the TF kind, because it fills @rtnTable. object_id with an
            // unqualified name resolves through the caller's default schema. When no such function
            // exists, the statement does nothing instead of raising an error.
            Sql(@"
                IF EXISTS (
                    SELECT * FROM sysobjects WHERE id = object_id(N'fnComFolderNameFreeTextSearch') 
                    AND xtype IN (N'FN', N'IF', N'TF')
                )
                    DROP FUNCTION fnComFolderNameFreeTextSearch
                GO
            ");

            // Same guarded drop for the document search function. Because of the guard, this step
            // succeeds whether or not UpExtension got far enough to create the function.
            Sql(@"
                IF EXISTS (
                    SELECT * FROM sysobjects WHERE id = object_id(N'fnComDocumentNameFreeTextSearch') 
                    AND xtype IN (N'FN', N'IF', N'TF')
                )
                    DROP FUNCTION fnComDocumentNameFreeTextSearch
                GO
            ");
        }
    }
}
