/*
 * Removes leftover update binaries and the update-install-complete registry status, but only once
 * the caller reports that no updater process is running. The folder to prune is the parent of the
 * registry's update binaries folder path, and FileSystem.DeleteDirectory decides which subfolders
 * stay. Any exception is logged and swallowed, so callers never see a failure.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using UpdaterService.Validation;
using UpdaterServiceUtility;

namespace UpdaterService.Helpers
{
    public class CleanUp : ICleanUp
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IFileSystem fileSystem;
        private readonly IRegistryValues registryValues;

        public CleanUp(IFileSystem fileSystem, IRegistryValues registryValues)
        {
            Validator.ValidateObject(fileSystem, "fileSystem");
            Validator.ValidateObject(registryValues, "registryValues");

            this.fileSystem = fileSystem;
            this.registryValues = registryValues;
        }

        public void CleanupUpdateBinariesAndRegistry(bool isUpdaterProcessesRunning)
        {
            try
            {
                Log.Info($"Are Updater processes running : {isUpdaterProcessesRunning}");
                // When the caller reports updater processes running, neither the folder nor the
                // registry status is touched.
                if (!isUpdaterProcessesRunning)
                {
                    // GetDirectoryName takes the parent, e.g. C:\X\Updates\Bin becomes
                    // C:\X\Updates; a null registry value gives null, and DeleteDirectory then
                    // finds no folder to prune.
                    var updateBinariesFolderPath = Path.GetDirectoryName(registryValues.GetUpdateBinariesFolderPath());

                    var isDeleted = fileSystem.DeleteDirectory(updateBinariesFolderPath);
                    Log.Info($"{updateBinariesFolderPath} deleted successfully: {isDeleted}");

                    var isUpdateInstallStatusDeleted = registryValues.DeleteUpdateInstallCompleteStatus();
                    Log.Info($"UpdateInstall status deleted from registry successfully: {isUpdateInstallStatusDeleted}");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while trying to cleanup update binaries.", ex);
            }
        }
    }
}
