using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace AppUow.Master.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class M00002 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00002));
        
        string IMigrationMetadata.Id
        {
            get { return "201808070450273_M00002"; }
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
