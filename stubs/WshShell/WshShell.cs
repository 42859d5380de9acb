// Stands in for the Windows Script Host object model (COM IWshRuntimeLibrary: WshShell, IWshShortcut). A shortcut
// file here is text: one "Name=value" line each for TargetPath, Arguments and IconLocation.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Opens the shortcut file, or starts a new one that Save writes.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
            if (File.Exists(fullName))
            {
                var values = File.ReadAllLines(fullName).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                    .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
                TargetPath = Get(values, nameof(TargetPath));
                Arguments = Get(values, nameof(Arguments));
                IconLocation = Get(values, nameof(IconLocation));
            }
        }

        public string FullName { get; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[]
            {
                nameof(TargetPath) + "=" + TargetPath,
                nameof(Arguments) + "=" + Arguments,
                nameof(IconLocation) + "=" + IconLocation
            });
        }

        private static string Get(Dictionary<string, string> values, string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : "";
        }
    }
}
