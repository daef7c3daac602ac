/*
 * Runs as a Windows service host. It reads the ServerWorkingFolder app setting into log4net's
 * LogFileName property, configures log4net from the app config, logs any unhandled exception, then
 * passes Service1 to the service control manager.
 */
using MonitoringService;
using System;
using System.Configuration;
using log4net;
using System.ServiceProcess;
using System.IO;

namespace MonitoringService
{
    /// <summary>
    /// Each member has an explicit number, so reordering members keeps their stored values.
    /// </summary>
    public enum SettingNamesEnum
    {
        NordetraWebUrl = 0,
        ActualTempFolderPath = 1,
        ActualDataInPath = 2,
        TempFolderPath = 3,
        MyDocument = 4,
        ChecoutLocation = 5,
        DataOut = 6,
        DataIn = 7,
        LostAndFound = 8,
        WorkingFolderLocation = 9,
        DefaultWorkingFolderLocation = 10,
        ProgramLocation = 11,
        DefaultPushOutgoingEmailToNordetra = 12,
        PushOutgoingEmailToNordetra = 13,
        ServerWorkingFolder = 14
    };
    static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        static void Main()
        {
            string serverWorkingFolder = ConfigurationManager.AppSettings["ServerWorkingFolder"].ToString();
            // Must precede Configure so appenders can read the property; a folder "D:\srv" gives
            // "D:\srv\xmllogs\oitxml".
            log4net.GlobalContext.Properties["LogFileName"] = Path.Combine(serverWorkingFolder, "xmllogs", "oitxml");
            log4net.Config.XmlConfigurator.Configure();

            // The handler only logs and does not stop the process from ending.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1() 
			};
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }

        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Log.Error("Unhandled Exception", (Exception)args.ExceptionObject);
        }
    }
}
