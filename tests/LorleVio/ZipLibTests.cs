/*
 * Builds an archive with ZipLib through its IGalretiaZip interface, then reads it back with
 * Ionic.Zip to check where each kind of add places its entry.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LorleVio.Zip;
using Xunit;

namespace Tests.LorleVio
{
    public class ZipLibTests
    {
        [Fact]
        public void ArchiveOfFilesStringsAndFolderReadsBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid());
            string folder = Directory.CreateDirectory(Path.Combine(dir, "logs")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            string single = Path.Combine(dir, "single.txt");
            File.WriteAllText(single, "one");
            string zipPath = Path.Combine(dir, "out.zip");

            // FileMode.Create makes a new archive at zipPath.
            IGalretiaZip zip = new ZipLib(zipPath, FileMode.Create);
            zip.AddFile(single, "files");
            zip.AddFileFromString("note.txt", "hello", "text");
            // The folder's own name is kept under the given prefix, so logs/a.txt ends up at
            // dump/logs/a.txt.
            zip.AddDirectory(folder, "dump");
            // Close has to run first so the archive is complete on disk before ZipFile.Read opens
            // it.
            zip.Close();

            using (ZipFile read = ZipFile.Read(zipPath))
            {
                var names = read.Entries.Select(e => e.FileName).ToList();
                // Entry names use forward slashes whatever the host's path separator is.
                Assert.Contains("files/single.txt", names);
                Assert.Contains("dump/logs/a.txt", names);
                using (var reader = new StreamReader(read["text/note.txt"].OpenReader()))
                    Assert.Equal("hello", reader.ReadToEnd());
            }
        }
    }
}
