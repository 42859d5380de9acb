/*
 * Builds the two service entry objects, the named-pipe handler and the periodic update check, from
 * one set of static collaborators. The validator, client info, file system, registry values,
 * launcher and cleanup are created once per process and shared by both, while each call creates a
 * fresh UpdateInstallHandler over them.
 */
using UpdaterService.InstallHandlers;
using UpdaterService.NamedPipe;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility.ProcessLaunch;

namespace UpdaterService.Helpers
{
    public static class UpdaterServiceFactory
    {
        private static readonly UpdateValidator updateValidator = new UpdateValidator();
        private static readonly ClientInfo clientInfo = new ClientInfo();
        private static readonly FileSystem fileSystem = new FileSystem(new Utility());
        private static readonly RegistryValues registryValues = new RegistryValues();
        private static readonly UserModeProcessLauncher userModeProcessLauncher = new UserModeProcessLauncher();
        /// <summary>
        /// Declared after fileSystem and registryValues because static field initialisers run in
        /// textual order; placed above them, it would receive nulls.
        /// </summary>
        private static readonly CleanUp cleanUp = new CleanUp(fileSystem, registryValues);

        public static UpdaterServicePipe GetUpdaterServicePipe()
        {
            var updateInstallHandler = new UpdateInstallHandler(clientInfo, userModeProcessLauncher, fileSystem, registryValues);

            return new UpdaterServicePipe(updateValidator, clientInfo, updateInstallHandler);
        }

        public static PeriodicUpdateCheck GetPeriodicUpdateCheck()
        {
            var updateInstallHandler = new UpdateInstallHandler(clientInfo, userModeProcessLauncher, fileSystem, registryValues);

            return new PeriodicUpdateCheck(updateInstallHandler, registryValues, updateValidator, clientInfo, cleanUp);
        }
    }
}
