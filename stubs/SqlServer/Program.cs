// Stands for the SQL Server service: listens for TDS clients on 127.0.0.1 and serves each on its own thread.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        /// <summary>Arguments: [--port N] [--pg "Npgsql connection string"]; defaults come from SqlServer.exe.config.</summary>
        public static int Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "1433");
            Session.PgConnectionString = ConfigurationManager.ConnectionStrings["PostgreSql"]?.ConnectionString ?? Session.PgConnectionString;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--pg") Session.PgConnectionString = args[i + 1];
            }
            // SQLSERVER_LOG=file appends what goes to stderr (failed statements, SQLSERVER_TRACE) to that file.
            var log = Environment.GetEnvironmentVariable("SQLSERVER_LOG");
            if (!string.IsNullOrEmpty(log)) Console.SetError(TextWriter.Synchronized(new StreamWriter(log, true) { AutoFlush = true }));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() =>
                {
                    using (client)
                    {
                        try { new Session(client.GetStream()).Run(); }
                        catch (Exception e) { Console.Error.WriteLine(e); }
                    }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
