/*
 * Removes SelfService and Dazzle data from local application data folders, scrubbing stored
 * credentials before each deletion. For the current user it clears Obrotro\SelfService but keeps
 * the folder the running assembly loads from. For all users it walks each profile's local app data
 * folder, found by PlatformEnumerator. PlatformEnumerator works out the profiles root from the
 * current user's path and falls back to fixed XP or Vista-era layouts, or to no profiles. Errors
 * are logged and ignored at both the per-folder and the outer level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dazzle.Credentials;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.Helper {
    internal class SelfServiceLocalAppData {
        private const int VISTA_MAJOR_VERSION = 6;
        private const int XP_MAJOR_VERSION = 5;

        internal static void DeleteForCurrentUser() {
            try
            {
                String localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                using (Tracer.Misc.Block("Scrub current user local app folder: {0}", localAppData))
                {
                    try 
                    {
                        // Credentials are scrubbed before anything is deleted, while the folder
                        // still exists.
                        String mySelfServiceDir = Path.Combine(localAppData, "Obrotro\\SelfService");
                        Scrub(mySelfServiceDir);
                        // If the folder is missing, GetDirectories throws; the inner catch logs
                        // this and the method returns normally.
                        foreach (String path in Directory.GetDirectories(mySelfServiceDir))
                        {
                            // delete the folder only if it is not the folder where current executable is running from.
                            if (String.Equals(path, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                            {
                                continue;
                            }
                            Directory.Delete(path, true);
                        }
                        // Only top-level files are removed here; subfolders were handled by the
                        // loop above.
                        foreach (String file in Directory.GetFiles(mySelfServiceDir))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Misc.Error(ex, "Got exception scrubbing dir");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error(ex, "Error - ignore");
            }
        }

        internal static void DeletForAllUsers()
        {
            try
            {
                // Each profile gets its own try/catch, so a failure in one profile does not stop
                // the others.
                foreach (DirectoryInfo localAppData in PlatformEnumerator)
                {
                    using (Tracer.Misc.Block("Scrub local app folder: {0}", localAppData))
                    {
                        try
                        {
                            String obrotroDir = Path.Combine(localAppData.FullName, "Obrotro");
                            String mySelfServiceDir = Path.Combine(obrotroDir, "Dazzle");
                            String selfServiceDir = Path.Combine(obrotroDir, "SelfService");
                            
                            // "Program Files\SelfService.exe" file will be there until GALRIZO also uninstalled. But user profile SelfService should be cleaned.
                            var selfServiceKeyPath = Path.Combine (selfServiceDir, @"Program Files\SelfService.exe");

                            //Always clean dazzle profile
                            if (Directory.Exists(mySelfServiceDir))
                            {
                                // The Dazzle folder is removed whether or not SelfService is
                                // installed locally.
                                Scrub(mySelfServiceDir);
                                Directory.Delete (mySelfServiceDir, true);
                            }   


                            //Check GALRIZO is installed locally
                            if (!File.Exists(selfServiceKeyPath))
                            {
                                // clean SelfService dir
                                if (Directory.Exists(selfServiceDir))
                                {
                                    Scrub(selfServiceDir);
                                    Directory.Delete (selfServiceDir, true);
                                }

                                // clean Obrotro folder for this user if it is empty
                                if (Directory.Exists (obrotroDir) &&
                                    Directory.GetDirectories (obrotroDir).Length == 0 &&
                                    Directory.GetFiles (obrotroDir).Length == 0)
                                {
                                    // Directory.Delete without the recursive flag would throw if
                                    // the folder were not empty. The checks above keep the shared
                                    // Obrotro folder whenever anything else still lives in it.
                                    Directory.Delete (obrotroDir);
                                }
                            }
                            else
                            {
                                // When SelfService.exe is present, the SelfService and Obrotro
                                // folders are left alone.
                                Tracer.Misc.Trace("Skipping folder cleanup because Self Service is also installed locally. Keypath is {0}", selfServiceKeyPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Tracer.Misc.Error(ex, "Got exception scrubbing dir");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error(ex, "Error - ignore");
            }
        }

        /// <summary>
        /// Credential scrubbing is delegated to CredentialStorage for everything under the given
        /// path.
        /// </summary>
        private static void Scrub(String dazzlePath) {
            CredentialStorage.ScrubAllStoredCredentials(dazzlePath);
        }

        private interface IUserLocalAppDataEnumerator : IEnumerable<DirectoryInfo> {}
        
        /// <summary>
        /// Yields the local app data folder of each subfolder under profileParent, skipping
        /// profiles where that folder does not exist. Because it is an iterator, the directory
        /// reads happen during the foreach in DeletForAllUsers, where the outer catch handles
        /// failures.
        /// </summary>
        private class UserProfileEnumerator : IUserLocalAppDataEnumerator, IEnumerable<DirectoryInfo>
        {
            private String localAppDataRelativePath;
            private String profileParent;
            public UserProfileEnumerator(String profileParent, String localAppDataRelativePath)
            {
                this.profileParent = profileParent;
                this.localAppDataRelativePath = localAppDataRelativePath;
            }

            public IEnumerator<DirectoryInfo> GetEnumerator()
            {
                DirectoryInfo parentDirInfo = new DirectoryInfo(profileParent);
                // A missing profiles root yields an empty sequence instead of throwing.
                if (parentDirInfo.Exists)
                {
                    foreach (DirectoryInfo profileDirInfo in parentDirInfo.GetDirectories())
                    {
                        DirectoryInfo appDataDirInfo = new DirectoryInfo(Path.Combine(profileDirInfo.FullName, localAppDataRelativePath));
                        if (appDataDirInfo.Exists)
                        {
                            yield return appDataDirInfo;
                        }  
                    }
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
        /// <summary>
        /// An empty sequence, used when no profile layout is known, so DeletForAllUsers does
        /// nothing.
        /// </summary>
        private class NullEnumerator : IUserLocalAppDataEnumerator, IEnumerable<DirectoryInfo>
        {
            public IEnumerator<DirectoryInfo> GetEnumerator()
            {
                return ((IEnumerable<DirectoryInfo>)new List<DirectoryInfo>()).GetEnumerator();            
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
        /// <summary>
        /// Example: with local app data at C:\Users\&lt;user&gt;\AppData\Local, the user name is
        /// found at index 9. That gives profileParent "C:\Users\" and a relative path
        /// "AppData\Local", taken from after the next backslash.
        /// </summary>
        private static IUserLocalAppDataEnumerator PlatformEnumerator
        {
            get
            {
                try
                {
                    String user = Environment.GetEnvironmentVariable("USERNAME");
                    String localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    // IndexOf finds the first occurrence of the user name. A missing USERNAME
                    // variable throws and falls back like a missing match does.
                    int ndx = localAppData.IndexOf(user);

                    if (ndx == -1)
                    {
                        throw new Exception("fall through to exception handler");
                    }

                    String localAppDataParent = localAppData.Substring(0, ndx);
                    String localAppDataRelativePath = localAppData.Substring(localAppData.IndexOf('\\', ndx) + 1);

                    return new UserProfileEnumerator(localAppDataParent, localAppDataRelativePath);
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Error(ex, "Got exception evaluating local appdata folder - fall back");
                    // Major version 5 uses the Documents and Settings layout and 6 uses the users
                    // layout. Any other major version yields no profiles.
                    switch (Environment.OSVersion.Version.Major)
                    {
                        case XP_MAJOR_VERSION:
                            return new UserProfileEnumerator(Environment.ExpandEnvironmentVariables("%SYSTEMDRIVE%") + @"\Documents and Settings", @"Local Settings\Application Data");
                        case VISTA_MAJOR_VERSION:
                            return new UserProfileEnumerator(Environment.ExpandEnvironmentVariables("%SYSTEMDRIVE%") + @"\users\", @"AppData\Local");
                        default:
                            return new NullEnumerator();
                    }
                }
            }
        }
    }
}
