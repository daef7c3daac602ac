/*
 * Limits dbo.MstUser.UserName to 255 characters on Up, and Down makes it an unbounded string
 * again.
 */
using AppModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00005 : DbMigration
    {
        public override void Up()
        {
            this.AlterColumn("dbo.MstUser", "UserName", c => c.String(maxLength: 255));
        }

        public override void Down()
        {
            // Widening keeps all values, while Up fails if any stored UserName exceeds 255
            // characters.
            this.AlterColumn("dbo.MstUser", "UserName", c => c.String());
        }
    }
}
