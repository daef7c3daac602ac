namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class M00028 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00028));
        
        string IMigrationMetadata.Id
        {
            get { return "201811230955572_M00028"; }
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
