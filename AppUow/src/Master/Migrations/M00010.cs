/*
 * Adds a nullable PasswordResetDate to dbo.MstUser; Down drops the column and its values.
 */
using AppModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00010 : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing rows need no default and stay null.
            this.AddColumn("dbo.MstUser", "PasswordResetDate", c => c.DateTime());
        }

        public override void Down()
        {
            this.DropColumn("dbo.MstUser", "PasswordResetDate");
        }
    }
}
