/*
 * Entry point of the Windows service: sets up log4net with a log file under the Program Files
 * folder, then hands control to the service control manager with one UpdaterService instance.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using log4net.Core;
using System.ServiceProcess;
using log4net.Util;

namespace UpdaterService
{
    public static class Program
    {
        /// <summary>
        /// Assigned only in InitializeLogging after configuration succeeds; stays null if setup
        /// fails.
        /// </summary>
        private static ILog Log;

        /// <summary>
        /// Entry point of the Updater service.
        /// </summary>
        public static void Main()
        {
            // Configure log4net manually before creating the logger
            InitializeLogging();

            // Blocks until the service stops. Logging is configured first, so loggers created when
            // the service types load write to the chosen file.
            ServiceBase.Run(new ServiceBase[] { new UpdaterService() });
        }

        /// <summary>
        /// Configures log4net to log in Program Files\Obrotro\Logs
        /// </summary>
        private static void InitializeLogging()
        {
            // Any failure, such as no right to create the folder, is swallowed so the service
            // still starts, only without this logging setup.
            try
            {
                // Set up separate log path for Updater service
                string logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Obrotro", "Logs");

                // Create folder if it doesn't exist
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }

                // The file path is stored as a global property before XmlConfigurator.Configure
                // runs, so the configuration read at that point can use it.
                string logFilePath = Path.Combine(logDirectory, "UpdaterService.log");

                // Set log file path in GlobalContext
                GlobalContext.Properties["LogFilePath"] = logFilePath;

                // Load log4net configuration
                XmlConfigurator.Configure();

                // Log initialization success
                Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                Log.Info("UpdaterService logging initialized successfully.");
            }
            catch (Exception)
            {
            }
        }
    }
}
