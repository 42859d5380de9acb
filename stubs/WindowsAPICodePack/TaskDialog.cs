// Stands in for Microsoft.WindowsAPICodePack.Dialogs (the comctl32 task dialog): a WinForms dialog with the
// text, the standard buttons asked for and a button per command link; it returns the button pressed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum TaskDialogResult
    {
        Ok,
        Yes,
        No
    }

    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4
    }

    public enum TaskDialogStandardIcon
    {
        None,
        Warning
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen
    }

    public class TaskDialogCommandLink
    {
        public TaskDialogCommandLink(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; private set; }
        public string Text { get; private set; }
        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TaskDialog
    {
        /// <summary>
        /// The dialog is a WinForms form, which every platform this runs on can show.
        /// </summary>
        public static bool IsPlatformSupported
        {
            get { return true; }
        }

        public TaskDialogStandardIcon Icon { get; set; }
        public string Text { get; set; }
        public string Caption { get; set; }
        public TaskDialogStartupLocation StartupLocation { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public List<TaskDialogCommandLink> Controls { get; } = new List<TaskDialogCommandLink>();

        public TaskDialogResult Show()
        {
            using (var form = new Form { Text = Caption, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                if (Icon == TaskDialogStandardIcon.Warning)
                    panel.Controls.Add(new PictureBox { Image = SystemIcons.Warning.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
                panel.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(500, 0) });
                foreach (TaskDialogCommandLink link in Controls)
                {
                    var linkButton = new Button { Text = link.Text, AutoSize = true };
                    linkButton.Click += (sender, e) => link.RaiseClick();
                    panel.Controls.Add(linkButton);
                }
                var buttons = new FlowLayoutPanel { AutoSize = true };
                foreach (var pair in new[] { Tuple.Create(TaskDialogStandardButtons.Ok, DialogResult.OK), Tuple.Create(TaskDialogStandardButtons.Yes, DialogResult.Yes), Tuple.Create(TaskDialogStandardButtons.No, DialogResult.No) })
                {
                    if ((StandardButtons & pair.Item1) != 0 || (StandardButtons == TaskDialogStandardButtons.None && pair.Item1 == TaskDialogStandardButtons.Ok))
                        buttons.Controls.Add(new Button { Text = pair.Item1.ToString(), DialogResult = pair.Item2 });
                }
                panel.Controls.Add(buttons);
                form.Controls.Add(panel);
                DialogResult result = form.ShowDialog();
                // Closing the form without pressing Yes or No, as by its close box, gives Ok here,
                // while the library reports a cancelled dialog as Cancel.
                return result == DialogResult.Yes ? TaskDialogResult.Yes : result == DialogResult.No ? TaskDialogResult.No : TaskDialogResult.Ok;
            }
        }
    }
}
