using System;
using System.Data.Entity.Migrations;
using System.Globalization;
using System.Linq;
using AppModel;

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

        /// <summary>
        /// Adds the archive's settings where they are missing: its own identifier and creation time,
        /// and the closing time and company identifier that the company fills in later
        /// (CompanyRepository.BeforeSaveArchiveDatabase).
        /// </summary>
        protected override void Seed(ArchiveDbContext context)
        {
            foreach (ArchiveSystemSettingsEnum setting in Enum.GetValues(typeof(ArchiveSystemSettingsEnum)))
            {
                if (context.ComSystemSettings.Any(p => p.Id == (int)setting)) continue;
                context.ComSystemSettings.Add(new AppModel.Archive.ComSystemSetting
                {
                    Id = (int)setting,
                    Name = setting.ToString(),
                    VariableValue = setting == ArchiveSystemSettingsEnum.DatabaseIdentifier ? Guid.NewGuid().ToString()
                        : setting == ArchiveSystemSettingsEnum.CreationDateTime ? DateTimeOffset.UtcNow.ToString("s", CultureInfo.InvariantCulture) : null
                });
            }
            context.SaveChanges();
        }
    }
}
