using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace AppUow.Master.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class M00007 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00007));
        
        string IMigrationMetadata.Id
        {
            get { return "201912240413233_M00007"; }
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
