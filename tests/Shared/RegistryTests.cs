/*
 * Round-trips values and subkeys through the IRegistry wrapper over the live registry. It works
 * under a unique key in the current user's hive, which the finally block deletes whatever happens.
 */
using System;
using Dazzle.BaseClassLibrary.Registry;
using Xunit;

namespace Tests.Shared
{
    public class RegistryTests
    {
        [Fact]
        public void KeyWritesReadsAndDeletesValuesAndSubkeys()
        {
            string path = "Software\\ObrotroTests\\" + Guid.NewGuid();
            IRegistry registry = LiveRegistry.Static;
            try
            {
                using (IRegistryKey key = registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue("Name", "value");
                    // SetOrDeleteValue stores a non-null value, and the later call with null
                    // removes it.
                    key.SetOrDeleteValue("Count", 3);
                    using (key.CreateSubKey("Child"))
                    {
                    }
                }
                using (IRegistryKey key = registry.CurrentUser.OpenSubKey(path, true))
                {
                    Assert.Equal("value", key.GetValue("Name"));
                    Assert.Equal(3, key.GetValue("Count"));
                    Assert.Equal(2, key.ValueCount);
                    Assert.True(key.HasSubKey("Child"));
                    // The comparison ignores case because registry key names are case-insensitive.
                    Assert.Equal("child", Assert.Single(key.GetSubKeyNames()), ignoreCase: true);

                    key.SetOrDeleteValue("Count", null);
                    key.DeleteValue("Name");
                    key.DeleteSubKey("Child");
                    Assert.Equal(0, key.ValueCount);
                    Assert.Equal(0, key.SubKeyCount);
                    // For a missing value, GetValue with a default returns that default.
                    Assert.Equal("gone", key.GetValue("Name", "gone"));
                }
                // Deleting the child through the open key removes it from the registry itself.
                Assert.Null(registry.CurrentUser.OpenSubKey(path + "\\Child"));
            }
            finally
            {
                registry.CurrentUser.DeleteSubKeyTree(path);
            }
        }
    }
}
