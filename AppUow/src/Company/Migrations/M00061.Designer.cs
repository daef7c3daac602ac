namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class M00061 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00061));
        
        string IMigrationMetadata.Id
        {
            get { return "202412130000000_M00061"; }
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
