/*
 * Swaps the IsEnabled flag on dbo.ComExternalApplicationFeature for a StringValue text column, and
 * Down swaps it back.
 */
namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00018 : DbMigration
    {
        public override void Up()
        {
            // StringValue is added before IsEnabled is dropped, and no values are copied between
            // the two columns.
            AddColumn("dbo.ComExternalApplicationFeature", "StringValue", c => c.String());
            DropColumn("dbo.ComExternalApplicationFeature", "IsEnabled");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ComExternalApplicationFeature", "IsEnabled", c => c.Boolean(nullable: false));
            DropColumn("dbo.ComExternalApplicationFeature", "StringValue");
        }
    }
}
