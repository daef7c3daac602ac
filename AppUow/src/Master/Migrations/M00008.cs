/*
 * Links each dbo.MstSession row to an MstClientApplication and changes its unique key from user
 * alone to user plus application.
 */
using AppModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00008 : DbMigration
    {
        public override void Up()
        {
            // All sessions are deleted first because existing rows would have no valid value for
            // the new non-null foreign key column.
            this.Sql("DELETE FROM MstSession");

            // The index is dropped and rebuilt under the same name so it can cover the new column.
            this.DropIndex("dbo.MstSession", "ISU_MstSession_00001");

            this.AddColumn("dbo.MstSession", "MstClientApplicationId", c => c.String(nullable: false, maxLength: 128));
            this.CreateIndex("dbo.MstSession", new[] { "MstUserSid", "MstClientApplicationId" }, unique: true, name: "ISU_MstSession_00001");

            this.AddForeignKey("dbo.MstSession", "MstClientApplicationId", "dbo.MstClientApplication", "Id");
        }

        public override void Down()
        {
            // Key and index go before the column they use; the rebuilt single-column unique index
            // fails if any user still has several sessions.
            this.DropForeignKey("dbo.MstSession", "MstClientApplicationId", "dbo.MstClientApplication");
            this.DropIndex("dbo.MstSession", "ISU_MstSession_00001");
            this.DropColumn("dbo.MstSession", "MstClientApplicationId");
            this.CreateIndex("dbo.MstSession", "MstUserSid", unique: true, name: "ISU_MstSession_00001");
        }
    }
}
