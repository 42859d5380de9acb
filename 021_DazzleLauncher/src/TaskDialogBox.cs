/*
 * Shows a blocking warning TaskDialog with the given text and buttons, plus a command link that
 * copies the text to the clipboard, and returns the button the user chose.
 */
using System.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using Dazzle.Logger;

namespace Dazzle.Launcher
{
    public static class TaskDialogBox
    {
        public static TaskDialogResult Show(string text, TaskDialogStandardButtons button = TaskDialogStandardButtons.Ok)
        {
            TaskDialogResult returnResult = TaskDialogResult.Ok;

            // Where TaskDialog is unsupported, only an error is traced and Ok is returned without
            // showing anything.
            if (!TaskDialog.IsPlatformSupported)
            {
                Tracer.Launch.Error("TaskDialog is not supported for current platform, so not able to show message box.");
                return returnResult;
            }

            string copyButtonText = CommonResource.CopyTextToClipBoard;

            // The dialog is built and shown on its own STA thread, which the dialog and clipboard
            // calls need. The caller then joins that thread, so returnResult is read only after
            // the dialog closes.
            var launcherThread = new Thread(() => {
                TaskDialog taskDialog = new TaskDialog
                {
                    Icon = TaskDialogStandardIcon.Warning,
                    Text = text,
                    Caption = BrandingHelper.BrandingHelper.BrandName,
                    StartupLocation = TaskDialogStartupLocation.CenterScreen,
                    StandardButtons = button
                };

                var copyButton = new TaskDialogCommandLink(copyButtonText, copyButtonText);
                copyButton.Click += (sender, e) => { System.Windows.Forms.Clipboard.SetText(text); };
                taskDialog.Controls.Add(copyButton);

                returnResult = taskDialog.Show();
            });

            launcherThread.SetApartmentState(ApartmentState.STA);
            launcherThread.Start();
            launcherThread.Join();

            return returnResult;
        }
    }
}
