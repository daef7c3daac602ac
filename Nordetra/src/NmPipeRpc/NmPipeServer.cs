/*
 * Runs a named-pipe server on background threads. Start launches a listener that opens a new
 * server instance over and over and blocks until a client connects, then gives each connection its
 * own reader thread. Readers split the UTF-8 stream into lines and raise MessageReceived for each
 * one, so handlers run off the UI thread. The listener, the readers and Stop all share _clients,
 * which a lock guards. Stop clears _running, wakes the blocked listener with a throwaway
 * connection and disposes every open client stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Nordetra.NmPipeRpc
{
    /// <summary>
    /// A named-pipe server: each client that connects may send text messages, one a line, and each
    /// raises MessageReceived on a worker thread. PipeName may carry the \\.\pipe\ prefix.
    /// </summary>
    public class NmPipeServer
    {
        public delegate void MessageReceivedHandler(Client client, string message);

        public event MessageReceivedHandler MessageReceived;

        public class Client
        {
            public NamedPipeServerStream Stream { get; internal set; }
        }

        private readonly List<Client> _clients = new List<Client>();
        private Thread _listenThread;
        /// <summary>
        /// Volatile because the listener thread reads this flag while Stop writes it from another
        /// thread.
        /// </summary>
        private volatile bool _running;

        public string PipeName { get; set; }

        public bool Running => _running;

        /// <summary>
        /// Strips the \\.\pipe\ prefix, ignoring case, because the pipe stream constructors take
        /// the bare name. For example, \\.\pipe\Nordetra gives Nordetra, and a name without the
        /// prefix is returned unchanged.
        /// </summary>
        internal static string ShortName(string pipeName)
        {
            const string prefix = @"\\.\pipe\";
            return pipeName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? pipeName.Substring(prefix.Length) : pipeName;
        }

        public void Start()
        {
            _running = true;
            _listenThread = new Thread(ListenForClients) { IsBackground = true };
            _listenThread.Start();
        }

        private void ListenForClients()
        {
            while (_running)
            {
                NamedPipeServerStream stream;
                try
                {
                    // MaxAllowedServerInstances lets a new instance be created for the next client
                    // while earlier ones are still connected.
                    stream = new NamedPipeServerStream(ShortName(PipeName), PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    stream.WaitForConnection();
                }
                catch (Exception)
                {
                    // A failure while stopping ends the loop; otherwise the listener waits 100 ms
                    // and tries again with a new instance.
                    if (!_running) return;
                    Thread.Sleep(100);
                    continue;
                }
                // A connection that arrives after Stop is Stop's own wake-up client, so it is
                // disposed instead of served.
                if (!_running)
                {
                    stream.Dispose();
                    return;
                }
                var client = new Client { Stream = stream };
                lock (_clients) _clients.Add(client);
                new Thread(() => Read(client)) { IsBackground = true }.Start();
            }
        }

        private void Read(Client client)
        {
            try
            {
                using (var reader = new StreamReader(client.Stream, Encoding.UTF8))
                {
                    string line;
                    // ReadLine returns null when the client closes its end, which ends the loop;
                    // disposing the reader also disposes the pipe stream.
                    while ((line = reader.ReadLine()) != null)
                    {
                        MessageReceived?.Invoke(client, line);
                    }
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                // Runs on every exit path, so a departed client leaves the list; once Stop has
                // cleared the list, the removal finds nothing.
                lock (_clients) _clients.Remove(client);
            }
        }

        public void Stop()
        {
            _running = false;
            // Wakes the listener from WaitForConnection.
            try
            {
                using (var wake = new NamedPipeClientStream(".", ShortName(PipeName), PipeDirection.InOut))
                {
                    wake.Connect(500);
                }
            }
            catch (Exception)
            {
            }
            // Holding the lock while disposing keeps reader threads from removing entries during
            // the loop; the disposals end their reads.
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Stream.Dispose();
                }
                _clients.Clear();
            }
        }
    }
}
