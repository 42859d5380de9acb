/*
 * Holds process-wide state for the diagnostic tool: the folder layout under the tool's local
 * app-data root, the collection settings in RemConfig, and the list of collection steps.
 * RemDataCollectionPath is the one moving part. Its first value is computed at type load but no
 * folder is created, so callers run ResetSettings before writing into the System or EventLog
 * subfolders. The environment report and the packing list both pass every field through
 * ConvertToCsv, and the packing list reads DataPointCollectionList, which the collection steps
 * fill.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Rem.BusinessLogic;
using Rem.InsightService;

namespace Rem.Common
{
    /// <summary>
    /// The tool's folders (under %LOCALAPPDATA%\Obrotro\ReceiverDiagnostics), settings and report helpers.
    /// </summary>
    public static class StaticMethods
    {
        /// <summary>
        /// What the collection takes: trace level, size and modules, and which event logs for how many days.
        /// </summary>
        public class Config
        {
            /// <summary>
            /// Defaults used until settings change them. Events from the last 7 days are taken from
            /// both the System and Application logs.
            /// </summary>
            public CdfTraceLevel CdfTraceLogLevel = CdfTraceLevel.Medium;
            public int CdfTraceMaxLogSize = 100;
            public string CdfTraceModules = "All";
            public bool SystemEventLog = true;
            public bool ApplicationEventLog = true;
            public int NumberLastDaysEventLog = 7;
        }

        public static readonly Config RemConfig = new Config();
        /// <summary>
        /// Shared by the whole process. GetPackingListCsvString reads it, and each entry's times
        /// and error become one line.
        /// </summary>
        public static readonly List<DataPointCollection> DataPointCollectionList = new List<DataPointCollection>();

        public static string RootPath
        {
            get { return Path.Combine(RemUtility.GetLocalAppDataFolder(), "Obrotro", "ReceiverDiagnostics"); }
        }

        public static string PersistentCDFTracePath
        {
            get { return Path.Combine(RootPath, "CDFTrace"); }
        }

        public static string CdfCollectorExePath
        {
            get { return Path.Combine(PersistentCDFTracePath, "CDFCollector.exe"); }
        }

        public static string CdfCollectorExeConfigPath
        {
            // For example, "...\CDFTrace\CDFCollector.exe.config", which sits next to the
            // collector executable.
            get { return CdfCollectorExePath + ".config"; }
        }

        /// <summary>
        /// The folder of the current collection; ResetSettings starts a new one.
        /// </summary>
        public static string RemDataCollectionPath { get; private set; } = Path.Combine(RootPath, "Diag" + DateTime.Now.ToString("yyyyMMddHHmmss"));

        public static string SystemDataCollectionPath
        {
            get { return Path.Combine(RemDataCollectionPath, "System"); }
        }

        public static string EventLogCollectionPath
        {
            get { return Path.Combine(RemDataCollectionPath, "EventLog"); }
        }

        /// <summary>
        /// The always-on log folder (%LOCALAPPDATA%\Obrotro\AoLogs), or null when there is none.
        /// </summary>
        public static string GALRETIAReceiverAoLogsPath
        {
            get
            {
                string path = Path.Combine(RemUtility.GetLocalAppDataFolder(), "Obrotro", "AoLogs");
                // Checks the folder on every read, so the value becomes null as soon as the folder
                // is removed.
                return Directory.Exists(path) ? path : null;
            }
        }

        public static string LogFilePath
        {
            get { return Path.Combine(RootPath, "ReceiverDiagnostics.log"); }
        }

        public static string AssemblyName
        {
            get { return typeof(StaticMethods).Assembly.GetName().Name; }
        }

        public static string AssemblyFileVersion
        {
            // Falls back to the assembly version when the file carries no file version resource.
            get { return FileVersionInfo.GetVersionInfo(typeof(StaticMethods).Assembly.Location).FileVersion ?? typeof(StaticMethods).Assembly.GetName().Version.ToString(); }
        }

        public static string GetDeploymentDate()
        {
            // The assembly file's last write time in the sortable "s" format, without fractional
            // seconds.
            return File.GetLastWriteTime(typeof(StaticMethods).Assembly.Location).ToString("s");
        }

        public static CdfTraceLevel ConvertStringToTraceLevel(string level)
        {
            CdfTraceLevel result;
            // Parsing ignores case, and any text that is not a member name falls back to Medium.
            // Like any Enum.TryParse call, it also accepts a numeric string, even one that no
            // member defines.
            return Enum.TryParse(level, true, out result) ? result : CdfTraceLevel.Medium;
        }

        /// <summary>
        /// Starts a new, empty collection folder with its System and EventLog subfolders.
        /// </summary>
        public static void ResetSettings()
        {
            // Uses millisecond precision, unlike the initial seconds-only name, so two resets
            // within the same second still get separate folders.
            RemDataCollectionPath = Path.Combine(RootPath, "Diag" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            // Creating the two subfolders also creates the new Diag folder above them.
            Directory.CreateDirectory(SystemDataCollectionPath);
            Directory.CreateDirectory(EventLogCollectionPath);
        }

        /// <summary>
        /// The machine and runtime as "Name,Value" lines (csv) or "Name: Value" lines; the machine and user names are
        /// masked when asked.
        /// </summary>
        public static string GetEnvironmentInfo(string format, bool mask)
        {
            var info = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("MachineName", mask ? "*****" : Environment.MachineName),
                new KeyValuePair<string, string>("UserName", mask ? "*****" : Environment.UserName),
                new KeyValuePair<string, string>("OSVersion", Environment.OSVersion.ToString()),
                new KeyValuePair<string, string>("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString()),
                new KeyValuePair<string, string>("ProcessorCount", Environment.ProcessorCount.ToString()),
                new KeyValuePair<string, string>("CLRVersion", Environment.Version.ToString()),
                new KeyValuePair<string, string>("Culture", System.Globalization.CultureInfo.CurrentCulture.Name),
                new KeyValuePair<string, string>("Tool", AssemblyName + " " + AssemblyFileVersion)
            };
            StringBuilder text = new StringBuilder();
            foreach (var item in info)
            {
                // Only the exact lowercase "csv" selects CSV. With 8 processors the line is
                // "ProcessorCount","8", and with any other format it is ProcessorCount: 8.
                text.AppendLine(format == "csv" ? ConvertToCsv(item.Key) + "," + ConvertToCsv(item.Value) : item.Key + ": " + item.Value);
            }
            return text.ToString();
        }

        /// <summary>
        /// One CSV field: quoted, inner quotes doubled.
        /// </summary>
        public static string ConvertToCsv(string value)
        {
            // A null value becomes "". For example, a"b becomes "a""b".
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// One line per collection step: name, start, end, error.
        /// </summary>
        public static string GetPackingListCsvString()
        {
            StringBuilder text = new StringBuilder("\"Name\",\"Start\",\"End\",\"Error\"" + Environment.NewLine);
            // Loops over a copy of the list, so steps added while the lines are being built do not
            // disturb the loop.
            foreach (DataPointCollection point in DataPointCollectionList.ToList())
            {
                // A step that has not started or finished leaves its time field as "". Details and
                // IsOptional are not written to this line.
                text.AppendLine(string.Join(",", ConvertToCsv(point.Name), ConvertToCsv(point.StartTime?.ToString("s")), ConvertToCsv(point.EndTime?.ToString("s")), ConvertToCsv(point.Error)));
            }
            return text.ToString();
        }
    }
}
