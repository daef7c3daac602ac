/*
 * Adds LocationExpression to ComExternalApplicationFeature as a nullable string with no length
 * limit, which maps to nvarchar(max); Down drops the column and discards its stored values.
 */
namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class M00042 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ComExternalApplicationFeature", "LocationExpression", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ComExternalApplicationFeature", "LocationExpression");
        }
    }
}
