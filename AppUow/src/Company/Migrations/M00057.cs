/*
 * Adds nine columns, eight to dbo.ComDocument and one to dbo.ComFolder, and Down drops the same
 * nine in reverse order. The date columns are nullable DateTimeOffset with precision 7, and the
 * string columns are nullable with a 255-character limit, so existing rows get NULL in them.
 */
namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class M00057 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ComDocument", "CreatedDatetime", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.ComDocument", "LockedBy", c => c.String(maxLength: 255));
            AddColumn("dbo.ComDocument", "LockType", c => c.String(maxLength: 255));
            AddColumn("dbo.ComDocument", "LockingDate", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.ComDocument", "ModifiedBy", c => c.String(maxLength: 255));
            AddColumn("dbo.ComDocument", "ModificationDateTime", c => c.DateTimeOffset(precision: 7));
            // These flags are non-nullable, so the default of false is what lets the columns be
            // added to tables that already hold rows.
            AddColumn("dbo.ComDocument", "HasAttachments", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ComDocument", "HasNotes", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ComFolder", "HasNotes", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            // Dropping these columns discards any data written to them after Up ran.
            DropColumn("dbo.ComFolder", "HasNotes");
            DropColumn("dbo.ComDocument", "HasNotes");
            DropColumn("dbo.ComDocument", "HasAttachments");
            DropColumn("dbo.ComDocument", "ModificationDateTime");
            DropColumn("dbo.ComDocument", "ModifiedBy");
            DropColumn("dbo.ComDocument", "LockingDate");
            DropColumn("dbo.ComDocument", "LockType");
            DropColumn("dbo.ComDocument", "LockedBy");
            DropColumn("dbo.ComDocument", "CreatedDatetime");
        }
    }
}
