/*
 * Replaces AllowedOrigin on dbo.MstClientApplication with a non-null integer AccessTokenLifeTime;
 * Down swaps them back.
 */
using AppModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00007 : DbMigration
    {
        public override void Up()
        {
            // No default is passed, so existing rows get the type's default of 0.
            this.AddColumn("dbo.MstClientApplication", "AccessTokenLifeTime", c => c.Int(nullable: false));
            this.DropColumn("dbo.MstClientApplication", "AllowedOrigin");
        }

        public override void Down()
        {
            // Values dropped by Up are not restored; this column comes back null.
            this.AddColumn("dbo.MstClientApplication", "AllowedOrigin", c => c.String(maxLength: 100));
            this.DropColumn("dbo.MstClientApplication", "AccessTokenLifeTime");
        }
    }
}
