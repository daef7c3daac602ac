namespace AppUow.Company.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class M00060 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00060));
        
        string IMigrationMetadata.Id
        {
            get { return "202409250335148_M00060"; }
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
