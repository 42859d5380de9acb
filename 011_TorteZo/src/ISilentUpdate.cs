/*
 * Declares how the IPC window drives the silent updater: it starts the flow with its callbacks,
 * asks for status, and passes on systray, dialog and copied-data requests. ProcessMessage
 * returning true means the message was fully handled.
 */
using System;
using UpdaterServiceUtility.Models;

namespace TorteZo
{
    public delegate bool SendActiveAppList();
    public interface ISilentUpdate
    {
        void Proceed(Func<bool> sendActiveAppList, Action closeWindow, IntPtr auHandle);
        void ShowUpdateDialog(string appList="");
        void StartManualAutoUpdateFlow(bool isDownloadReady, Action destroyWindow, bool fromSystray = true, bool installNowFromSystray = false);
        SilentAuStatus GetStatus();
        void ProceedFromSystray();
        bool ProcessMessage(IntPtr lParam);
    }
}
