/*
 * Puts the IRegistry and IRegistryKey interfaces over the machine's real registry. LiveRegistry
 * hands out the current-user and local-machine roots, wrapped. Each LiveRegistryKey forwards calls
 * to its RegistryKey and wraps every sub key it opens. Wrap turns a null key into a null wrapper,
 * so "not found" reaches callers as null instead of an exception. A wrapper owns its key: Close
 * and Dispose both close that key.
 */
using System;
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The machine's registry through Microsoft.Win32.
    /// </summary>
    public class LiveRegistry : IRegistry
    {
        /// <summary>
        /// Holds no state of its own, so one instance can serve every caller.
        /// </summary>
        public static readonly LiveRegistry Static = new LiveRegistry();

        public IRegistryKey CurrentUser
        {
            // Each access builds a new wrapper around the same root key.
            get { return LiveRegistryKey.Wrap(Microsoft.Win32.Registry.CurrentUser); }
        }

        public IRegistryKey LocalMachine
        {
            get { return LiveRegistryKey.Wrap(Microsoft.Win32.Registry.LocalMachine); }
        }
    }

    /// <summary>
    /// IRegistryKey over a Microsoft.Win32.RegistryKey.
    /// </summary>
    public class LiveRegistryKey : IRegistryKey
    {
        private readonly RegistryKey _key;

        private LiveRegistryKey(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Returns null for a null key, so a failed OpenSubKey stays null.
        /// </summary>
        public static LiveRegistryKey Wrap(RegistryKey key)
        {
            return key == null ? null : new LiveRegistryKey(key);
        }

        /// <summary>
        /// Exposes the wrapped key for code that needs the Win32 type directly. Closing it also
        /// closes this wrapper's key.
        /// </summary>
        public RegistryKey Key
        {
            get { return _key; }
        }

        public string Name
        {
            get { return _key.Name; }
        }

        public int SubKeyCount
        {
            get { return _key.SubKeyCount; }
        }

        public int ValueCount
        {
            get { return _key.ValueCount; }
        }

        public object GetValue(string name)
        {
            // Returns null when the value does not exist.
            return _key.GetValue(name);
        }

        public object GetValue(string name, object defaultValue)
        {
            return _key.GetValue(name, defaultValue);
        }

        public RegistryValueKind GetValueKind(string name)
        {
            // Throws IOException when the value does not exist, unlike GetValue.
            return _key.GetValueKind(name);
        }

        public void SetValue(string name, object value)
        {
            // The stored kind is inferred from the .NET type: a string becomes String and an int
            // becomes DWord.
            _key.SetValue(name, value);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            _key.SetValue(name, value, valueKind);
        }

        public void SetOrDeleteValue(string name, object value)
        {
            if (value == null)
            {
                // A null value deletes the entry, and a missing entry is ignored.
                // SetOrDeleteValue("X", null) on a key without X does nothing.
                _key.DeleteValue(name, false);
            }
            else
            {
                _key.SetValue(name, value);
            }
        }

        public void DeleteValue(string name)
        {
            // Throws ArgumentException when the value does not exist.
            _key.DeleteValue(name);
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            _key.DeleteValue(name, throwOnMissingValue);
        }

        public string[] GetValueNames()
        {
            return _key.GetValueNames();
        }

        public string[] GetSubKeyNames()
        {
            return _key.GetSubKeyNames();
        }

        public bool HasSubKey(string name)
        {
            // Opens the sub key read-only only to test that it exists, then closes it at once.
            using (RegistryKey subKey = _key.OpenSubKey(name))
            {
                return subKey != null;
            }
        }

        public IRegistryKey OpenSubKey(string name)
        {
            // Read-only, and null when the sub key does not exist.
            return Wrap(_key.OpenSubKey(name));
        }

        public IRegistryKey OpenSubKey(string name, bool writable)
        {
            // Pass writable as true when SetValue or DeleteValue will be called on the returned
            // key.
            return Wrap(_key.OpenSubKey(name, writable));
        }

        public IRegistryKey CreateSubKey(string name)
        {
            // Opens the sub key if it exists, otherwise creates it. Either way the result is
            // writable.
            return Wrap(_key.CreateSubKey(name));
        }

        public void DeleteSubKey(string name)
        {
            // Throws when the sub key has sub keys of its own. DeleteSubKeyTree removes them as
            // well.
            _key.DeleteSubKey(name);
        }

        public void DeleteSubKey(string name, bool throwOnMissingSubKey)
        {
            _key.DeleteSubKey(name, throwOnMissingSubKey);
        }

        public void DeleteSubKeyTree(string name)
        {
            _key.DeleteSubKeyTree(name);
        }

        public void Close()
        {
            _key.Close();
        }

        /// <summary>
        /// Same effect as Close. After either, calls on this wrapper fail.
        /// </summary>
        public void Dispose()
        {
            _key.Close();
        }
    }
}
