/*
 * Up and Down are empty, so applying this changes no schema.
 */
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00002 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
