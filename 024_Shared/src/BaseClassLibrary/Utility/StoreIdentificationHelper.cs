using System;

namespace Dazzle.BaseClassLibrary.Utility
{
    public static class StoreIdentificationHelper
    {
        /// <summary>
        /// True when this program was installed from the Windows app store, i.e. runs from its
        /// WindowsApps folder.
        /// </summary>
        public static bool StoreInstalled()
        {
            return AppDomain.CurrentDomain.BaseDirectory.IndexOf("\\WindowsApps\\", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
