/*
 * Checks that a store-browse -launch command writes its arguments as launch.json in the given
 * folder and replaces any earlier file. It also checks that another command with no arguments
 * still returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dazzle.Launcher;
using Newtonsoft.Json;
using Xunit;

namespace Tests.DazzleLauncher
{
    public class StoreBrowseTests
    {
        // J021-08: a store-browse "-launch" writes the lease launch arguments as launch.json in the folder given, over an earlier one.
        [Fact]
        public void StoreBrowseLaunchWritesLaunchJson()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var args = new Dictionary<string, string> { { "CL_RESOURCEID", "Editor" }, { "CL_LAUNCHER", "SSP" } };
            Directory.CreateDirectory(folder);
            // Writes an earlier file, so the test can check that the file is replaced rather than
            // kept or appended to.
            File.WriteAllText(Path.Combine(folder, "launch.json"), "earlier");

            Assert.True(ICARunner.ProcessStoreBrowseCmd("-launch", folder, args));

            // The file is read back as a dictionary, so the JSON must be a flat object of string
            // pairs equal to the arguments.
            var written = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "launch.json")));
            Assert.Equal(args, written);
            Assert.True(ICARunner.ProcessStoreBrowseCmd("-other", folder, null));
            // Removes the folder together with its launch.json.
            Directory.Delete(folder, true);
        }
    }
}
