/*
 * Checks, reads and deletes an installed resource's entry under HKEY_CURRENT_USER by its subkey
 * path.
 */
using Dazzle.BaseClassLibrary.Registry;

namespace Dazzle.Install
{
    /// <summary>
    /// An installed resource's registry entry, by its key under HKCU.
    /// </summary>
    public class WindowsProgramRegistry
    {
        public bool Exists(string regkey)
        {
            // A null regkey gives a null key without touching the registry, so Exists(null) is
            // false, and disposing null in using is a no-op.
            using (IRegistryKey key = regkey == null ? null : Env.Registry.CurrentUser.OpenSubKey(regkey))
            {
                return key != null;
            }
        }

        public InstalledAppData GetFromRegKey(string regkey)
        {
            return Env.Installer.LoadAppFromRegKey(regkey);
        }

        public void DeleteRegKey(string regkey)
        {
            // Deletes the key with all of its subkeys and values.
            Env.Registry.CurrentUser.DeleteSubKeyTree(regkey);
        }
    }
}
