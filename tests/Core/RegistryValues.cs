/*
 * Lets a test write registry values and undo every write afterwards. Each Set records an undo
 * action, and Dispose runs those actions newest first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Tests.Core
{
    /// <summary>
    /// Sets registry values for one test; Dispose puts back the old values and removes the keys
    /// the test created.
    /// </summary>
    sealed class RegistryValues : IDisposable
    {
        /// <summary>
        /// Holds one undo action for each Set call, in the order of the calls.
        /// </summary>
        private readonly List<Action> undo = new List<Action>();

        public void Set(RegistryKey hive, string path, string name, object value)
        {
            string created = null;
            // Walks up from the full path and stops at the first key that exists, so created ends
            // as the highest missing key. For example, with Software\A\B where only Software
            // exists, created becomes Software\A. A path with no backslash shortens to the empty
            // string, which ends the loop.
            for (string p = path; p.Length > 0 && !Exists(hive, p); p = p.Substring(0, Math.Max(0, p.LastIndexOf('\\'))))
                created = p;
            using (RegistryKey key = hive.CreateSubKey(path))
            {
                object old = key.GetValue(name);
                key.SetValue(name, value);
                // If Set created keys, the undo deletes the whole created branch. Otherwise it
                // restores the old value, or deletes the value if there was none before.
                undo.Add(() =>
                {
                    if (created != null)
                        hive.DeleteSubKeyTree(created, false);
                    else
                        using (RegistryKey k = hive.CreateSubKey(path))
                        {
                            if (old == null)
                                k.DeleteValue(name, false);
                            else
                                k.SetValue(name, old);
                        }
                });
            }
        }

        private static bool Exists(RegistryKey hive, string path)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
                return key != null;
        }

        public void Dispose()
        {
            // Running the undo actions in reverse puts each value back step by step. For example,
            // setting X to 1 when it was absent and then to 2 undoes first to 1 and then to
            // absent.
            for (int i = undo.Count - 1; i >= 0; i--)
                undo[i]();
        }
    }
}
