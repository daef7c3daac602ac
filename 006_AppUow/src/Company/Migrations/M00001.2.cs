using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace AppUow.Company.Migrations
{
    public sealed partial class M00001 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            this.UpExtension();
        }
    }
}
