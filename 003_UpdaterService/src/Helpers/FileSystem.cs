/*
 * Handles file-system work for the update flow: copying the auto-update binaries from the receiver
 * install folder into the update binaries folder, creating and pruning that folder, and finding a
 * downloaded .msi. Every public method catches exceptions, logs them and reports failure through
 * its return value. A static feature-flag helper switches both DeleteDirectory and GetRTMEMsiPath
 * between the silent-update and normal layouts, which keeps them agreeing on where downloads live.
 * Removing each subfolder is left to the injected utility.
 */
using log4net;
using FeatureFlagDotNetHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

namespace UpdaterService.Helpers
{
    public class FileSystem : IFileSystem
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private UpdaterServiceUtility.IUtility utility;
        /// <summary>
        /// Shared by every instance; each constructor call runs Init on it again.
        /// </summary>
        private static FeatureFlagDotNetHelper.FeatureFlagDotNetHelper ldFeatureFlagHelper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();

        public FileSystem(UpdaterServiceUtility.IUtility iutility)
        {
            ldFeatureFlagHelper.Init("");
            this.utility = iutility;
        }

        /// <summary>
        /// Returns true only if every entry in Constants.AutoUpdateBinaries was copied. A missing
        /// source is logged and skipped so the remaining files still copy, but the result becomes
        /// false.
        /// </summary>
        public bool CopyUpdateBinaries(string receiverFolderPath, string updateBinariesFolderPath)
        {
            try
            {
                // Blank paths fail at once, before anything on disk is touched.
                if (string.IsNullOrWhiteSpace(receiverFolderPath) ||
                    string.IsNullOrWhiteSpace(updateBinariesFolderPath))
                {
                    return false;
                }

                // Keys are source paths relative to the receiver folder and values are destination
                // paths relative to the binaries folder; e.g. key A\x.dll with value x.dll maps
                // receiver\A\x.dll to binaries\x.dll. Duplicate combined keys make ToDictionary
                // throw, which the catch turns into false.
                Dictionary<string, string> binaryPaths = Constants.AutoUpdateBinaries.ToDictionary(
                    aub => Path.Combine(receiverFolderPath, aub.Key),
                    aub => Path.Combine(updateBinariesFolderPath, aub.Value)
                );

                var binariesCopied = true;
                foreach (var binaryPath in binaryPaths)
                {
                    var srcPath = binaryPath.Key;
                    var destPath = binaryPath.Value;

                    if (!File.Exists(srcPath))
                    {
                        binariesCopied = false;
                        Log.Error("Source file does not exist: " + srcPath);

                        continue;
                    }

                    // Destination values may contain subfolders, so each file's own parent
                    // directory is created when needed.
                    var destDirectory = Path.GetDirectoryName(destPath);
                    if (!Directory.Exists(destDirectory))
                    {
                        Directory.CreateDirectory(destDirectory);
                    }

                    // Overwrite is true, so files left over from an earlier run are replaced.
                    File.Copy(srcPath, destPath, true);
                }

                return binariesCopied;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while copying updater binaries from " + receiverFolderPath + " to " + updateBinariesFolderPath + ".", ex);

                return false;
            }
        }

        /// <summary>
        /// Returns true when the folder already exists as well; only an exception gives false.
        /// </summary>
        public bool CreateDirectory(string directoryPath)
        {
            try
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while creating directory " + directoryPath + ".", ex);

                return false;
            }
        }

        /// <summary>
        /// Removes only the subdirectories: files directly inside the folder, and the folder
        /// itself, stay. A missing folder counts as success.
        /// </summary>
        public bool DeleteDirectory(string directoryPath)
        {
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    string[] subDirectoryPaths = Directory.GetDirectories(directoryPath);
                    // Read once per call, so all subfolders are judged by the same flag value.
                    bool isSilentAutoUpdateEnabled = ldFeatureFlagHelper.isSilentAutoUpdateEnabled(true);
                    foreach (string subDirectoryPath in subDirectoryPaths)
                    {
                        //Keep msi in case of Silent update
                        if (isSilentAutoUpdateEnabled && subDirectoryPath.Equals(Path.Combine(directoryPath, Constants.DownloadedBinariesFolder)))
                        {
                            continue;
                        }
                        // An exception here stops the loop and returns false, leaving any later
                        // subfolders in place.
                        utility.DeleteDirectory(subDirectoryPath);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while deleting directory " + directoryPath + ".", ex);

                return false;
            }
        }

        /// <summary>
        /// Returns the first .msi found under a ObrotroReceiver folder, or empty on error or when
        /// the folder is missing. It returns null when the folder has no .msi, and callers treat
        /// null and empty alike.
        /// </summary>
        public string GetRTMEMsiPath(string folderPath)
        {
            try
            {
                // A missing folder skips the search and falls through to the empty return.
                if (Directory.Exists(folderPath))
                {
                    // With silent update on, the search goes to ObrotroReceiver beside the given
                    // folder, matching where DeleteDirectory keeps downloads. Otherwise it
                    // searches inside the given folder.
                    var msiFileFullPath = Directory
                        .GetFiles(ldFeatureFlagHelper.isSilentAutoUpdateEnabled(true) ?
                        Path.Combine(Path.GetDirectoryName(folderPath), "ObrotroReceiver") : Path.Combine(folderPath, "ObrotroReceiver"), "*.msi", SearchOption.AllDirectories)
                        .FirstOrDefault();

                    Log.Info($"Downloaded RTME msi path: {msiFileFullPath}");

                    return msiFileFullPath;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while getting RTME file path inside {folderPath}.", ex);
            }

            return string.Empty;
        }
    }
}
