/*
 * Seeds the company database with a fixed list of external applications, each keyed by a
 * two-letter code and created disabled. For each code the method first queries for an existing
 * row, and only when none is found does it stage a new entity through AddOrUpdate. A single
 * SaveChanges at the end writes everything staged. Rows that already exist are left untouched, so
 * their names and enabled flags survive repeated seeding.
 */
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Data.Entity.Migrations;
using AppModel.Company;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
    
        /// <summary>
        /// Nothing is written until the closing SaveChanges, so an exception thrown before it
        /// leaves the database unchanged.
        /// </summary>
        public void SeedExternalApplications(CompanyDbContext context)
        {
            // The lookup queries the database by Cd. If several rows share the code,
            // FirstOrDefault returns one of them and nothing is added.
            var winBeat = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "WB");
            if (winBeat == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "WB",
                    Name = "WinBEAT",
                    IsEnabled = false
                };
                // AddOrUpdate matches on Name, not Cd. If a row with this Name already exists
                // under another code, that row is updated to this code with IsEnabled false
                // instead of a second row being added.
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            // Staged entities are not in the database yet, so later queries cannot see earlier
            // additions. This is harmless only while every code and name stays distinct.
            var bais = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "BA");
            if (bais == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "BA",
                    Name = "BAIS",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            var figTree = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "FT");
            if (figTree == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "FT",
                    Name = "FigTree",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            var riskConsole = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "RC");
            if (riskConsole == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "RC",
                    Name = "RiskConsole",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            var insight = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "IN");
            if (insight == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "IN",
                    Name = "Insight",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            var petPlan = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "PT");
            if (petPlan == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "PT",
                    Name = "PetPlan",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            var salesForce = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "SF");
            if (salesForce == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "SF",
                    Name = "SalesForce",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            var glu = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "GL");
            if (glu == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "GL",
                    Name = "GLU",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            // Example: on an empty table all nine blocks stage an entity, so nine disabled rows
            // are inserted. If only "EN" already exists, eight are inserted.
            var entsia = context.ComExternalApplications.FirstOrDefault(p => p.Cd == "EN");
            if (entsia == null)
            {
                var app = new ComExternalApplication()
                {
                    Cd = "EN",
                    Name = "Entsia",
                    IsEnabled = false
                };
                context.ComExternalApplications.AddOrUpdate(p => p.Name,
                    app
                );
            }
            // Commits all staged inserts and updates in one call, which EF6 runs in a single
            // transaction, so a validation or database error rejects the whole batch.
            context.SaveChanges();
        }
    }
}
