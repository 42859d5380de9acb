/*
 * Locates an installed client component on disk and chooses how to launch it.
 * DiscoverICALaunchMethod walks a fixed, ordered table of component entries four times, once per
 * lookup source: Windows Installer component registration, the InprocServer32 folder of one COM
 * class ID, a folder under Program Files, and the folder of a file-type open command. Each pass
 * calls FindComponentPath with only that one source filled in. The first entry that resolves to an
 * existing file meeting its minimum version supplies both the path and the launch method. Entries
 * whose launch method is listed in Config.DisabledICAMethods are skipped in every pass.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Text;
using Diagnostics = Dazzle.Logger.Tracer;
using Microsoft.Win32;

namespace Dazzle
{
    internal static class ObrotroClientInterop
    {
        /// <summary>
        /// Returns the component's install state and writes its path into the buffer; pathLength is
        /// passed in as the buffer capacity and updated by the call.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        private static extern uint MsiGetComponentPath(string product, string component, StringBuilder path, ref int pathLength);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        private static extern uint MsiGetProductCode(string component, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);
        /// <summary>
        /// The install state meaning the component is on the local disk; any other state returned
        /// by MsiGetComponentPath leaves the path null.
        /// </summary>
        private const int INSTALLSTATE_LOCAL = 3;

        /// <summary>
        /// A braced GUID string is 38 characters long, and the product code buffer adds one for the
        /// terminating null.
        /// </summary>
        private const int MaxGuidLength = 38;
        private const int MaxPathLength = 1024;

        #region MSI utility routines
        /// <summary>
        /// Finds the component using the MSI database. The ICA client install sets up
        /// some component IDs, which is a GUID the component is registered as
        /// in the MSI database. Things like the CCM module are registered this way.
        /// Executables are not registered like this, so this function is not useful
        /// then.
        /// </summary>
        private static string FindComponentPathFromMsi(string componentId, out string version)
        {
            // Set first so the out value stays null on every exit unless the product info lookup
            // succeeds, including when an exception is caught.
            version = null;

            try
            {
                // First find the product code assoicated with the component.
                StringBuilder productCode = new StringBuilder(MaxGuidLength + 1);
                string componentPath = null;

                // Zero means the component is registered to a product; any other result falls
                // through to the final return null.
                if (MsiGetProductCode(componentId, productCode) == 0)
                {
                    // Then we can ask for the component path.
                    int pathLength = MaxPathLength;
                    StringBuilder pathBuf = new StringBuilder(pathLength);
                    // Only a locally installed state yields a path. For other states componentPath
                    // stays null, but the version is still read below.
                    if (MsiGetComponentPath(productCode.ToString(), componentId, pathBuf, ref pathLength) == INSTALLSTATE_LOCAL)
                    {
                        componentPath = pathBuf.ToString();
                        // We also double check to ensure the file really does exist (in case it was deleted after being registered
                        // in the MSI database)
                        if (!File.Exists(componentPath))
                            componentPath = null;
                    }

                    // The version comes from the owning product, not from the component file, and
                    // is set even when componentPath ends up null.
                    int versionLength = 16;
                    StringBuilder versionBuf = new StringBuilder(versionLength);
                    if (MsiGetProductInfo(productCode.ToString(), "VersionString", versionBuf, ref versionLength) == 0)
                        version = versionBuf.ToString();

                    // May return null with version set, when the component is registered but not
                    // local or its file is gone.
                    return componentPath;
                }
            }
            catch (Exception e)
            {
                // Any failure in the native calls or the file check is logged and turns into a
                // null result.
                Diagnostics.Misc.Trace("MSI lookup excecption componentId={0} exception={1}", componentId, e.Message);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Finds an component we are interested in. That is, the component code (if supplied)
        /// or the clsid (if supplied) or a standard location (if supplied) or on the FTA
        /// folder.
        /// </summary>
        internal static string FindComponentPath(
            string componentCode, string filename, string clsid = null, string standardPath = null, string ftakey = null,
            bool useftaprog = false, string minVersion = null)
        {
            // Tries up to four sources in fixed order: MSI, COM class folder, Program Files, then
            // the file-type command. Each runs only when its argument is non-null. Returns the
            // first existing path whose version satisfies minVersion, otherwise null.
            string path;
            if (componentCode != null)
            {
                string version;
                path = FindComponentPathFromMsi(componentCode, out version);
                // The product version from MSI is preferred. The file's own version is read only
                // when that is missing and a minimum was requested. File.Exists(null) is false, so
                // a null path skips this step.
                if (string.IsNullOrEmpty(version) && File.Exists(path) && !string.IsNullOrEmpty(minVersion))
                {
                    version = GetVersionFromPath(path);
                }
                // With no minVersion, any found path passes even if its version is unknown. With a
                // minVersion and no version, the check fails and the later sources are tried.
                if (path != null && VersionGreaterThanOrEqual(version, minVersion))
                {
                    Diagnostics.Misc.Trace("Found component {0} using MSI lookup, path={1}", filename, path);
                    return path;
                }
            }

            if (clsid != null)
            {
                string key = "HKEY_CLASSES_ROOT\\CLSID\\" + clsid + "\\InprocServer32";

                // The default value of InprocServer32 names the registered server file. The wanted
                // file is looked for in the same folder, not the server itself.
                string inProcServerPath = Microsoft.Win32.Registry.GetValue(key, null, null) as string;
                if (inProcServerPath != null)
                {
                    path = Path.GetDirectoryName(inProcServerPath) + "\\" + filename;
                    if (File.Exists(path) && FileVersionOK(path, minVersion))
                    {
                        Diagnostics.Misc.Trace("Found component {0} using COM lookup, path={1}", filename, path);
                        return path;
                    }
                }
            }

            if (standardPath != null)
            {
                // When ProgramFiles(x86) is defined, that folder is used instead of ProgramFiles.
                // standardPath must begin and end with a backslash, e.g. "\\A\\B\\" + "x.exe"
                // gives "%ProgramFiles(x86)%\\A\\B\\x.exe" before expansion.
                if (Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)
                {
                    path = Utils.ExpandEnvironmentVariables("%ProgramFiles(x86)%" + standardPath + filename);
                }
                else
                {
                    path = Utils.ExpandEnvironmentVariables("%ProgramFiles%" + standardPath + filename);
                }

                if (File.Exists(path) && FileVersionOK(path, minVersion))
                {
                    Diagnostics.Misc.Trace("Found component {0} in standard location, path={1}", filename, path);
                    return path;
                }
            }

            if (ftakey != null)
            {
                string key = "HKEY_CLASSES_ROOT\\" + ftakey + "\\shell\\open\\command";
                // The default value of the open command. The first token from Utils.Tokenize is
                // taken as the registered program's path, and its folder is searched for filename.
                string command = Microsoft.Win32.Registry.GetValue(key, null, null) as string;
                if (command != null)
                {
                    var tokens = Utils.Tokenize(command);
                    command = tokens[0];
                    if (File.Exists(command))
                    {
                        path = Path.GetDirectoryName(command) + "\\" + filename;
                        if (File.Exists(path) && FileVersionOK(path, minVersion))
                        {
                            Diagnostics.Misc.Trace("Found component {0} using FTA folder, path={1}", filename, path);
                            return path;
                        }
                        // With useftaprog set, the registered program itself is accepted when
                        // filename is not found beside it.
                        if (useftaprog)
                        {
                            path = command;
                            if (File.Exists(path) && FileVersionOK(path, minVersion))
                            {
                                Diagnostics.Misc.Trace("Found component {0} using FTA, path={1}", filename, path);
                                return path;
                            }
                        }
                    }
                }
            }
            Diagnostics.Misc.Trace("Didn't find component {0}", filename);
            return null;
        }

        /// <summary>
        /// Skips reading the file when no minimum is given; otherwise compares the file's
        /// FileVersion against minVersion.
        /// </summary>
        private static bool FileVersionOK(string path, string minVersion)
        {
            if (string.IsNullOrEmpty(minVersion))
            {
                return true;
            }
            return VersionGreaterThanOrEqual(GetVersionFromPath(path), minVersion);
        }

        private static string GetVersionFromPath(string path)
        {
            try
            {
                // Any exception becomes null, and a null version fails every non-empty minimum.
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Compares the dot-separated numeric parts from left to right, and the first part that
        /// differs decides. Extra trailing parts in version pass, extra parts in minVersion fail.
        /// E.g. "12.1.300" vs "12.0" is true at 1&gt;0; "12.0.1" vs "12.0" is true; "12" vs "12.0"
        /// is false; "11.9" vs "12.0" is false.
        /// </summary>
        private static bool VersionGreaterThanOrEqual(string version, string minVersion)
        {
            try
            {
                if (string.IsNullOrEmpty(minVersion))
                {
                    return true;
                }
                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }
                string[] versionParts = version.Trim().Split('.');
                string[] minVersionParts = minVersion.Trim().Split('.');
                for (int i = 0; i < versionParts.Length; i++)
                {
                    if (minVersionParts.Length <= i)
                    {
                        return true;
                    }
                    // A part that is not numeric makes int.Parse throw, and the catch returns
                    // false.
                    int currentPart = int.Parse(versionParts[i]);
                    int minVersionPart = int.Parse(minVersionParts[i]);
                    if (currentPart < minVersionPart)
                    {
                        return false;
                    }
                    if (currentPart > minVersionPart)
                    {
                        return true;
                    }
                }
                if (minVersionParts.Length > versionParts.Length)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ordered candidates, tried top to bottom within each discovery pass, so earlier entries
        /// win. A later entry with the same component ID is reached only when an earlier one is
        /// disabled or fails its minimum version.
        /// </summary>
        private static IcaComponentData[] IcaData = new IcaComponentData[]
        {
            // preferred: CCM MSI
            new IcaComponentData("{3BAD50F6-8261-41E4-95F7-461B978DE424}", "ccmsdk.dll", false, ICALaunchMethod.CCMUrl, "12.0"),
            // preferred: CCM MSI  12.0+
            new IcaComponentData("{3BAD50F6-8261-41E4-95F7-461B978DE424}", "ccmsdk.dll", false, ICALaunchMethod.CCMNoUrl, null),
            // preferred: CCM MSI  below 12.0
            new IcaComponentData("{3BAD50F6-8261-41E4-95F7-461B978DE424}", "ccmsdk.dll", false, ICALaunchMethod.CCMUrl, null),
            // preferred: WFCRun MSI
            new IcaComponentData("{1762F5BA-3F32-4A41-90CB-83C447BE6ED2}", "wfcrun32.exe", false, ICALaunchMethod.Wfcrun, null),
            // preferred: wfica32 MSI
            new IcaComponentData("{DEAEF21B-4507-4142-9853-BE482CCA8FB2}", "wfica32.exe", false, ICALaunchMethod.Wfica, null),
        };

        /// <summary>
        /// Bundles the lookup inputs for FindComponentPath with the launch method to select when
        /// that lookup succeeds. Values are set only by the constructor.
        /// </summary>
        private class IcaComponentData
        {
            public string ComponentId { get; private set; }
            public string FileName { get; private set; }
            public bool UseFtaProg { get; private set; }
            public ICALaunchMethod IcaLaunchMethod { get; private set; }
            public string MinVersion { get; private set; }

            public IcaComponentData(
                string ComponentId,
                string FileName,
                bool UseFtaProg,
                ICALaunchMethod IcaLaunchMethod,
                string MinVersion
            )
            {
                this.ComponentId = ComponentId;
                this.FileName = FileName;
                this.UseFtaProg = UseFtaProg;
                this.IcaLaunchMethod = IcaLaunchMethod;
                this.MinVersion = MinVersion;
            }
        }

        private static bool IcaLaunchMethodIsDisabled(IcaComponentData component)
        {
            // Compared using the enum member name of the entry's launch method. A null list
            // disables nothing.
            if (Config.DisabledICAMethods != null &&
                Config.DisabledICAMethods.Contains(
                    System.Enum.GetName(typeof(ICALaunchMethod), component.IcaLaunchMethod)))
                return true;
            return false;
        }

        /// <summary>
        /// Appended to the Program Files folder and followed directly by a file name, so it begins
        /// and ends with a separator.
        /// </summary>
        private const string standardICAPath = "\\Obrotro\\ICA Client\\";
        private const string icaFtaKey = "WinFrameICA";
        private const string icaClsid = "{238F6F83-B8B4-11CF-8771-00A024541EE3}";

        /// <summary>
        /// Source order outranks table order. Every entry is tried against MSI before any is tried
        /// by class ID, and so on, so an MSI match for a later entry beats a COM match for an
        /// earlier one.
        /// </summary>
        internal static void DiscoverICALaunchMethod(out string _ObrotroICAPath, out ICALaunchMethod _icaLaunchMethod)
        {
            string path;

            // Let us first check for CCM MSI
            foreach (IcaComponentData cd in IcaData)
            {
                if (IcaLaunchMethodIsDisabled(cd))
                    continue;
                path = FindComponentPath(cd.ComponentId, cd.FileName, null, null, null, cd.UseFtaProg, cd.MinVersion);
                if (path != null)
                {
                    _ObrotroICAPath = path;
                    _icaLaunchMethod = cd.IcaLaunchMethod;
                    Diagnostics.Launch.Trace("Select ICALaunch method (msi) as {0} at {1}", _ObrotroICAPath, _icaLaunchMethod);
                    return;
                }
            }

            foreach (IcaComponentData cd in IcaData)
            {
                if (IcaLaunchMethodIsDisabled(cd))
                    continue;
                path = FindComponentPath(null, cd.FileName, icaClsid, null, null, cd.UseFtaProg, cd.MinVersion);
                if (path != null)
                {
                    _ObrotroICAPath = path;
                    _icaLaunchMethod = cd.IcaLaunchMethod;
                    Diagnostics.Launch.Trace("Select ICALaunch method (clsid) as {0} at {1}", _ObrotroICAPath, _icaLaunchMethod);
                    return;
                }
            }

            foreach (IcaComponentData cd in IcaData)
            {
                if (IcaLaunchMethodIsDisabled(cd))
                    continue;
                path = FindComponentPath(null, cd.FileName, null, standardICAPath, null, cd.UseFtaProg, cd.MinVersion);
                if (path != null)
                {
                    _ObrotroICAPath = path;
                    _icaLaunchMethod = cd.IcaLaunchMethod;
                    Diagnostics.Launch.Trace("Select ICALaunch method (std) as {0} at {1}", _ObrotroICAPath, _icaLaunchMethod);
                    return;
                }
            }

            foreach (IcaComponentData cd in IcaData)
            {
                if (IcaLaunchMethodIsDisabled(cd))
                    continue;
                path = FindComponentPath(null, cd.FileName, null, null, icaFtaKey, cd.UseFtaProg, cd.MinVersion);
                if (path != null)
                {
                    _ObrotroICAPath = path;
                    _icaLaunchMethod = cd.IcaLaunchMethod;
                    Diagnostics.Launch.Trace("Select ICALaunch method (fta) as {0} at {1}", _ObrotroICAPath, _icaLaunchMethod);
                    return;
                }
            }

            // No enabled entry was found by any source, so both outputs report nothing found.
            _ObrotroICAPath = null;
            _icaLaunchMethod = ICALaunchMethod.None;
            return;
        }
    }
}
