/*
 * Adds named indexes on ComDocument.CreatedDatetime, a column added in M00057, and on
 * ComFolder.Depth; Down removes both by those names.
 */
namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00060 : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.ComDocument", "CreatedDatetime", name: "IX_ComDocument_CreatedDatetime");
            CreateIndex("dbo.ComFolder", "Depth", name: "IX_ComFolder_Depth");
        }
        
        public override void Down()
        {
            // These names must match the ones passed to CreateIndex in Up, or Down cannot find the
            // indexes to drop.
            DropIndex("dbo.ComFolder", "IX_ComFolder_Depth");
            DropIndex("dbo.ComDocument", "IX_ComDocument_CreatedDatetime");
        }
    }
}
