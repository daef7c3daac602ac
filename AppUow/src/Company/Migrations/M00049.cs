/*
 * Creates ComUserSetting, holding background image data and path per user, linked to ComUser
 * through ComUserSid. Down removes the foreign key and the index before the table, reversing the
 * order of Up.
 */
namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class M00049 : DbMigration
    {
        public override void Up()
        {
            // The unique index on the nullable ComUserSid gives each user at most one settings
            // row. In SQL Server it also lets only one row lack a user. RowVersion is a
            // server-maintained rowversion used for concurrency checks.
            CreateTable(
                "dbo.ComUserSetting",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ComUserSid = c.String(maxLength: 128),
                        BackgroundImageData = c.String(nullable: false, maxLength: 255),
                        BackgroundImagePath = c.String(maxLength: 255),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComUser", t => t.ComUserSid)
                .Index(t => t.ComUserSid, unique: true, name: "ISU_ComUserSetting_00001");
            
        }
        
        public override void Down()
        {
            // The foreign key goes first so the table can be dropped without a dependent
            // constraint still attached.
            DropForeignKey("dbo.ComUserSetting", "ComUserSid", "dbo.ComUser");
            DropIndex("dbo.ComUserSetting", "ISU_ComUserSetting_00001");
            DropTable("dbo.ComUserSetting");
        }
    }
}
