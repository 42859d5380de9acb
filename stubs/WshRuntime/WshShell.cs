// Stand-in for the Windows Script Host shell object (COM WScript.Shell) and the shortcuts it makes.
// A shortcut file here is text, one "Name=value" line per property; CreateShortcut of an existing
// file reads it back, and Save writes it.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    /// <summary>
    /// The shortcut interface callers cast CreateShortcut's result to.
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
            if (File.Exists(fullName))
            {
                Dictionary<string, string> values = File.ReadAllLines(fullName).Where(l => l.Contains('='))
                    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
                string value;
                TargetPath = values.TryGetValue("TargetPath", out value) ? value : "";
                Arguments = values.TryGetValue("Arguments", out value) ? value : "";
                IconLocation = values.TryGetValue("IconLocation", out value) ? value : "";
                Description = values.TryGetValue("Description", out value) ? value : "";
                WorkingDirectory = values.TryGetValue("WorkingDirectory", out value) ? value : "";
            }
        }

        public string FullName { get; private set; }
        public string TargetPath { get; set; } = "";
        public string Arguments { get; set; } = "";
        public string IconLocation { get; set; } = "";
        public string Description { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";

        public void Save()
        {
            File.WriteAllLines(FullName, new[]
            {
                "TargetPath=" + TargetPath, "Arguments=" + Arguments, "IconLocation=" + IconLocation,
                "Description=" + Description, "WorkingDirectory=" + WorkingDirectory
            });
        }
    }
}
