/*
 * Loads a native branding library at run time and serves its brand name, help URL and rebranding
 * type through static properties. When the library or any of its three exports cannot be found,
 * the properties fall back to built-in defaults. Each static property gets the single shared
 * instance, calls Init, and queries the native function pointers only when Init reports success.
 * Init finds the library from an explicit path, else from an install folder read from the
 * registry, else from two folders relative to the application base directory. The brand name and
 * help URL are cached in static fields after their first non-empty read; the rebranding type is
 * requested from the library on every call.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System;
using Microsoft.Win32;          //For Registry Key values

namespace BrandingHelper
{
    public sealed class BrandingHelper
    {

        public const string STR_DEFAULT_BRAND_NAME = "Obrotro Workspace";
        /// <summary>
        /// Registry subkey looked up first under the local machine hive and then under the current
        /// user hive. Its InstallFolder value is the folder that the Receiver subfolder and library
        /// name are appended to.
        /// </summary>
        public const string GALRIZORegistryLocation = "Software\\Obrotro\\Install\\ICA Client";
        public const string GALRIZOLaunchLocation = "InstallFolder";
        public const string Receiver = "Receiver";
        /// <summary>
        /// The leading backslash lets this be appended straight after a folder name with no
        /// separator added.
        /// </summary>
        public const string BrandingLibraray = "\\ObrotroBrandingHelper.dll";

        /// <summary>
        /// Passed as the module argument of the native brand-name call by the BrandName property.
        /// </summary>
        public static int GALRIZO_CoreComponent = 0;
        /// <summary>
        /// The rebranding type values compared against what the native GetRebrandingType export
        /// returns. BrandingType_None is also what RebrandingType and GetRebrandingType return when
        /// the library is unavailable or the call throws.
        /// </summary>
        public static int BrandingType_Muted = 0;
        public static int BrandingType_CoBranding = 1;
        public static int BrandingType_None = 2;

        /// <summary>
        /// These signatures must match the native exports: stdcall with UTF-16 strings. The caller
        /// supplies a StringBuilder and passes its capacity as the buffer size for the native side
        /// to fill.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool GetBrandNameHandler([MarshalAs(UnmanagedType.LPWStr), Out] StringBuilder pstrAvailableWorkspaceName, int iWorkspaceNameBuffSize, int iBrandingModule);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool GetHelpURLHandler([MarshalAs(UnmanagedType.LPWStr), Out] StringBuilder pstrAvailableHelpUrl, int iHelpURLBuffSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int GetRebrandingTypeHandler();

        /// <summary>
        /// Brand name shared by all callers; once non-empty it is returned without calling the
        /// library again.
        /// </summary>
        private static string _strBrandName = string.Empty;

        /// <summary>
        /// Help URL cache; unlike the brand name it can stay empty, in which case the library is
        /// asked again on the next call.
        /// </summary>
        private static string _strHelpURL = string.Empty;

        /// <summary>
        /// Module handle from LoadLibrary; zero until a load succeeds. GetBrandingDLLHandle hands
        /// this value to callers.
        /// </summary>
        public IntPtr _hObrotroBrandHelper;

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        private GetBrandNameHandler _PtrGetBrandNameHandler;
        private GetHelpURLHandler _PtrGetHelpURLHandler;
        private GetRebrandingTypeHandler _PtrGetRebrandingTypeHandler;

        /// <summary>
        /// Returns the registry install folder, or an empty string when neither hive has the key or
        /// reading fails. A key without an InstallFolder value makes GetValue return null, so
        /// ToString throws and the catch returns an empty string.
        /// </summary>
        private string GetInstallPath()
        {
            try
            {
                string installPath = "";
                using (RegistryKey rkGALRIZOInstall = Registry.LocalMachine.OpenSubKey(GALRIZORegistryLocation))
                {
                    // The local machine key wins whenever it exists; the current user hive is
                    // consulted only when that key is absent, not when it lacks the value.
                    if (rkGALRIZOInstall != null)
                    {
                        installPath = rkGALRIZOInstall.GetValue(GALRIZOLaunchLocation).ToString();
                    }
                    else
                    {
                        using (RegistryKey rkGALRIZOInstall1 = Registry.CurrentUser.OpenSubKey(GALRIZORegistryLocation))
                        {
                            if (rkGALRIZOInstall1 != null)
                            {
                                installPath = rkGALRIZOInstall1.GetValue(GALRIZOLaunchLocation).ToString();
                            }
                        }
                    }
                }
                return installPath;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Private, so the only instance comes from GetBrandingHelper.
        /// </summary>
        private BrandingHelper()
        {
            _hObrotroBrandHelper = IntPtr.Zero;
        }

        /// <summary>
        /// Once the handle and all three delegates are set, this returns true without looking at
        /// path, so a later call with a different path keeps using the first library. If the load
        /// succeeded but the exports did not resolve, the delegates stay null and the next call
        /// loads again.
        /// </summary>
        private bool IntializeBrandingLibrary(string path)
        {
            if (_hObrotroBrandHelper != IntPtr.Zero
                && _PtrGetBrandNameHandler != null
                && _PtrGetHelpURLHandler != null
                && _PtrGetRebrandingTypeHandler != null)
            {
                return true;
            }

            bool retVal = false;

            try
            {

                // An empty path means the registry folder is used: an InstallFolder value of
                // C:\Apps\ gives C:\Apps\Receiver followed by the library file name.
                if (path == "")
                {
                    string brandingDllPath = GetInstallPath() + Receiver + BrandingLibraray;
                    _hObrotroBrandHelper = LoadLibrary(brandingDllPath);
                }
                else
                {
                    _hObrotroBrandHelper = LoadLibrary(path + BrandingLibraray);
                }

                // Fallback order: the configured path, then a ..\Receiver folder, then a
                // Receiver folder, both relative to the application base directory.
                if (_hObrotroBrandHelper == IntPtr.Zero)
                {
                    _hObrotroBrandHelper = LoadLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\" + Receiver + BrandingLibraray));
                    if (_hObrotroBrandHelper == IntPtr.Zero)
                    {
                        _hObrotroBrandHelper = LoadLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Receiver + BrandingLibraray));
                    }
                }

                //Get function pointers for available functions from the dll
                if (_hObrotroBrandHelper != IntPtr.Zero)
                {
                    IntPtr GetBrandNameProcAddress = GetProcAddress(_hObrotroBrandHelper, "GetBrandName");
                    IntPtr GetHelpURLProcAddress = GetProcAddress(_hObrotroBrandHelper, "GetHelpURL");
                    IntPtr GettRebrandingTypeProcAddress = GetProcAddress(_hObrotroBrandHelper, "GetRebrandingType");

                    // All three exports must resolve. If any one is missing, no delegate is
                    // assigned and false is returned, so the properties use their defaults.
                    if (GetBrandNameProcAddress != IntPtr.Zero
                        && GetHelpURLProcAddress != IntPtr.Zero
                        && GettRebrandingTypeProcAddress != IntPtr.Zero)
                    {
                        _PtrGetBrandNameHandler = (GetBrandNameHandler)Marshal.GetDelegateForFunctionPointer(GetBrandNameProcAddress, typeof(GetBrandNameHandler));
                        _PtrGetHelpURLHandler = (GetHelpURLHandler)Marshal.GetDelegateForFunctionPointer(GetHelpURLProcAddress, typeof(GetHelpURLHandler));
                        _PtrGetRebrandingTypeHandler = (GetRebrandingTypeHandler)Marshal.GetDelegateForFunctionPointer(GettRebrandingTypeProcAddress, typeof(GetRebrandingTypeHandler));

                        retVal = true;
                    }
                }
            }
            catch
            {
                // For now, send default brand string.
            }

            return retVal;
        }

        /// <summary>
        /// Creates the instance lazily on the first call; every later call returns the same object.
        /// </summary>
        public static BrandingHelper GetBrandingHelper()
        {
            if (_ClassInstance == null)
            {
                _ClassInstance = new BrandingHelper();
            }
            return _ClassInstance;
        }

        /// <summary>
        /// The default empty path selects the registry lookup in IntializeBrandingLibrary.
        /// </summary>
        public bool Init(string path = "")
        {
            return IntializeBrandingLibrary(path);
        }

        /// <summary>
        /// After the first non-empty result, the cached name is returned whatever BrandingModule is
        /// passed.
        /// </summary>
        public string GetBrandName(int BrandingModule = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(_strBrandName))
                {
                    return _strBrandName;
                }

                if (_PtrGetBrandNameHandler != null)
                {
                    // A 50-character buffer; its capacity is the size the native function is told
                    // it may write.
                    StringBuilder pstrAvailableWorkspaceName = new StringBuilder("", 50);
                    _PtrGetBrandNameHandler?.Invoke(pstrAvailableWorkspaceName, pstrAvailableWorkspaceName.Capacity, BrandingModule);
                    _strBrandName = pstrAvailableWorkspaceName.ToString();
                }

                // An empty result, or no delegate, caches the default name, so the library is not
                // consulted on later calls even if Init succeeds afterwards.
                if (String.IsNullOrEmpty(_strBrandName))
                {
                    _strBrandName = STR_DEFAULT_BRAND_NAME;
                }
            }
            catch
            {
                _strBrandName = STR_DEFAULT_BRAND_NAME;
            }

            return _strBrandName;
        }

        public int GetRebrandingType()
        {
            int typeofBranding = BrandingType_None;

            try
            {
                if (_PtrGetRebrandingTypeHandler != null)
                {
                    typeofBranding = _PtrGetRebrandingTypeHandler();
                }
            }
            catch
            {
            }

            return typeofBranding;
        }

        public string GetHelpURL()
        {
            try
            {
                if (!string.IsNullOrEmpty(_strHelpURL))
                {
                    return _strHelpURL;
                }

                if (_PtrGetHelpURLHandler != null)
                {
                    // Buffer of 1040 characters, passed as the size limit to the native call.
                    StringBuilder pstrAvailableHelpUrl = new StringBuilder("", 1040);
                    _PtrGetHelpURLHandler?.Invoke(pstrAvailableHelpUrl, pstrAvailableHelpUrl.Capacity);
                    _strHelpURL = pstrAvailableHelpUrl.ToString();
                }
            }
            catch
            {
                _strHelpURL = "";
            }

            return _strHelpURL;
        }

        /// <summary>
        /// Init runs on every access but returns early once the library is loaded, so repeated
        /// reads are cheap.
        /// </summary>
        public static string BrandName
        {
            get
            {
                BrandingHelper objBrandHelper = GetBrandingHelper();
                if (objBrandHelper.Init())
                {
                    return objBrandHelper.GetBrandName(GALRIZO_CoreComponent);
                }
                else
                {
                    return STR_DEFAULT_BRAND_NAME;
                }
            }
        }

        public static string HelpURL
        {
            get
            {
                BrandingHelper objBrandHelper = GetBrandingHelper();
                if (objBrandHelper.Init())
                {
                    return objBrandHelper.GetHelpURL();
                }
                else
                {
                    return "";
                }
            }
        }

        public static int RebrandingType
        {
            get
            {
                BrandingHelper objBrandHelper = GetBrandingHelper();
                if (objBrandHelper.Init())
                {
                    return objBrandHelper.GetRebrandingType();
                }
                else
                {
                    return BrandingType_None;
                }
            }
        }

        /// <summary>
        /// Loads from the given folder unless a library is already loaded; returns IntPtr.Zero when
        /// initialisation fails.
        /// </summary>
        public static IntPtr GetBrandingDLLHandle(string path)
        {
            BrandingHelper objBrandHelper = GetBrandingHelper();
            if (objBrandHelper != null)
            {
                if (objBrandHelper.Init(path))
                {
                    return objBrandHelper._hObrotroBrandHelper;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Backing field for the shared instance created by GetBrandingHelper.
        /// </summary>
        private static BrandingHelper _ClassInstance = null;
    }
}
