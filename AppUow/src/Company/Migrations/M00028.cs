/*
 * No tables or columns change here, since both methods have empty bodies.
 */
namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00028 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
