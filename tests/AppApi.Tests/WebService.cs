using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>
    /// The web service as the README starts it: the SQL Server stand-in on a free port (its databases on the local
    /// PostgreSQL) and AspNetHost serving a copy of the built site (AppApi: Global.asax, Web.config, bin/) whose
    /// connection strings point at that port and at databases named for this run (Prefix + Master, Company, Archive),
    /// dropped at the end with every company database the master lists. The master database is made by the code's own
    /// migrations and seed on the first request. The site's WinbeatPublic setting holds the public half of WinbeatKey.
    /// </summary>
    public sealed class WebService : IDisposable
    {
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public readonly string Site = Path.Combine(Path.GetTempPath(), "dms-appapi-" + Guid.NewGuid().ToString("N"));
        public readonly string Prefix = "AppApiTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly HttpClient Client;
        public readonly AsymmetricCipherKeyPair WinbeatKey = NewKeyPair();
        private readonly Process _sql, _host;
        private readonly int _sqlPort;

        public WebService()
        {
            int sqlPort = _sqlPort = FreePort(), webPort = FreePort();
            CopySite(Path.Combine(RepoRoot, "AppApi"), sqlPort);
            _sql = Start(Path.Combine(RepoRoot, "stubs/SqlServer/bin/Debug/net48/SqlServer.exe"), "--port " + sqlPort);
            WaitForPort(sqlPort);
            _host = Start(Path.Combine(Site, "bin/AspNetHost.exe"), "\"" + Site + "\" " + webPort, MachineRegistry());
            WaitForPort(webPort);
            Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + webPort + "/"), Timeout = TimeSpan.FromMinutes(10) };
        }

        public string AppSetting(string key) =>
            (string)XDocument.Load(Path.Combine(Site, "Web.config")).Root.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == key).Attribute("value");

        public static AsymmetricCipherKeyPair NewKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        private void CopySite(string from, int sqlPort)
        {
            Directory.CreateDirectory(Path.Combine(Site, "bin"));
            File.Copy(Path.Combine(from, "Global.asax"), Path.Combine(Site, "Global.asax"));
            foreach (var file in Directory.GetFiles(Path.Combine(from, "bin")))
                File.Copy(file, Path.Combine(Site, "bin", Path.GetFileName(file)));
            var config = XDocument.Load(Path.Combine(from, "Web.config"));
            foreach (var add in config.Root.Element("connectionStrings").Elements("add"))
            {
                var value = (string)add.Attribute("connectionString");
                value = value.Replace("127.0.0.1,1433", "127.0.0.1," + sqlPort).Replace("Initial Catalog=Dms", "Initial Catalog=" + Prefix);
                add.SetAttributeValue("connectionString", value);
            }
            config.Root.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == "WinbeatPublic")
                .SetAttributeValue("value", Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(WinbeatKey.Public).GetDerEncoded()));
            config.Save(Path.Combine(Site, "Web.config"));
        }

        /// <summary>
        /// HKEY_LOCAL_MACHINE of the service (Mono keeps it under MONO_REGISTRY_PATH) with the setting the installer
        /// writes: SOFTWARE\nordetra ServerWorkingFolder, the folder uploads and previews are worked in.
        /// </summary>
        private string MachineRegistry()
        {
            var registry = Path.Combine(Site, "registry");
            var key = Path.Combine(registry, "LocalMachine", "software", "nordetra");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>\n<value name=\"ServerWorkingFolder\"\ntype=\"string\">" + SecurityElement.Escape(Path.Combine(Site, "work")) + "</value>\n</values>");
            return registry;
        }

        private static Process Start(string exe, string arguments, string registry = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (registry != null)
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            var process = Process.Start(psi);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitForPort(int port)
        {
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return; }
                }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("Nothing listens on port " + port);
        }

        public void Dispose()
        {
            Client?.Dispose();
            var databases = new[] { "Master", "Company", "Archive" }.Select(name => Prefix + name).ToList();
            try
            {
                using (var connection = new SqlConnection("Data Source=127.0.0.1," + _sqlPort + ";Initial Catalog=" + Prefix + "Master;User ID=sa;Password=dms"))
                using (var command = new SqlCommand("SELECT [Database] FROM MstCompany", connection))
                {
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            databases.Add(reader.GetString(0));
                }
            }
            catch (SqlException) { }
            // A company's archive databases (ComArchiveDatabase) go with it.
            foreach (var company in databases.Skip(3).ToList())
                try
                {
                    using (var connection = new SqlConnection("Data Source=127.0.0.1," + _sqlPort + ";Initial Catalog=" + company + ";User ID=sa;Password=dms"))
                    using (var command = new SqlCommand("SELECT [Database] FROM ComArchiveDatabase", connection))
                    {
                        connection.Open();
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                                databases.Add(reader.GetString(0));
                    }
                }
                catch (SqlException) { }
            try
            {
                using (var connection = new SqlConnection("Data Source=127.0.0.1," + _sqlPort + ";Initial Catalog=master;User ID=sa;Password=dms"))
                {
                    connection.Open();
                    foreach (var name in databases)
                        using (var command = new SqlCommand("IF DB_ID('" + name + "') IS NOT NULL DROP DATABASE [" + name + "]", connection))
                            command.ExecuteNonQuery();
                }
            }
            catch (SqlException) { }
            foreach (var process in new[] { _host, _sql })
            {
                try { if (process != null && !process.HasExited) { process.Kill(); process.WaitForExit(10000); } }
                catch (InvalidOperationException) { }
            }
            try { Directory.Delete(Site, true); } catch (IOException) { }
        }
    }

    /// <summary>All test classes share one started service and its master database.</summary>
    [CollectionDefinition("WebService")]
    public class WebServiceCollection : ICollectionFixture<WebService>
    {
    }
}
