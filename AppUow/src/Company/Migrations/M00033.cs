namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00033 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AlterColumn("dbo.ComUser", "UserName", c => c.String(nullable: false, maxLength: 255));
        }

        public override void Down()
        {
            AlterColumn("dbo.ComUser", "UserName", c => c.String(nullable: false, maxLength: 100));
        }

        string IMigrationMetadata.Id
        {
            get { return "201902201055193_M00033"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return ((global::System.Resources.ResourceManager)(this.Resources)).GetString("Target"); }
        }

        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(M00033));
    }
}
