namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00032 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
        }

        public override void Down()
        {
        }

        string IMigrationMetadata.Id
        {
            get { return "201902140815231_M00032"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return ((global::System.Resources.ResourceManager)(this.Resources)).GetString("Target"); }
        }

        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(M00032));
    }
}
