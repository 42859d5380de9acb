/*
 * Checks the launcher's progress and error UI. Cancelling a launch from its progress box must mark
 * the box cancelled and end the process registered as its session engine. The task dialog must
 * show its text and return the button clicked. The dialog test drives a real window from a second
 * thread and finds its controls by their text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.Launcher;
using Microsoft.WindowsAPICodePack.Dialogs;
using Xunit;

namespace Tests.DazzleLauncher
{
    /// <summary>
    /// Launch tests do not run in parallel, because they share static UI and handler state.
    /// </summary>
    [Collection("Launch")]
    public class ProgressTests
    {
        // J021-11: cancelling from the progress box hides the box and ends the lease launch the session engine runs.
        [Fact]
        public void CancelFromTheProgressBoxEndsTheLeaseLaunch()
        {
            var ui = new LaunchProgressUI("store1\\Editor");
            uint box = ui.Show(Guid.NewGuid().ToString());
            // A sleeping process is registered as the box's session engine, and the test expects
            // the cancel to end it within five seconds.
            Process engine = Process.Start("sleep", "30");
            // The handler is added before its session id is set. It is removed at the end so that
            // the static table does not keep it.
            ProgressUIHandler.Add(box, new ProgressUIHandler(TimeSpan.FromMinutes(1)));
            ProgressUIHandler.SetCLSessionId(box, engine.Id);

            Program.CancelLaunch(box, "sr1", "http://127.0.0.1:1/Obrotro/Store/discovery", "user");

            Assert.True(ui.Cancelled);
            Assert.True(engine.WaitForExit(5000));
            ProgressUIHandler.Remove(box);
        }

        /// <summary>
        /// Goes through the child controls in order and returns the first child whose Text matches,
        /// or else the first match inside that child. Returns null if nothing matches.
        /// </summary>
        static Control Find(Control parent, string text)
        {
            return parent.Controls.Cast<Control>().Select(c => c.Text == text ? c : Find(c, text)).FirstOrDefault(c => c != null);
        }

        // J021-12: a launch error is shown in a task dialog with the text and a copy command link; the button pressed is returned.
        [Fact]
        public void ErrorDialogShowsTheTextAndReturnsTheButtonPressed()
        {
            TaskDialogResult result = TaskDialogResult.Ok;
            // Show blocks until the dialog closes, so it runs on its own thread while this thread
            // clicks a button.
            var shown = new Thread(() => result = TaskDialogBox.Show("Launch failed", TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No));
            shown.Start();
            Form dialog = null;
            // Polls for up to about ten seconds until the dialog form is open.
            for (int i = 0; i < 100 && dialog == null; i++)
            {
                Thread.Sleep(100);
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault();
            }

            Assert.NotNull(dialog);
            // The controls are used only on the dialog's own thread, through Invoke.
            dialog.Invoke(new Action(() =>
            {
                Assert.NotNull(Find(dialog, "Launch failed"));
                ((Button)Find(dialog, "Yes")).PerformClick();
            }));
            // Join succeeding shows that the click closed the dialog and that Show returned.
            Assert.True(shown.Join(10000));
            Assert.Equal(TaskDialogResult.Yes, result);
        }
    }
}
