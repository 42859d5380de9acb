using System;
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The two registry roots the client reads and writes; lets code run against a registry other
    /// than the live one.
    /// </summary>
    public interface IRegistry
    {
        IRegistryKey CurrentUser { get; }

        IRegistryKey LocalMachine { get; }
    }

    /// <summary>
    /// One open registry key, with the members of Microsoft.Win32.RegistryKey the client uses.
    /// OpenSubKey returns null for a key that does not exist.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        string Name { get; }

        int SubKeyCount { get; }

        int ValueCount { get; }

        object GetValue(string name);

        object GetValue(string name, object defaultValue);

        RegistryValueKind GetValueKind(string name);

        void SetValue(string name, object value);

        void SetValue(string name, object value, RegistryValueKind valueKind);

        /// <summary>
        /// Sets the value, or deletes it when the value is null.
        /// </summary>
        void SetOrDeleteValue(string name, object value);

        void DeleteValue(string name);

        void DeleteValue(string name, bool throwOnMissingValue);

        string[] GetValueNames();

        string[] GetSubKeyNames();

        bool HasSubKey(string name);

        IRegistryKey OpenSubKey(string name);

        IRegistryKey OpenSubKey(string name, bool writable);

        IRegistryKey CreateSubKey(string name);

        void DeleteSubKey(string name);

        void DeleteSubKey(string name, bool throwOnMissingSubKey);

        void DeleteSubKeyTree(string name);

        void Close();
    }
}
