namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class M00023 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00023));
        
        string IMigrationMetadata.Id
        {
            get { return "201809110830197_M00023"; }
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
