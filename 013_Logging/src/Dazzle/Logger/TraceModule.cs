/*
 * Writes timestamped trace lines from named modules into one shared file. Each module has its own
 * set of enabled kinds. Init reads the configuration, from the string given or else from a file in
 * the trace folder, and stores the module-to-kinds map. It then opens the append-mode writer; Exit
 * closes it, and Init calls Exit first, so calling Init again replaces the file. Every instance
 * helper formats its text only after IsEnabled passes, then hands it to the static WriteLine,
 * which takes the shared lock, checks again and writes. Block returns a scope that writes an enter
 * line now and an exit line with the elapsed milliseconds later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Dazzle.Logger
{
    /// <summary>
    /// One area of the program that writes trace lines. All modules write to one file per program,
    /// &lt;trace folder&gt;\&lt;program&gt;.txt, opened by Init. Which modules and kinds are written
    /// comes from the tracing configuration: one line per module ("global" for all of them), then
    /// "all" or kind names, "-" before a kind (or "detail") to leave it out, e.g. "global all -detail".
    /// </summary>
    public class TraceModule
    {
        /// <summary>
        /// The provider id the always-on log is enabled for.
        /// </summary>
        public static readonly Guid AOLTraceProviderGuid = new Guid("5f4c8a7e-2b1d-4c39-9e57-3a6d0b8f1c24");

        /// <summary>
        /// The kinds that the configuration word "detail" adds or removes as a group; "-detail"
        /// after "all" leaves every other kind on.
        /// </summary>
        private static readonly TraceKind[] DetailKinds = { TraceKind.Detailed, TraceKind.Insanity, TraceKind.Data, TraceKind.Verbose };
        /// <summary>
        /// Guards the writer and the enabled-kinds map: Init, Exit and WriteLine all take it, so
        /// lines from different threads do not interleave and Exit waits for a write in progress.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// Module name to enabled kinds, matched without regard to case. Init replaces the whole
        /// map. It starts empty, so nothing is enabled before Init.
        /// </summary>
        private static Dictionary<string, HashSet<TraceKind>> enabledKinds = new Dictionary<string, HashSet<TraceKind>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The open trace file. It is null before Init, after Exit, when nothing is configured and
        /// when opening failed; IsEnabled treats null as everything disabled.
        /// </summary>
        private static StreamWriter writer;

        /// <summary>
        /// The trace folder given to Init.
        /// </summary>
        public static string Directory { get; private set; }

        /// <summary>
        /// The program name given to Init.
        /// </summary>
        public static string AppName { get; private set; }

        /// <summary>
        /// Written in every line of this module and looked up in the configuration map by this
        /// exact text, ignoring case.
        /// </summary>
        public readonly string Name;

        public TraceModule(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Starts tracing for a program. The configuration string wins; without one, the
        /// configuration file in the trace folder is read; without either, nothing is traced.
        /// </summary>
        public static void Init(string directory, string confFile, string appName, string[] args, string configuration)
        {
            // The whole reset runs under the lock, so a concurrent WriteLine never sees the new
            // map together with the old writer.
            lock (sync)
            {
                // Closes the file of any earlier Init first, so a second Init reopens it instead
                // of keeping the old handle.
                Exit();
                Directory = directory;
                AppName = appName;
                // Any configuration string, even an empty one, skips the file. Only null falls
                // back to confFile, and only when both the folder and the file name are given.
                if (configuration == null && !string.IsNullOrEmpty(directory) && !string.IsNullOrEmpty(confFile))
                {
                    string confPath = Path.Combine(directory, confFile);
                    // A missing configuration file is not an error: configuration stays null and
                    // ParseConfiguration returns an empty map.
                    if (File.Exists(confPath))
                        configuration = File.ReadAllText(confPath);
                }
                enabledKinds = ParseConfiguration(configuration);
                // With no enabled module or no folder, no writer is opened, so every IsEnabled
                // call returns false.
                if (enabledKinds.Count == 0 || string.IsNullOrEmpty(directory))
                    return;
                try
                {
                    // CreateDirectory does nothing when the folder already exists.
                    System.IO.Directory.CreateDirectory(directory);
                    // Append keeps the lines of earlier runs, and FileShare.ReadWrite lets other
                    // readers and writers open the same file meanwhile. With folder C:\T and
                    // appName "App", lines go to C:\T\App.txt.
                    writer = new StreamWriter(new FileStream(Path.Combine(directory, appName + ".txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                    // AutoFlush pushes every line to the file as soon as it is written.
                    writer.AutoFlush = true;
                }
                catch (Exception)
                {
                    // Any failure, such as a bad path or denied access, leaves tracing off instead
                    // of throwing out of Init.
                    writer = null;
                    return;
                }
            }
            // Runs after the lock is released; WriteLine takes the lock again and writes only if
            // Misc or global enables Info. A null args array gives an empty argument list.
            WriteLine("Misc", TraceKind.Info, string.Format("{0} started, pid {1}, arguments: {2}", appName,
                Process.GetCurrentProcess().Id, args == null ? "" : string.Join(" ", args)));
        }

        /// <summary>
        /// Closes the trace file; Init opens it again.
        /// </summary>
        public static void Exit()
        {
            // Under the lock, so a write in progress finishes before the file closes; calling Exit
            // when nothing is open does nothing.
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        /// <summary>
        /// Hides personal data (names, addresses) in a trace line, keeping its first and last characters.
        /// </summary>
        public static string MaskData(string data)
        {
            // Null, empty, one- and two-character values come back unchanged, since there is
            // nothing between the ends to hide.
            if (string.IsNullOrEmpty(data) || data.Length <= 2)
                return data;
            // Example: "abcde" (5 characters) gives 'a' + "***" + 'e' = "a***e"; the result always
            // keeps the input's length.
            return data[0] + new string('*', data.Length - 2) + data[data.Length - 1];
        }

        /// <summary>
        /// Lines may be separated by newlines, carriage returns or semicolons. Each line needs a
        /// module name followed by at least one kind word.
        /// </summary>
        internal static Dictionary<string, HashSet<TraceKind>> ParseConfiguration(string configuration)
        {
            var result = new Dictionary<string, HashSet<TraceKind>>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(configuration))
                return result;
            // Every value of the enum, used for the word "all".
            TraceKind[] allKinds = (TraceKind[])Enum.GetValues(typeof(TraceKind));
            // Splitting on both \r and \n leaves empty pieces for \r\n line ends; they have no
            // tokens and are skipped below.
            foreach (string line in configuration.Split('\n', '\r', ';'))
            {
                string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // A module name alone, or a blank line, enables nothing and creates no entry.
                if (tokens.Length < 2)
                    continue;
                HashSet<TraceKind> kinds;
                // A module named on several lines keeps one set, and later lines add to or remove
                // from what earlier lines built.
                if (!result.TryGetValue(tokens[0], out kinds))
                    result[tokens[0]] = kinds = new HashSet<TraceKind>();
                foreach (string token in tokens.Skip(1))
                {
                    // Words apply left to right: "all -detail" adds everything and then removes
                    // the detail kinds, while "-detail all" ends with every kind on.
                    bool remove = token.StartsWith("-");
                    string name = remove ? token.Substring(1) : token;
                    TraceKind kind;
                    // Enum.TryParse ignores case, so "error" and "Error" both match. A word that
                    // names no kind, and "-" alone, matches nothing and is ignored.
                    IEnumerable<TraceKind> named = name.Equals("all", StringComparison.OrdinalIgnoreCase) ? allKinds
                        : name.Equals("detail", StringComparison.OrdinalIgnoreCase) ? DetailKinds
                        : Enum.TryParse(name, true, out kind) ? new[] { kind } : new TraceKind[0];
                    // Removing a kind that is absent does nothing, and adding one twice keeps a
                    // single entry.
                    foreach (TraceKind k in named)
                    {
                        if (remove)
                            kinds.Remove(k);
                        else
                            kinds.Add(k);
                    }
                }
            }
            // Example: "global all -detail;UI Detailed" gives global every kind except the four
            // detail kinds, and gives UI only Detailed.
            return result;
        }

        /// <summary>
        /// A cheap check that callers can make before building costly trace text.
        /// </summary>
        public bool IsEnabled(TraceKind kind)
        {
            return IsEnabled(Name, kind);
        }

        /// <summary>
        /// A kind is on when either the module's own set or the "global" set holds it. The two sets
        /// are checked separately, so a module's "-kind" cannot turn off a kind that global
        /// enables.
        /// </summary>
        private static bool IsEnabled(string module, TraceKind kind)
        {
            // With no open file nothing is enabled, whatever the configuration says.
            if (writer == null)
                return false;
            HashSet<TraceKind> kinds;
            return (enabledKinds.TryGetValue(module, out kinds) && kinds.Contains(kind))
                || (enabledKinds.TryGetValue("global", out kinds) && kinds.Contains(kind));
        }

        internal static void WriteLine(string module, TraceKind kind, string text)
        {
            // The check is repeated under the lock, so Exit cannot close the writer between the
            // check and the write.
            lock (sync)
            {
                if (!IsEnabled(module, kind))
                    return;
                // Write failures are swallowed, so tracing never throws into the caller.
                try
                {
                    // Each line holds the local time to the millisecond, the managed thread id in
                    // brackets, then the module, the kind and the text.
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now,
                        Thread.CurrentThread.ManagedThreadId, module, kind, text);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Without arguments the format is returned untouched, so text with braces is written as it
        /// is. Invariant culture makes numbers and dates look the same on every machine.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (format == null || args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                // A format that does not fit its arguments, such as "{1}" with a single argument,
                // is written raw, followed by the arguments separated by commas.
                return format + " " + string.Join(", ", args);
            }
        }

        /// <summary>
        /// Formats only after the enabled check, so a disabled trace call does no string work.
        /// </summary>
        private void Write(TraceKind kind, string format, object[] args)
        {
            if (IsEnabled(kind))
                WriteLine(Name, kind, Format(format, args));
        }

        /// <summary>
        /// The label comes first, then the formatted text, then, when given, the exception's
        /// ToString text on a new line.
        /// </summary>
        private void Write(TraceKind kind, Exception ex, string label, string format, object[] args)
        {
            if (IsEnabled(kind))
                WriteLine(Name, kind, label + Format(format, args) + (ex == null ? "" : Environment.NewLine + ex));
        }

        public void Trace(string format, params object[] args)
        {
            Write(TraceKind.Trace, format, args);
        }

        public void Trace(TraceKind kind, string format, params object[] args)
        {
            Write(kind, format, args);
        }

        /// <summary>
        /// Writes a titled XML dump (e.g. a DbDump document).
        /// </summary>
        public void Trace(TraceKind kind, System.Xml.XmlNode xml, string title)
        {
            // The XML is serialised only when the kind is enabled; a null node writes just the
            // title.
            if (IsEnabled(kind))
                WriteLine(Name, kind, title + Environment.NewLine + (xml == null ? "" : xml.OuterXml));
        }

        public void Error(string format, params object[] args)
        {
            Write(TraceKind.Error, format, args);
        }

        public void Error(Exception ex, string format, params object[] args)
        {
            Write(TraceKind.Error, ex, "", format, args);
        }

        /// <summary>
        /// Written with the same Error kind as Error; only the label tells these lines apart in the
        /// file.
        /// </summary>
        public void CallCompletedWithError(string format, params object[] args)
        {
            Write(TraceKind.Error, null, "Call completed with error: ", format, args);
        }

        public void CallCompletedWithError(Exception ex, string format, params object[] args)
        {
            Write(TraceKind.Error, ex, "Call completed with error: ", format, args);
        }

        /// <summary>
        /// Written with the Minor kind, not Error, so a configuration can leave these out while
        /// keeping real errors.
        /// </summary>
        public void UninterestingError(Exception ex, string format, params object[] args)
        {
            Write(TraceKind.Minor, ex, "Ignored error: ", format, args);
        }

        public void NetworkError(Exception ex, string format, params object[] args)
        {
            Write(TraceKind.Error, ex, "Network error: ", format, args);
        }

        /// <summary>
        /// Uses the ordinary Error kind; the "FATAL: " label is the only difference from other
        /// errors.
        /// </summary>
        public void FatalError(Exception ex, string format, params object[] args)
        {
            Write(TraceKind.Error, ex, "FATAL: ", format, args);
        }

        public void AssertFailed(string format, params object[] args)
        {
            Write(TraceKind.Error, null, "Assert failed: ", format, args);
        }

        /// <summary>
        /// The AO methods map onto ordinary kinds: information and warnings to Note, errors to
        /// Error and start/end markers to Flow, with the label recording critical or important.
        /// </summary>
        public void AOLogCriticalInfo(string format, params object[] args)
        {
            Write(TraceKind.Note, null, "AO critical: ", format, args);
        }

        public void AOLogCriticalError(string format, params object[] args)
        {
            Write(TraceKind.Error, null, "AO critical: ", format, args);
        }

        public void AOLogCriticalStartEnd(string format, params object[] args)
        {
            Write(TraceKind.Flow, null, "AO critical: ", format, args);
        }

        public void AOLogImportantInfo(string format, params object[] args)
        {
            Write(TraceKind.Note, null, "AO important: ", format, args);
        }

        public void AOLogImportantWarning(string format, params object[] args)
        {
            Write(TraceKind.Note, null, "AO important warning: ", format, args);
        }

        public void AOLogImportantError(string format, params object[] args)
        {
            Write(TraceKind.Error, null, "AO important: ", format, args);
        }

        public void AOLogImportantStartEnd(string format, params object[] args)
        {
            Write(TraceKind.Flow, null, "AO important: ", format, args);
        }

        public IDisposable Block(string format, params object[] args)
        {
            return Block(TraceKind.Blocking, format, args);
        }

        /// <summary>
        /// Writes an enter line now and an exit line with the elapsed time when disposed.
        /// </summary>
        public IDisposable Block(TraceKind kind, string format, params object[] args)
        {
            // The text is formatted once and kept. Null marks a disabled block, and its scope then
            // writes nothing on dispose, even if tracing is switched on meanwhile.
            string text = IsEnabled(kind) ? Format(format, args) : null;
            if (text != null)
                WriteLine(Name, kind, "Enter " + text);
            // A scope is returned even when the block is disabled, so callers can always wrap the
            // call in using.
            return new BlockScope(this, kind, text);
        }

        private sealed class BlockScope : IDisposable
        {
            private readonly TraceModule module;
            private readonly TraceKind kind;
            private readonly string text;
            /// <summary>
            /// Starts when the scope is created, right after the enter line, so the time covers the
            /// body of the using block.
            /// </summary>
            private readonly Stopwatch watch = Stopwatch.StartNew();

            public BlockScope(TraceModule module, TraceKind kind, string text)
            {
                this.module = module;
                this.kind = kind;
                this.text = text;
            }

            public void Dispose()
            {
                // Example: Block("Load {0}", "x") writes "Enter Load x" and, 120 ms later on
                // dispose, "Exit Load x (120 ms)". The exit line goes through WriteLine's own
                // check, so it is dropped if tracing was closed meanwhile.
                if (text != null)
                    WriteLine(module.Name, kind, string.Format("Exit {0} ({1} ms)", text, watch.ElapsedMilliseconds));
            }
        }
    }
}
