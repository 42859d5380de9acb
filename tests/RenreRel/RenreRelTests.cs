/*
 * Runs the RenreRel assembly's entry point in this process against a local flag file. It then
 * checks that the flags it wrote to the current user's feature registry key can be read back
 * through the feature-flag helper. The test changes an environment variable and a registry key
 * that other code also reads. It therefore belongs to the Updaters collection, so xUnit never runs
 * it in parallel with other classes in that collection.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Tests.UpdaterService;
using Xunit;

namespace Tests.RenreRel
{
    [Collection("Updaters")]
    public class RenreRelTests
    {
        /// <summary>
        /// J018-01, J018-02: a run fetches the flags (from the local flag file) into the user's feature key, where
        /// FeatureFlagDotNetHelper reads them.
        /// </summary>
        [Fact]
        public void FlagsLandInTheFeatureKeyForTheHelper()
        {
            // Random suffixes keep these value names apart from real flags and from earlier runs,
            // and let the cleanup delete only what this test wrote.
            string on = "TestOn" + Guid.NewGuid().ToString("N");
            string count = "TestCount" + Guid.NewGuid().ToString("N");
            using (var catalogue = new Catalogue())
            {
                string flags = Path.Combine(catalogue.Folder, "flags.json");
                File.WriteAllText(flags, "{\"" + on + "\": true, \"" + count + "\": 7}");
                // The variable is cleared straight after the run so that later code in the same
                // process does not pick up this file.
                Environment.SetEnvironmentVariable("LAUNCHDARKLY_FLAG_FILE", flags);
                // Invoke with an empty argument array runs the program synchronously, so the
                // assertions below see what the run finished writing.
                System.Reflection.Assembly.Load("RenreRel").EntryPoint.Invoke(null, new object[] { new string[0] });
                Environment.SetEnvironmentVariable("LAUNCHDARKLY_FLAG_FILE", null);

                var helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();
                // Init runs only after the flags are written, so the helper sees the values this
                // run stored.
                helper.Init(string.Empty);
                var status = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS.FLAG_NOT_FOUND;
                Assert.True(helper.isFeatureEnabled(on, ref status));
                Assert.Equal(FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS.FLAG_FOUND, status);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Obrotro\Receiver\Feature", true))
                {
                    // The numeric flag comes back as a boxed int equal to 7, which means it was
                    // stored as a DWORD. Both values are then deleted so the key keeps nothing
                    // from this test.
                    Assert.Equal(7, key.GetValue(count));
                    key.DeleteValue(on);
                    key.DeleteValue(count);
                }
            }
        }
    }
}
