/*
 * Adds a non-null IsFirstLogin flag to dbo.MstUser, and Down drops it again.
 */
using AppModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00009 : DbMigration
    {
        public override void Up()
        {
            // With no default given, existing users get false.
            this.AddColumn("dbo.MstUser", "IsFirstLogin", c => c.Boolean(nullable: false));
        }

        public override void Down()
        {
            this.DropColumn("dbo.MstUser", "IsFirstLogin");
        }
    }
}
