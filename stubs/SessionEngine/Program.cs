// Stand-in for the session engine, the outside program that runs launch files (wfica32.exe).
// Started with a launch file ("<file>.ica"), or with "-lease <file>" holding the lease launch
// arguments as JSON, it records what it got as "<name>.session" in the folder named by the
// environment variable DAZZLE_SESSION_ENGINE_DIR (the sessions the CCM stand-in counts): the
// arguments, then the file's text. The name is the launch file's application (the first entry of
// [ApplicationServers]) or the lease's CL_RESOURCEID. Like the engine, it deletes a launch file
// that says "RemoveICAFile=yes" once read. A lease launch fails (exit code 1) when the lease-sync
// folder (CL_CLSYNCFOLDER) holds no file named after the resource key (CL_RESOURCEKEY).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace SessionEngine
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool lease = args.Length == 2 && args[0] == "-lease";
            if (args.Length != 1 && !lease)
            {
                Console.Error.WriteLine("usage: wfica32 <launch file> | -lease <lease launch file>");
                return 2;
            }
            string file = args[args.Length - 1];
            string content = File.ReadAllText(file);
            string[] lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string name;
            if (lease)
            {
                var leaseArgs = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                name = leaseArgs["CL_RESOURCEID"];
                // The lease is a file named after the resource key in the lease-sync folder: without one the launch fails.
                string leases = leaseArgs["CL_CLSYNCFOLDER"];
                if (!Directory.Exists(leases) || !Directory.EnumerateFiles(leases, "*" + leaseArgs["CL_RESOURCEKEY"] + "*", SearchOption.AllDirectories).Any())
                {
                    Console.Error.WriteLine("no lease for " + leaseArgs["CL_RESOURCEKEY"] + " in " + leases);
                    return 1;
                }
            }
            else
            {
                string entry = lines.SkipWhile(l => l.Trim() != "[ApplicationServers]").Skip(1).TakeWhile(l => !l.StartsWith("[")).FirstOrDefault(l => l.Contains("="));
                if (entry == null)
                {
                    Console.Error.WriteLine("not a launch file: " + file);
                    return 1;
                }
                name = entry.Substring(0, entry.IndexOf('='));
                if (lines.Contains("RemoveICAFile=yes"))
                    File.Delete(file);
            }
            string record = string.Join(" ", args) + Environment.NewLine + content;
            string folder = Environment.GetEnvironmentVariable("DAZZLE_SESSION_ENGINE_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                Console.WriteLine(record);
                return 0;
            }
            Directory.CreateDirectory(folder);
            // Written aside and then moved in, so that a reader never sees half a record.
            string session = Path.Combine(folder, string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + ".session");
            File.WriteAllText(session + ".part", record);
            File.Delete(session);
            File.Move(session + ".part", session);
            return 0;
        }
    }
}
