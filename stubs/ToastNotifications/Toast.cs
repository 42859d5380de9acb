// Stands in for Microsoft.Toolkit.Uwp.Notifications: a toast is a small window in the screen's corner that closes by
// itself after a while. Its content is also written as text lines to %TEMP%/Toasts/<program>.toast. A click on a
// button starts the program again with "-ToastActivated <arguments>", and that process's OnActivated handlers get
// the button's arguments.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastArguments
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static ToastArguments Parse(string arguments)
        {
            var result = new ToastArguments();
            foreach (string pair in (arguments ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                result.values[equals < 0 ? pair : pair.Substring(0, equals)] = equals < 0 ? null : pair.Substring(equals + 1);
            }
            return result;
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public string this[string key]
        {
            get { return values[key]; }
        }

        internal void Add(string key, string value)
        {
            values[key] = value;
        }

        public override string ToString()
        {
            return string.Join(";", values.Select(v => v.Value == null ? v.Key : v.Key + "=" + v.Value));
        }
    }

    public class ToastButton
    {
        internal string Content;
        internal readonly ToastArguments Arguments = new ToastArguments();

        public ToastButton SetContent(string content)
        {
            Content = content;
            return this;
        }

        public ToastButton AddArgument(string key, string value)
        {
            Arguments.Add(key, value);
            return this;
        }

        public ToastButton SetBackgroundActivation()
        {
            // Does nothing here; in the library it makes a click run in the background without
            // opening the program, while this stub's click still starts the program again.
            return this;
        }
    }

    public class ToastNotificationActivatedEventArgsCompat : EventArgs
    {
        public string Argument { get; internal set; }
    }

    public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

    public static class ToastNotificationManagerCompat
    {
        public const string ActivatedSwitch = "-ToastActivated";

        /// <summary>
        /// In a process started by a click, a handler is called at once with the clicked button's arguments.
        /// </summary>
        public static event OnActivated OnActivated
        {
            add
            {
                // The library keeps the handler and calls it for each later click; here it is
                // called once, at once, only in a process started with the switch, and never kept.
                string[] args = Environment.GetCommandLineArgs();
                int index = Array.IndexOf(args, ActivatedSwitch);
                if (index >= 0)
                {
                    value(new ToastNotificationActivatedEventArgsCompat { Argument = index + 1 < args.Length ? args[index + 1] : string.Empty });
                }
            }
            remove
            {
            }
        }

        /// <summary>
        /// The program's shown toasts: Clear removes its toast file.
        /// </summary>
        public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();
    }

    public class ToastNotificationHistoryCompat
    {
        public void Clear()
        {
            string program = Assembly.GetEntryAssembly()?.Location;
            File.Delete(Path.Combine(Path.GetTempPath(), "Toasts", Path.GetFileNameWithoutExtension(program ?? "toast") + ".toast"));
        }
    }

    public class ToastContentBuilder
    {
        public static int DisplayTimeInMs = 7000;
        private readonly List<string> texts = new List<string>();
        private readonly List<ToastButton> buttons = new List<ToastButton>();
        private bool progressBar;

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder AddProgressBar(string title, double? value, bool isIndeterminate, string valueStringOverride, string status)
        {
            // All arguments are ignored: only a moving marquee bar is shown, with no title, value
            // or status text.
            progressBar = true;
            return this;
        }

        public ToastContentBuilder AddButton(ToastButton button)
        {
            buttons.Add(button);
            return this;
        }

        public void Show()
        {
            string program = Assembly.GetEntryAssembly()?.Location;
            string folder = Path.Combine(Path.GetTempPath(), "Toasts");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, Path.GetFileNameWithoutExtension(program ?? "toast") + ".toast"),
                texts.Select(t => "text: " + t).Concat(progressBar ? new[] { "progress" } : new string[0])
                    .Concat(buttons.Select(b => "button: " + b.Content + " -> " + b.Arguments)));

            var form = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, TopMost = true, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, ClientSize = new Size(360, 130) };
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            form.Location = new Point(screen.Right - form.Width - 10, screen.Bottom - form.Height - 10);
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            layout.Controls.AddRange(texts.Select(t => (Control)new Label { Text = t, AutoSize = true }).ToArray());
            if (progressBar)
            {
                layout.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Width = 330 });
            }
            foreach (ToastButton button in buttons)
            {
                var control = new Button { Text = button.Content, Width = 160, Tag = button };
                control.Click += (s, e) =>
                {
                    Process.Start(new ProcessStartInfo(program, ToastNotificationManagerCompat.ActivatedSwitch + " \"" + button.Arguments + "\"") { UseShellExecute = false });
                    form.Close();
                };
                layout.Controls.Add(control);
            }
            form.Controls.Add(layout);
            var timer = new Timer { Interval = DisplayTimeInMs };
            timer.Tick += (s, e) => form.Close();
            timer.Start();
            // Blocks the calling thread until the toast closes, unlike the library's Show, which
            // returns at once.
            Application.Run(form);
        }
    }
}
