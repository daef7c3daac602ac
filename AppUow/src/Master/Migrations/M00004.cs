/*
 * Creates dbo.MstNativeWindowsFolder, each row linked to one dbo.MstCompany row, and removes it on
 * Down, which undoes Up's steps in reverse: foreign key, then index, then table.
 */
using AppModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace AppUow.Master.Migrations
{
    public partial class M00004 : DbMigration
    {
        public override void Up()
        {
            // Id has no identity option, so inserts must supply their own keys; RowVersion is a
            // SQL Server rowversion the server sets on every write.
            this.CreateTable(
                "dbo.MstNativeWindowsFolder",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        MstCompanyId = c.Long(nullable: false),
                        Name = c.String(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.MstCompany", t => t.MstCompanyId)
                .Index(t => t.MstCompanyId);

        }

        public override void Down()
        {
            this.DropForeignKey("dbo.MstNativeWindowsFolder", "MstCompanyId", "dbo.MstCompany");
            this.DropIndex("dbo.MstNativeWindowsFolder", new[] { "MstCompanyId" });
            this.DropTable("dbo.MstNativeWindowsFolder");
        }
    }
}
