/*
 * Extension methods that point the company, archive and master contexts at a chosen SQL Server
 * database and bring its schema up to date with Entity Framework migrations. Each method builds
 * the target connection string from a named config entry, overriding the catalog, server and
 * credentials when arguments are non-empty. The CreateDatabase overloads first run CREATE DATABASE
 * over a second connection, then apply every migration. The Change methods migrate only when
 * migrations are pending, inside a double-checked lock on a shared object. Every method switches
 * the context's connection string last, so a failure in any earlier step leaves the context on its
 * old database.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Configuration;

namespace AppUow.Helpers
{
    /// <summary>
    /// Static and stateless apart from the lock object, so the extensions can be called on any
    /// context instance.
    /// </summary>
    public static class ConnectionTools
    {
        /// <summary>
        /// One lock shared by all the Change methods, so master, company and archive migrations in
        /// this process run one at a time. A monitor lock orders threads within one process only.
        /// </summary>
        private static  object  obj = new object();
        /// <summary>
        /// Create database and apply the entity framework migrations
        /// </summary>
        /// <param name="source">Database context</param>
        /// <param name="initialCatalog">DB Catalog</param>
        /// <param name="dataSource">DB Source data such as (local) / (LocalDB) / ...etc </param>
        /// <param name="userSid">SqlUser ID</param>
        /// <param name="password">SqlUser Password</param>
        /// <param name="integratedSecuity">Use Database integrated Security</param>
        /// <param name="configConnectionStringName">connection string name as defined in the config file</param>
        public static void CreateDatabase(this Company.CompanyDbContext source,
            string initialCatalog = "",
            string dataSource = "",
            string userSid = "",
            string password = "",
            bool integratedSecuity = false,
            string configConnectionStringName = "CompanyConnectionString")
        {
            try
            {
                // An empty config name falls back to the context's class name, e.g.
                // "CompanyDbContext", as the connection string key.
                string connName = string.IsNullOrEmpty(configConnectionStringName) ? source.GetType().Name : configConnectionStringName;
                // The ConnectionStrings indexer returns null for a missing name, so an absent
                // entry throws here, before any database is touched.
                SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                // Each override applies only when non-empty; an empty argument keeps the value
                // from the config entry.
                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr.InitialCatalog = initialCatalog;
                if (!string.IsNullOrEmpty(dataSource))
                    connStr.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr.Password = password;
                // Always overwritten, so the default false turns integrated security off even when
                // the config entry had it on.
                connStr.IntegratedSecurity = integratedSecuity;

                // Connection string for the new database itself, used for migration and finally
                // for source.
                string dbConn = connStr.ConnectionString;

                // A second builder from the same entry gives a server-level connection for running
                // CREATE DATABASE. The target catalog does not exist yet.
                SqlConnectionStringBuilder connStr1 = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                // Switches to master only when a catalog was given; with an empty initialCatalog
                // the configured catalog stays.
                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr1.InitialCatalog = "master";
                if (!string.IsNullOrEmpty(dataSource))
                    connStr1.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr1.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr1.Password = password;
                connStr1.IntegratedSecurity = integratedSecuity;

                var createConn = connStr1.ConnectionString;

                // A null setting (key absent) lets SQL Server place the files in its default
                // locations. A value makes it the folder for both data and log files.
                var appSettingFilePath = ConfigurationManager.AppSettings["DataBasePath"];
                string splitFilePathQueryString;

                //if appSettingFilePath==null, execute case for databaase test operations, else if it has a path
                //execute case for hosted companies;
                if (appSettingFilePath == null)
                {
                    // QuoteName brackets the catalog, so a name with spaces or a "]" still forms a
                    // single identifier.
                    splitFilePathQueryString = string.Format(@"USE master CREATE DATABASE {0}", QuoteName(initialCatalog));
                }
                else
                {
                    // Placeholders: {0} is the bracketed database name, {1} the folder and {2} the
                    // catalog as a literal. With folder C:\Data and catalog Sales, the files are
                    // C:\Data\Sales.mdf and C:\Data\Sales_log.ldf, with logical names Sales_Data
                    // and Sales_Log.
                    splitFilePathQueryString = @" USE MASTER
                        CREATE DATABASE {0} ON  PRIMARY 
                        (NAME = N'{2}_Data', FILENAME = N'{1}\{2}.mdf')
                        LOG ON 
                        (NAME = N'{2}_Log', FILENAME = N'{1}\{2}_log.ldf')";
                    // The path and catalog sit inside N'...' literals, so QuoteLiteral doubles
                    // their single quotes; the name uses bracket quoting instead.
                    splitFilePathQueryString = string.Format(splitFilePathQueryString, QuoteName(initialCatalog), QuoteLiteral(appSettingFilePath), QuoteLiteral(initialCatalog));
                }

                // The master connection is disposed before migrations start; it is needed only for
                // the CREATE statement.
                using (SqlConnection myConn = new SqlConnection(createConn))
                {
                    string str = splitFilePathQueryString;

                    using (SqlCommand myCommand = new SqlCommand(str, myConn))
                    {
                        myConn.Open();
                        // SQL Server rejects CREATE DATABASE when the name already exists, so
                        // calling this for an existing catalog throws a SqlException and nothing
                        // after this point runs.
                        myCommand.ExecuteNonQuery();
                    }
                }

                Company.CompanyDbContext db = new Company.CompanyDbContext(dbConn);

                Company.Migrations.CompanyConfiguration config = new Company.Migrations.CompanyConfiguration();
#pragma warning disable CS0618 // Type or member is obsolete
                // TargetDatabase sends the migrator to the new catalog through the SqlClient
                // provider, not to the connection the configuration would otherwise resolve.
                config.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(dbConn, "System.Data.SqlClient");
#pragma warning restore CS0618 // Type or members is obsolete

                System.Data.Entity.Migrations.DbMigrator migrator = new System.Data.Entity.Migrations.DbMigrator(config);

                // On a freshly created, empty database this applies every CompanyConfiguration
                // migration in order, up to the latest.
                migrator.Update();

                // Done last, so source moves to the new database only after creation and migration
                // have both succeeded.
                source.Database.Connection.ConnectionString = dbConn;
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so the caller sees the configuration,
                // SQL or migration exception unchanged.
                throw;
            }
        }
        /// <summary>
        /// Create database and apply the entity framework migrations
        /// </summary>
        /// <param name="source">Database context</param>
        /// <param name="initialCatalog">DB Catalog</param>
        /// <param name="dataSource">DB Source data such as (local) / (LocalDB) / ...etc </param>
        /// <param name="userSid">SqlUser ID</param>
        /// <param name="password">SqlUser Password</param>
        /// <param name="integratedSecuity">Use Database integrated Security</param>
        /// <param name="configConnectionStringName">connection string name as defined in the config file</param>
        public static void CreateDatabase(this Archive.ArchiveDbContext source,
        string initialCatalog = "",
        string dataSource = "",
        string userSid = "",
        string password = "",
        bool integratedSecuity = false,
        string configConnectionStringName = "ArchiveConnectionString")
        {
            try
            {
                // Same steps as the company overload, but the default entry is
                // ArchiveConnectionString and the fallback key is the archive context's class
                // name.
                string connName = string.IsNullOrEmpty(configConnectionStringName) ? source.GetType().Name : configConnectionStringName;
                SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr.InitialCatalog = initialCatalog;
                if (!string.IsNullOrEmpty(dataSource))
                    connStr.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr.Password = password;
                connStr.IntegratedSecurity = integratedSecuity;

                string dbConn = connStr.ConnectionString;

                SqlConnectionStringBuilder connStr1 = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                // As with the company overload, CREATE runs against master only when a catalog is
                // given.
                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr1.InitialCatalog = "master";
                if (!string.IsNullOrEmpty(dataSource))
                    connStr1.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr1.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr1.Password = password;
                connStr1.IntegratedSecurity = integratedSecuity;

                var createConn = connStr1.ConnectionString;

                var appSettingFilePath = ConfigurationManager.AppSettings["DataBasePath"];
                string splitFilePathQueryString;

                //if appSettingFilePath==null, execute case for databaase test operations, else if it has a path
                //execute case for hosted companies;
                if (appSettingFilePath == null)
                {
                    // Same quoting and DataBasePath rule as the company overload, so the archive
                    // files land in the same folder when the setting is present.
                    splitFilePathQueryString = string.Format(@"USE master CREATE DATABASE {0}", QuoteName(initialCatalog));
                }
                else
                {
                    splitFilePathQueryString = @" USE MASTER
                        CREATE DATABASE {0} ON  PRIMARY 
                        (NAME = N'{2}_Data', FILENAME = N'{1}\{2}.mdf')
                        LOG ON 
                        (NAME = N'{2}_Log', FILENAME = N'{1}\{2}_log.ldf')";
                    splitFilePathQueryString = string.Format(splitFilePathQueryString, QuoteName(initialCatalog), QuoteLiteral(appSettingFilePath), QuoteLiteral(initialCatalog));
                }


                using (SqlConnection myConn = new SqlConnection(createConn))
                {
                    string str = splitFilePathQueryString;
                    using (SqlCommand myCommand = new SqlCommand(str, myConn))
                    {
                        myConn.Open();
                        myCommand.ExecuteNonQuery();
                    }
                }

                Archive.ArchiveDbContext db = new Archive.ArchiveDbContext(dbConn);

                Archive.Migrations.ArchiveConfiguration config = new Archive.Migrations.ArchiveConfiguration();
#pragma warning disable CS0618 // Type or member is obsolete
                // Points ArchiveConfiguration, not CompanyConfiguration, at the new catalog, so
                // the archive schema is what gets built.
                config.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(dbConn, "System.Data.SqlClient");
#pragma warning restore CS0618 // Type or member is obsolete
                System.Data.Entity.Migrations.DbMigrator migrator = new System.Data.Entity.Migrations.DbMigrator(config);

                migrator.Update();

                // Reached only if creation and all archive migrations succeeded.
                source.Database.Connection.ConnectionString = dbConn;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Change Database connection and update migration script if there is any
        /// </summary>
        /// <param name="source">Database context</param>
        /// <param name="initialCatalog">DB Catalog</param>
        /// <param name="dataSource">DB Source data such as (local) / (LocalDB) / ...etc </param>
        /// <param name="userSid">SqlUser ID</param>
        /// <param name="password">SqlUser Password</param>
        /// <param name="integratedSecuity">Use Database integrated Security</param>
        /// <param name="configConnectionStringName">connection string name as defined in the config file</param>
        public static void ChangeMasterDatabase(this Master.MasterDbContext source,
            string initialCatalog = "",
            string dataSource = "",
            string userSid = "",
            string password = "",
            bool integratedSecuity = false,
            string configConnectionStringName = "CompanyConnectionString")
        {
            try
            {
                // Unless told otherwise, this reads the CompanyConnectionString entry, so master
                // callers normally pass their own entry name or catalog.
                string connName = string.IsNullOrEmpty(configConnectionStringName) ? source.GetType().Name : configConnectionStringName;
                SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr.InitialCatalog = initialCatalog;
                if (!string.IsNullOrEmpty(dataSource))
                    connStr.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr.Password = password;
                connStr.IntegratedSecurity = integratedSecuity;

                // No CREATE step here: the target catalog must already exist for the migrator to
                // connect to it.
                string dbConn = connStr.ConnectionString;

                Master.Migrations.MasterConfiguration config = new Master.Migrations.MasterConfiguration();
#pragma warning disable CS0618 // Type or member is obsolete
                config.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(dbConn, "System.Data.SqlClient");
#pragma warning restore CS0618 // Type or member is obsolete
                System.Data.Entity.Migrations.DbMigrator migrator = new System.Data.Entity.Migrations.DbMigrator(config);

                // The first check runs without the lock, so an up-to-date database costs one query
                // and no waiting.
                if (migrator.GetPendingMigrations().Any())
                {
                    // guard against company db multi instance updating at the same time.
                    lock (obj)
                    {
                        // The check is repeated inside the lock because another thread may have
                        // applied the same migrations while this one waited. A second Update would
                        // then find nothing to do, but this skips it cleanly.
                        if (migrator.GetPendingMigrations().Any())
                        {
                            migrator.Update();
                        }
                    }
                }

                // Switching happens whether or not migrations ran, so an up-to-date database is
                // still selected.
                source.Database.Connection.ConnectionString = dbConn;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Change Database connection and update migration script if there is any
        /// </summary>
        /// <param name="source">Database context</param>
        /// <param name="initialCatalog">DB Catalog</param>
        /// <param name="dataSource">DB Source data such as (local) / (LocalDB) / ...etc </param>
        /// <param name="userSid">SqlUser ID</param>
        /// <param name="password">SqlUser Password</param>
        /// <param name="integratedSecuity">Use Database integrated Security</param>
        /// <param name="configConnectionStringName">connection string name as defined in the config file</param>
        public static void ChangeDatabase(this Company.CompanyDbContext source,
            string initialCatalog = "",
            string dataSource = "",
            string userSid = "",
            string password = "",
            bool integratedSecuity = false,
            string configConnectionStringName = "CompanyConnectionString",
            bool allowMultiDataReaders = false)
        {
            try
            {
                string connName = string.IsNullOrEmpty(configConnectionStringName) ? source.GetType().Name : configConnectionStringName;
                SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr.InitialCatalog = initialCatalog;
                if (!string.IsNullOrEmpty(dataSource))
                    connStr.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr.Password = password;
                connStr.IntegratedSecurity = integratedSecuity;

                string dbConn = connStr.ConnectionString;

                // Appends MARS after the builder output. With "...;Integrated Security=False" the
                // result becomes "...;Integrated Security=False;MultipleActiveResultSets=True".
                if (allowMultiDataReaders)
                {
                    // The builder's output normally has no trailing semicolon, so one is added to
                    // keep the new keyword a separate pair.
                    if (!dbConn.EndsWith(";"))
                    {
                        dbConn += ";";
                    }
                    dbConn += "MultipleActiveResultSets=True";
                }

                Company.Migrations.CompanyConfiguration config = new Company.Migrations.CompanyConfiguration();
#pragma warning disable CS0618 // Type or member is obsolete
                // The migrator uses dbConn, so with allowMultiDataReaders the migration connection
                // has MARS enabled as well.
                config.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(dbConn, "System.Data.SqlClient");
#pragma warning restore CS0618 // Type or member is obsolete
                // CommandTimeout is in seconds: 36000 allows each migration command up to 10 hours
                // on large company databases.
                config.CommandTimeout = 36000;
                System.Data.Entity.Migrations.DbMigrator migrator = new System.Data.Entity.Migrations.DbMigrator(config);

                if (migrator.GetPendingMigrations().Any())
                {
                    // guard against company db multi instance updating at the same time.
                    lock (obj)
                    {
                        // Inner re-check of the double-checked pattern, the same as in
                        // ChangeMasterDatabase.
                        if (migrator.GetPendingMigrations().Any())
                        {
                            migrator.Update();
                        }
                    }
                }

                // source takes the same string, MARS suffix included, that the migrator used.
                source.Database.Connection.ConnectionString = dbConn;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Change Database connection and update migration script if there is any
        /// </summary>
        /// <param name="source">Database context</param>
        /// <param name="initialCatalog">DB Catalog</param>
        /// <param name="dataSource">DB Source data such as (local) / (LocalDB) / ...etc </param>
        /// <param name="userSid">SqlUser ID</param>
        /// <param name="password">SqlUser Password</param>
        /// <param name="integratedSecuity">Use Database integrated Security</param>
        /// <param name="configConnectionStringName">connection string name as defined in the config file</param>
        public static void ChangeDatabase(this Archive.ArchiveDbContext source,
            string initialCatalog = "",
            string dataSource = "",
            string userSid = "",
            string password = "",
            bool integratedSecuity = false,
            string configConnectionStringName = "ArchiveConnectionString")
        {
            try
            {
                // Archive variant of ChangeDatabase: no MARS option, and migration commands keep
                // the configuration's own timeout.
                string connName = string.IsNullOrEmpty(configConnectionStringName) ? source.GetType().Name : configConnectionStringName;
                SqlConnectionStringBuilder connStr = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connName].ConnectionString);

                if (!string.IsNullOrEmpty(initialCatalog))
                    connStr.InitialCatalog = initialCatalog;
                if (!string.IsNullOrEmpty(dataSource))
                    connStr.DataSource = dataSource;
                if (!string.IsNullOrEmpty(userSid))
                    connStr.UserID = userSid;
                if (!string.IsNullOrEmpty(password))
                    connStr.Password = password;
                connStr.IntegratedSecurity = integratedSecuity;

                string dbConn = connStr.ConnectionString;

                Archive.Migrations.ArchiveConfiguration config = new Archive.Migrations.ArchiveConfiguration();
#pragma warning disable CS0618 // Type or member is obsolete
                config.TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(dbConn, "System.Data.SqlClient");
#pragma warning restore CS0618 // Type or member is obsolete
                // Built before the pending check because GetPendingMigrations queries the target
                // database's migration history.
                System.Data.Entity.Migrations.DbMigrator migrator = new System.Data.Entity.Migrations.DbMigrator(config);

                if (migrator.GetPendingMigrations().Any())
                {
                    // guard against company db multi instance updating at the same time.
                    lock (obj)
                    {
                        if (migrator.GetPendingMigrations().Any())
                        {
                            migrator.Update();
                        }
                    }
                }

                // The context switches even when no migration was pending.
                source.Database.Connection.ConnectionString = dbConn;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Doubles every "]" and wraps the result in brackets: "a]b" becomes "[a]]b]". A null name
        /// becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes for use inside a T-SQL string literal: "O'Brien" becomes
        /// "O''Brien". A null value becomes an empty string.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

    }
}
