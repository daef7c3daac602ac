using System.Data.Entity.Migrations;

namespace AppUow.Archive.Migrations
{
    /// <summary>
    /// Migration settings for the archive databases. The archive model has no code migrations, so
    /// its tables are made and kept in step with the model by automatic migration.
    /// </summary>
    public sealed class ArchiveConfiguration : DbMigrationsConfiguration<ArchiveDbContext>
    {
        public ArchiveConfiguration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsDirectory = @"Archive\Migrations";
        }
    }
}
