using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
namespace AppUow.Company.Migrations
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00002 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00002));

        public override void Up()
        {
            UpExtension();
        }

        public void UpExtension()
        {
            DropIndex("dbo.ComFolder", "IFX_ComFolder_ParentFolder_Name");
            Sql (@"CREATE UNIQUE NONCLUSTERED INDEX
             [IFX_ComFolder_ParentFolder_Name] ON [dbo].[ComFolder]
             (
                [ParentFolderId] ASC,
                [Name] ASC 
             )
             WHERE ([ObjectState] IN (1))");
        }

        public void DownExtension()
        {
            DropIndex("dbo.ComFolder", "IFX_ComFolder_ParentFolder_Name");
            Sql(@"CREATE UNIQUE NONCLUSTERED INDEX
             [IFX_ComFolder_ParentFolder_Name] ON [dbo].[ComFolder]
             (
                [ParentFolderId] ASC,
                [Name] ASC 
             )
             WHERE ([ObjectState] IN (1,2))");
        }

        public override void Down()
        {
            DownExtension();
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201805300634263_M00002"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
