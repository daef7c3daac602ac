using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using AppUow.Master;

namespace Database.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer, on PostgreSQL) on a free port and points the
    /// configuration's connection strings at it, with catalog names unique to this run.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        readonly Process server;
        public readonly string Run = "t" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public SqlServerFixture()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port 0")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The stand-in reports each failed statement with its PostgreSQL text on stderr: keep it beside the tests.
            var log = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.log")) { AutoFlush = true };
            server.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
            server.BeginErrorReadLine();
            var line = server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The SQL Server stand-in did not start.");
            var port = line.Substring(line.LastIndexOf(':') + 1);

            var file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            foreach (var name in new[] { "Master", "Company", "Archive" })
            {
                var cs = config.ConnectionStrings.ConnectionStrings[name + "ConnectionString"];
                cs.ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=Dms" + name + "_" + Run + ";User ID=sa;Password=sa;Connect Timeout=30";
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>MasterConfiguration is internal to AppUow; the web service reaches it the same way, through EF.</summary>
        public static DbMigrationsConfiguration MasterConfiguration(string connectionString)
        {
            var type = typeof(MasterDbContext).Assembly.GetType("AppUow.Master.Migrations.MasterConfiguration", true);
            var config = (DbMigrationsConfiguration)Activator.CreateInstance(type, true);
            config.TargetDatabase = new DbConnectionInfo(connectionString, "System.Data.SqlClient");
            return config;
        }

        bool masterMade;

        /// <summary>Migrates and seeds the master database once per run.</summary>
        public void EnsureMaster()
        {
            lock (this)
            {
                if (masterMade) return;
                new DbMigrator(MasterConfiguration(ConnectionString("Master"))).Update();
                masterMade = true;
            }
        }

        public string ConnectionString(string name) => ConfigurationManager.ConnectionStrings[name + "ConnectionString"].ConnectionString;

        public void Dispose()
        {
            // The run's databases go again, through the stand-in as SQL Server would drop them.
            SqlConnection.ClearAllPools();
            try
            {
                using (var connection = new SqlConnection(new SqlConnectionStringBuilder(ConnectionString("Master")) { InitialCatalog = "master" }.ConnectionString))
                {
                    connection.Open();
                    foreach (var name in new[] { "Master", "Company", "Archive" })
                        new SqlCommand("IF db_id(N'Dms" + name + "_" + Run + "') IS NOT NULL DROP DATABASE [Dms" + name + "_" + Run + "]", connection).ExecuteNonQuery();
                }
            }
            catch (SqlException) { }
            try { server.Kill(); } catch (InvalidOperationException) { }
            server.Dispose();
        }
    }
}
