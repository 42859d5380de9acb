using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Tests.UpdaterService
{
    /// <summary>
    /// A local update catalogue in a fresh folder, made the catalogue of this process and of the programs it starts.
    /// </summary>
    public sealed class Catalogue : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "catalogue-" + Guid.NewGuid().ToString("N"));

        public Catalogue(params object[] entries)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "catalogue.json"), JsonConvert.SerializeObject(entries));
            File.WriteAllText(Path.Combine(Folder, "signed.txt"), string.Empty);
            Environment.SetEnvironmentVariable("OBROTRO_UPDATE_CATALOGUE", Folder);
        }

        /// <summary>
        /// Lists the file as signed.
        /// </summary>
        public void Sign(string path)
        {
            using (var sha = SHA256.Create())
            {
                string hash = string.Concat(sha.ComputeHash(File.ReadAllBytes(path)).Select(b => b.ToString("x2")));
                File.AppendAllText(Path.Combine(Folder, "signed.txt"), hash + "  " + path + "\n");
            }
        }

        public string AddFile(string name)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, name);
            Sign(path);
            return path;
        }

        public static object Entry(int id, string guid, string version, string file)
        {
            return new { Id = id, Name = "Plugin" + id, Guid = guid, Version = version, Description = "Plugin " + id, File = file, RebootRequired = false };
        }

        /// <summary>
        /// Starts a program of the build under Mono, with TMPDIR set to this catalogue's folder.
        /// </summary>
        public Process Start(string program, string arguments)
        {
            var info = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(program) };
            info.EnvironmentVariables["TMPDIR"] = Folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        public static string Program(string folder, string exe)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", folder, "bin", "Debug", exe));
        }

        /// <summary>
        /// Waits until the file holds the text (or the time is up) and returns the file's text.
        /// </summary>
        public static string WaitFor(string file, string text, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            string content = string.Empty;
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                content = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
                if (content.Contains(text))
                {
                    break;
                }
                System.Threading.Thread.Sleep(200);
            }
            return content;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OBROTRO_UPDATE_CATALOGUE", null);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
