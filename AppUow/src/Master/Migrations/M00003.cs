/*
 * A step with no schema change; Up and Down both leave the database untouched.
 */
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00003 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
