/*
 * Wraps an open registry key and caches its value names once, so values can be read by a name
 * matched case-insensitively; Dispose closes the key.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;
using System.Collections;
using Dazzle.Logger;

namespace Dazzle
{
    public class CachedRegistryKey : IDisposable
    {
        RegistryKey key;
        IList<string> names;

        public override string ToString()
        {
            return "CachedRegistryKey(" + key?.ToString() + ")";
        }
        /// <summary>
        /// If reading the value names throws, the key is dropped, and every later GetValue returns
        /// its default.
        /// </summary>
        public CachedRegistryKey(RegistryKey key)
        {
            this.key = key;
            if (key != null)
            {
                try
                {
                    names = key.GetValueNames();
                }
                catch (Exception)
                {
                    this.key = null;
                }
            }
        }

        public RegistryKey Key { get { return key; } }

        //Represents a case insensitive version of GetValue
        public object GetValue(string valuename, object defaultValue)
        {
            // Stored names are trimmed before comparison and valuename is not, and the first match
            // wins. Values added to the key after construction are never found, because names is
            // not refreshed.
            if (key != null)
            {
                foreach (string name in names)
                {
                    if (String.Equals (name.Trim(),valuename, StringComparison.OrdinalIgnoreCase))
                        return key.GetValue(name, defaultValue);
                }
            }

            return defaultValue;
        }

        public void Dispose()
        {
            if (key != null)
            {
                key.Close();
                key = null;
            }
        }
    }
}
