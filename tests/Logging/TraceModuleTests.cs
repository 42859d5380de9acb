/*
 * Exercises the static TraceModule and Tracer pair. Init takes a configuration string, or reads
 * the named file in the given folder when the string is null. Named tracers then write to <program
 * name>.txt in that folder, and Exit ends the session so the file can be read. Each test uses a
 * fresh GUID folder so no earlier file can satisfy an assertion.
 */
using System;
using System.IO;
using Dazzle.Logger;
using Xunit;

namespace Tests.Logging
{
    /// <summary>
    /// TraceModule keeps static state, so the tests in this collection must not run concurrently.
    /// </summary>
    [Collection("Tracing")]
    public class TraceModuleTests
    {
        [Fact]
        public void ModuleWritesOnlyWhatTheConfigurationEnables()
        {
            string dir = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid());
            // The string enables every kind for Launch except detail, and only errors for Web; the
            // calls below hit each case once.
            TraceModule.Init(dir, "none.conf", "TraceTest", new string[0], "Launch all -detail\nWeb Error");
            Tracer.Launch.Trace("launch {0}", 1);
            Tracer.Launch.Trace(TraceKind.Detailed, "launch detail");
            Tracer.Web.Trace("web trace");
            Tracer.Web.Error(new InvalidOperationException("boom"), "web error {0}", 2);
            // Disposing the block is what writes its exit line.
            using (Tracer.Launch.Block("block {0}", 3)) { }
            // Exit has to come before the file is read, since the assertions expect every entry to
            // be in it.
            TraceModule.Exit();

            string log = File.ReadAllText(Path.Combine(dir, "TraceTest.txt"));
            Assert.Contains("Launch Trace: launch 1", log);
            Assert.DoesNotContain("launch detail", log);
            Assert.DoesNotContain("web trace", log);
            Assert.Contains("web error 2", log);
            Assert.Contains("boom", log);
            Assert.Contains("Exit block 3", log);
        }

        [Fact]
        public void NoConfigurationWritesNoFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid());
            // With a null string and no none.conf in the folder, even an error produces no file.
            TraceModule.Init(dir, "none.conf", "TraceTest", new string[0], null);
            Tracer.Misc.Error("not written");
            TraceModule.Exit();
            Assert.False(File.Exists(Path.Combine(dir, "TraceTest.txt")));
        }

        [Fact]
        public void ConfigurationFileIsReadWhenNoStringIsGiven()
        {
            string dir = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            // 'global all' in the file turns on every kind for every tracer, Insanity included.
            File.WriteAllText(Path.Combine(dir, "app.conf"), "global all");
            TraceModule.Init(dir, "app.conf", "TraceTest", new string[0], null);
            Tracer.Misc.Trace(TraceKind.Insanity, "from file");
            TraceModule.Exit();
            Assert.Contains("from file", File.ReadAllText(Path.Combine(dir, "TraceTest.txt")));
        }
    }
}
