using Breeze.Sharp;
using Gnostice.Documents;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Master;
using Nordetra.NmPipeRpc;
using Nordetra.Services;
using Nordetra.Views.Main;
using Nordetra.Views.Admin;
using Nordetra.Views.Login;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using static Nordetra.NmPipeRpc.NmPipeServer;

namespace Nordetra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        public static string ApiBaseUri;
        public static EntityManagerProvider EntityManagerProvider;
        public static EntityManager CompanyEntityManager;
        public static List<MstCompany> AccessibleCompanies;
        private Hardcodet.Wpf.TaskbarNotification.TaskbarIcon _notifyIcon;
        private static NmPipeServer _pipeServer = null;
        private static uint _sessionId;
        public static Queue<IList<string>> Queue = new Queue<IList<string>>();
        public static bool CachedComUser = false;

        private static string _unique = "Nordetra_{0}";

        [DllImport("kernel32.dll", EntryPoint = "ProcessIdToSessionId")]
        static extern bool ProcessIdToSessionId(
            uint dwProcessId, out uint pSessionId);

        [DllImport("OrgSendTo.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendToOrg([MarshalAs(UnmanagedType.LPStr)] string filesLocation, [MarshalAs(UnmanagedType.LPStr)] string shortcut);

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string messageBoxText = "An unhandled exception occurred: " + e.Exception.Message + " \n\n " + e.Exception.StackTrace;
            string caption = "Unhandled Exception";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            MessageBox.Show(messageBoxText, caption, button, icon);
            e.Handled = true;
        }

        public App()
        {
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        public static string GetCleanFileName(string fileName)
        {
            var cleanFileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
            return cleanFileName;
        }

        private static void pipeServer_MessageReceived(NmPipeServer.Client client, string message)
        {
            var clientId = message.Substring(0, message.IndexOf("|", StringComparison.Ordinal));
            var spoolName = message.Substring(clientId.Length + 1);

            spoolName = GetCleanFileName(spoolName);

            // get the Nordetra location saved during de installation
            var location = RegistryHelper.GetSettingValue(SettingNamesEnum.ProgramLocation);

            // get the pdfwrite.txt path
            var pdfWriteTxtPath = Path.Combine(location, "pdfPrinter", "pdfwrite.txt");
            var gsPath = Path.Combine(location, "pdfPrinter", "gs\\gs8.53\\bin", "gswin32c.exe");

            // prepare the process start information
            var psi = new ProcessStartInfo(gsPath);

            // ---------------------------------------------------------------------------------------------
            // A) Make Ghostscript run in a writable temp folder (prevents Program Files ACL hangs in CI/sessions)
            // ---------------------------------------------------------------------------------------------
            var userTempRoot = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "AppData\\Local\\Temp");

            if (!Directory.Exists(userTempRoot))
            {
                Directory.CreateDirectory(userTempRoot);
            }
            var orgTempDir = userTempRoot;

            var outPdf      = Path.Combine(orgTempDir, spoolName + ".pdf");
            var inSourceFile = clientId; // fallback: original path passed by GS (we try to copy next)

            // Try to copy the print-spool input into the user's temp so GS can read it reliably.
            // If copying fails, we still fall back to the original path.
            string inUserTempCopy = null;
            try
            {
                inUserTempCopy = Path.Combine(orgTempDir, Guid.NewGuid().ToString("N") + ".prn");
                File.Copy(clientId, inUserTempCopy, true);
                inSourceFile = inUserTempCopy;
            }
            catch (Exception copyEx)
            {
                MessageBox.Show("Unable to copy print spool file to user temp. Ghostscript will use original path.\nOriginal: " + clientId + "\nFallback reason: " + copyEx.Message,
                    "PDF Printer Diagnostics", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // switches:
            // -sOutputFile     output file name and location
            // -c .setpdfwrite  setups ghostscript pdf writer
            // -f               input file name and location

            // Build GS arguments
            psi.Arguments = " @\"" + pdfWriteTxtPath + "\"  -sOutputFile=\"" + outPdf + "\" -c .setpdfwrite -f\"" + inSourceFile + "\"";

            // create the process
            var process = new Process();

            // -----------------------------------------------------------------
            // B) Make IO redirection non-blocking
            //    - CreateNoWindow hides the console GS would otherwise spawn
            //    - UseShellExecute = false required for redirects
            //    - WorkingDirectory/TEMP/TMP/TMPDIR point to the user temp
            //    - Standard* redirects let us read stdout/stderr without a pipe scan
            // -----------------------------------------------------------------
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.WorkingDirectory = orgTempDir;
            psi.EnvironmentVariables["TEMP"] = orgTempDir;
            psi.EnvironmentVariables["TMP"] = orgTempDir;
            psi.EnvironmentVariables["TMPDIR"] = orgTempDir;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;

            process.StartInfo = psi;

            // start the process
            process.Start();

            // Drain stdout/stderr promptly so GS doesn’t block on full pipes
            var stdin = process.StandardInput;
            var stdout = process.StandardOutput;

            stdin.AutoFlush = true;
            // If your arg file uses @pdfwrite.txt, we don't need to push more input.
            // Close stdin so GS knows there is no console input available:
            stdin.Close();

            var stdoutText = stdout.ReadToEnd();
            var stderrText = process.StandardError.ReadToEnd();

            stdout.Close();
            process.WaitForExit();   // this will now return deterministically
            var code = process.ExitCode;
            process.Close();

            // Surface concrete conversion result
            try
            {
                if (code == 0 && File.Exists(outPdf))
                {
                    // Optional: cleanup temp input
                    try
                    {
                        if (!string.IsNullOrEmpty(inUserTempCopy) && File.Exists(inUserTempCopy))
                        {
                            File.Delete(inUserTempCopy);
                        }
                        if (File.Exists(clientId))
                        {
                            File.Delete(clientId);
                        }
                    }
                    catch { /* ignore cleanup errors */ }

                    // Show the PDF
                    var xeditor = System.IO.Path.Combine(location, "application", "nordetra.exe");
                    Process.Start(xeditor, "/a \"" + outPdf + "\" /SDWd /FMWd");
                }
                else
                {
                    MessageBox.Show(
                        "Ghostscript failed.\nExit code: " + code + "\nInput used: " + inSourceFile + "\nOutput expected: " + outPdf +
                        "\n\nSTDERR:\n" + stderrText + "\n\nSTDOUT:\n" + stdoutText,
                        "Error converting File to PDF.", MessageBoxButton.OK, MessageBoxImage.Error);
                    try
                    {
                        if (File.Exists(clientId))
                        {
                            File.Delete(clientId);
                        }
                    }
                    catch { /* ignore cleanup errors */ }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n Kindly contact your administrator!", "Error converting File to PDF.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void FreeResources()
        {
            _pipeServer.Stop();
        }

        [STAThread]
        public static void Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("REDMON_SESSIONID") != null)
            {
                try
                {
                    var pipeClient = new NmPipeClient();
                    pipeClient.PipeName = @"\\.\pipe\veltevikNamedPipeNew" + Environment.GetEnvironmentVariable("REDMON_SESSIONID")?.ToString();
                    var connected = pipeClient.Connect();
                    if (!connected)
                    {
                      // if the other user is not logged in, then we need to exit we are creting pdf for
                      // user but fatter server has exiedt
                       Environment.Exit(0);
                    }
                    var spool_name = Environment.GetEnvironmentVariable("REDMON_DOCNAME");

                    // Wait for up to 10 seconds (adjust as needed)
                    int timeoutInSeconds = 10;
                    int elapsed = 0;
                    while (!File.Exists(args[0]) && elapsed < timeoutInSeconds)
                    {
                        elapsed++;
                        Thread.Sleep(1000);  // Sleep for 1 second
                    }

                    // Final check (after wait)
                    if (!File.Exists(args[0]))
                    {
                        Environment.Exit(0);  // Exit if file still doesn't exist
                    }

                    pipeClient.SendMessage(args[0] + "|" + spool_name);

                    while (File.Exists(args[0]))
                    {
                        Thread.Sleep(1000);
                    }

                    pipeClient = null;

                    Environment.Exit(0);

                }
                catch (Exception)
                {

                    throw;
                }

            }

            var assembly = Assembly.GetExecutingAssembly();
            var guidAttr = (GuidAttribute)assembly.GetCustomAttributes(typeof(GuidAttribute), true)[0];
            var appGuid = guidAttr.Value;

            _unique = string.Format(_unique, appGuid);

            if (!SingleInstance<App>.InitializeAsFirstInstance(_unique)) return;

            try {
                var dict = RegistryHelper.GetQuickFindRegistrySubKeys();
                if (dict.Count == 0)
                {
                    Process iProcess = null;
                    ProcessStartInfo si = new ProcessStartInfo();
                    var innerPath = RegistryHelper.GetSettingValue(SettingNamesEnum.ProgramLocation);

                    si.FileName = System.IO.Path.Combine(innerPath, "application", "ElevatedNordetra.exe");

                    si.Arguments = string.Format("/usersettings \"QuickFindHotKey-Ctrl:{0}\" ", "True");
                    si.Arguments += string.Format("\"QuickFindHotKey-Alt:{0}\" ", "False");
                    si.Arguments += string.Format("\"QuickFindHotKey-Shift:{0}\" ", "False");
                    si.Arguments += string.Format("\"QuickFindHotKey-Key:{0}\" ", 100.ToString());

                    si.Arguments += string.Format("\"SearchHotKey-Ctrl:{0}\" ", "True");
                    si.Arguments += string.Format("\"SearchHotKey-Alt:{0}\" ", "False");
                    si.Arguments += string.Format("\"SearchHotKey-Shift:{0}\" ", "False");
                    si.Arguments += string.Format("\"SearchHotKey-Key:{0}\" ", 101.ToString());
                    si.WindowStyle = ProcessWindowStyle.Normal;
                    si.UseShellExecute = true;
                    iProcess = Process.Start(si);
                    iProcess.WaitForExit();
                }

                _pipeServer = new NmPipeServer();
                _pipeServer.MessageReceived += new MessageReceivedHandler(pipeServer_MessageReceived);

                var process = System.Diagnostics.Process.GetCurrentProcess();
                uint pidFromProcessObj = (uint)process.Id;

                bool ret = ProcessIdToSessionId(pidFromProcessObj, out _sessionId);

                _pipeServer.PipeName = @"\\.\pipe\veltevikNamedPipeNew" + _sessionId.ToString();

                _pipeServer.Start();
            }
            catch(System.Exception) { }

            // Run app
            var app = new App();
            app.InitializeComponent();

            // After initialization complete, attempt cleanup temp folder

            try
            {
                Directory.Delete(RegistryHelper.GetSettingValue(SettingNamesEnum.ActualTempFolderPath), recursive: true);
            }
            catch
            {
                // Ignore any cleanup exceptions: either temp folder did not exist or it is still in use
            }

            app.Run();

            SingleInstance<App>.Cleanup();
        }

        /// <summary>
        /// Handles the SingleInstance<TApplication>.SignalExternalCommandLineArgs callback which received message that when the
        /// <para />application start-up path was invoked again.
        /// </summary>
        /// <param name="args">The argument.</param>
        public bool SignalExternalCommandLineArgs(System.Collections.Generic.IList<string> args)
        {
            if (args.Count > 1)
            {
                // When we double clicked the app, we got thrown into an infinite driven message loop because of to "**SignalExternalCommandLineArgs** args" each time App raised.
                // We added this hack.

                if (args[1].EndsWith("@qorgit@"))
                {
                    // comes in as "something___@qorgit@"
                    var s1 = args[1];

                    var s2 = args[1].Substring(0, args[1].Length - 8);

                    args[1] = "/f";  // "/f " to change the method called by "If we're dealing with a single parameter"
                    args.Add(s2);
                }
            }

            // When we start the app up we don't want to enqueue the args as otherwise they twice. MainWindow
            // will check in this case.
            if (!(Application.Current.MainWindow is MainWindow))
            {
                Queue.Enqueue(args);

            }

            if (Application.Current.MainWindow == null) return true;

            var index = args.IndexOf("/a");

            Application.Current.MainWindow.Visibility = Visibility.Visible;
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.BringIntoView();
            if (!(Application.Current.MainWindow is MainWindow))
            {
                return true;
            }
            ((MainWindow)Application.Current.MainWindow).HandleCommandLineParameters(args);

            return true;
        }

        private void OnAppStartup_UpdateThemeName(object sender, StartupEventArgs e)
        {
            DevExpress.Xpf.Core.ApplicationThemeHelper.UpdateApplicationThemeName();

        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var isCorrectSet = RegistryHelper.CheckRequiredValuesForSuccessfullLogin(false).GetAwaiter().GetResult();

            if (!isCorrectSet)
            {
                MaintainPreferences maintainPreferences = new MaintainPreferences(null);
                MainWindow = maintainPreferences;
                maintainPreferences.ShowDialog();
            }

            if (e.Args.Length > 0)
            {
                Queue.Enqueue(e.Args);
            }

            Framework.ActivateLicense("YOUR-GNOSTICE-LICENSE-KEY");

            _notifyIcon = (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon)FindResource("NotifyIcon");

            EntityManagerProvider = new Services.EntityManagerProvider();
            ShowLoginWindow();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            System.Windows.MessageBox.Show("UI thread exception: " + e.Exception.StackTrace);
            e.Handled = true;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Get the exception object
            Exception exception = e.ExceptionObject as Exception;

            if (exception != null)
            {
                string errorMessage = exception.Message;
                string stackTrace = exception.StackTrace;
                Console.WriteLine("Unhandled exception: " + errorMessage);
                Console.WriteLine("Stack Trace: " + stackTrace);
            }
            else
            {
                // Handle the case where the exception object is not of the expected type
                Console.WriteLine("Unhandled exception of unknown type.");
            }
        }

        public static void ShowLoginWindow()
        {
            var oldWindow = Application.Current.MainWindow;
            Application.Current.MainWindow = new LoginWindow();
            Application.Current.MainWindow.Show();
            // close the old window after it is no longer needed
            oldWindow?.Close();
        }

        public static void ShowMainWindow(long? companyId)
        {
            var oldWindow = Application.Current.MainWindow;
            Application.Current.MainWindow = new MainWindow(companyId);
            Application.Current.MainWindow.Show();
            // close the old window after it is no longer needed
            oldWindow?.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_pipeServer != null)
            {
                if(_pipeServer.Running) { _pipeServer.Stop(); _pipeServer = null; };
                
            }
            _notifyIcon.Dispose();

            base.OnExit(e);
        }
    }
}
