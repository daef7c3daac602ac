using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Nordetra.NmPipeRpc;

namespace Nordetra.Helpers
{
    /// <summary>An application that accepts the command lines of later starts.</summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Keeps one instance of the application per user: the first start owns a named mutex and
    /// listens on a pipe; a later start sends its command line (program path first) through the
    /// pipe to the first one, which hands it to SignalExternalCommandLineArgs on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private const char Separator = '\u0001';
        private static Mutex _singleInstanceMutex;
        private static NmPipeServer _argsServer;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            var applicationIdentifier = uniqueName + Environment.UserName;
            bool firstInstance;
            _singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            var pipeName = applicationIdentifier + "_SingleInstance";
            if (firstInstance)
            {
                _argsServer = new NmPipeServer { PipeName = pipeName };
                _argsServer.MessageReceived += (client, message) =>
                {
                    IList<string> args = message.Split(Separator).ToList();
                    Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
                    }));
                };
                _argsServer.Start();
            }
            else
            {
                var client = new NmPipeClient { PipeName = pipeName };
                if (client.Connect())
                {
                    client.SendMessage(string.Join(Separator.ToString(), Environment.GetCommandLineArgs()));
                }
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            _argsServer?.Stop();
            _argsServer = null;
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }
    }
}
