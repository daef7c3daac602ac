/*
 * Up and Down issue no operations, so this migration alters no schema.
 */
namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00029 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
