/*
 * Defines the installer that registers the service to run as LocalSystem, and the service itself.
 * On start the service builds two workers through the factory. One is the periodic update check,
 * started on a thread-pool task. The other is the named pipe server, whose accept loop runs until
 * the alive flag is cleared. On stop the service clears that flag and stops the update timer. Both
 * workers are held in static fields, so OnStop reaches the instances created in OnStart.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using UpdaterService;
using log4net;
using log4net.Config;
using log4net.Util;
using UpdaterService.Helpers;
using UpdaterService.InstallHandlers;
using System.Configuration.Install;
using System.ComponentModel;

namespace UpdaterService
{
    /// <summary>
    /// RunInstaller marks this class for installation tools that scan the assembly for installers.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Initializes a new instance of ProjectInstaller - Constructor
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used, and it disposes all resources.
        /// </summary>
        /// <param name="disposing">Disposing want to reclaim memory</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize Component method
        /// </summary>
        private void InitializeComponent()
        {
            var serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            var serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            // serviceProcessInstaller
            serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;

            // serviceInstaller
            serviceInstaller.ServiceName = "GALRIZOUpdaterService";
            serviceInstaller.Description = "Obrotro Workspace App Updater service is essential for updation.";


            // ProjectInstaller
            Installers.AddRange(new Installer[] {
                serviceProcessInstaller,
                serviceInstaller });

        }
    }
    /// <summary>
    /// Windows service that runs the periodic update check and the updater named pipe server
    /// </summary>
    public class UpdaterService : ServiceBase
    {
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static so that OnStop, handling a later request from the service control manager, sees
        /// the instance set in OnStart; stays null if the factory call throws.
        /// </summary>
        private static NamedPipe.UpdaterServicePipe updaterServicePipe;
        private static InstallHandlers.PeriodicUpdateCheck periodicUpdateCheck;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// UpdaterService
        /// </summary>
        public UpdaterService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). 
        /// Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command. An array of strings that represent the options to use when starting the service.</param>
        protected override void OnStart(string[] args)
        {
            Log.Info("Starting UpdaterService.");

            // The update check starts first; its start is queued on another task, so this call
            // does not wait for the first check.
            InitializePeriodicUpdateCheck();

            // Not awaited, so OnStart returns to the service control manager right away. The
            // returned task is dropped, and its errors are only logged inside the method.
            InitializeNamedPipeCreationAsync();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). 
        /// Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping UpdaterService.");
            if (updaterServicePipe != null)
            {
                // Clearing the flag does not wake a server instance blocked waiting for a client;
                // the accept loop ends when it next tests the flag.
                updaterServicePipe.IsUpdaterServiceAlive = false;
            }

            if (periodicUpdateCheck != null)
            {
                // Returns false without effect if the timer was never created.
                periodicUpdateCheck.StopPeriodicUpdateCheck();
            }
        }

        /// <summary>
        /// Initializes and starts periodic update check
        /// </summary>
        private void InitializePeriodicUpdateCheck()
        {
            periodicUpdateCheck = Helpers.UpdaterServiceFactory.GetPeriodicUpdateCheck();
            periodicUpdateCheck.CheckForUpdatesPeriodically();
        }

        /// <summary>
        /// Creates the updater service named pipe and starts serving named pipe clients
        /// </summary>
        /// <returns>Task of the named pipe initialization</returns>
        private static async Task InitializeNamedPipeCreationAsync()
        {
            try
            {
                updaterServicePipe = Helpers.UpdaterServiceFactory.GetUpdaterServicePipe();
                // Must be set before the call below, because the accept loop tests it on entry and
                // would otherwise exit at once.
                updaterServicePipe.IsUpdaterServiceAlive = true;
                // This await finishes only when the accept loop ends, so the log line below
                // appears at stop time or after a failure.
                bool isPipeCommunicationTriggered = await updaterServicePipe.CommunicateOverNamedPipeAsync();
                Log.Info($"Named pipe communication initialization triggered: {isPipeCommunicationTriggered}");
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while initializing named pipe creation.", ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "GALRIZOUpdaterService";
        }
    }
}
