/*
 * Hosts a hidden, message-only window through which other processes talk to the silent updater
 * over WM_COPYDATA. Create registers a window class, creates the window and then blocks in a
 * GetMessage loop. On WM_CREATE the window stores its handle and opens the WM_COPYDATA filter. It
 * then hands ISilentUpdate.Proceed a callback that asks the receiver for its active apps and a
 * callback that closes this window. Each incoming WM_COPYDATA goes first to
 * ISilentUpdate.ProcessMessage and otherwise to local command decoding. WM_DESTROY posts the quit
 * message that ends the loop and lets Create return.
 */
using System;
using System.Runtime.InteropServices;
using RaldaRia.Helpers;
using System.Windows.Forms;
using RaldaRia;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility;

namespace TorteZo
{
    internal class IpcWindow : IIpcWindow
    {
        private const int WM_CREATE = 1;
        private const int WM_DESTROY = 2;
        private const int WM_COPYDATA = 74;
        /// <summary>
        /// Command codes arrive in the COPYDATASTRUCT's cbData field, and both of these equal 1, so
        /// ProcessCopyDataMessage tells them apart only by wParam (100 or 0).
        /// </summary>
        private const int SENDING_ACTIVE_APPS_ENABLE = 1;
        private const int SAU_REQUEST = 1;
        /// <summary>
        /// Unlike the two codes above, this one is matched against dwData, not cbData.
        /// </summary>
        private const int WM_USER_PI_ADS = 2;

        /// <summary>
        /// Stays zero until WM_CREATE stores the real handle; SendMessageToReceiverToGetApps
        /// refuses to send while it is zero.
        /// </summary>
        private nint windowHandle = IntPtr.Zero;
        private ISilentUpdate silentUpdate;
        private string className = "";
        private string appName = "";

        public IpcWindow(string windowClassName, string windowAppName, ISilentUpdate obj)
        {
            className = windowClassName;
            appName = windowAppName;
            silentUpdate = obj;
        }
        public bool Create()
        {
            WinApi.MSG msg = new WinApi.MSG();
            WinApi.WNDCLASSEX wind_class = new WinApi.WNDCLASSEX();
            wind_class.cbSize = (uint)Marshal.SizeOf(wind_class);
            wind_class.lpfnWndProc = WndProc;
            wind_class.lpszClassName = className;
            if (0 == WinApi.RegisterClassEx(ref wind_class))
            {
                return false;
            }
            // HWND_MESSAGE makes a message-only window with no UI. WM_CREATE is handled inside
            // this call, so ISilentUpdate.Proceed has already run by the time it returns.
            if (WinApi.CreateWindowEx(0, className, appName, 0, 0, 0, 0, 0, WinApi.HWND_MESSAGE, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) == IntPtr.Zero)
            {
                return false;
            }
            // Blocks here until the WM_DESTROY handler's PostQuitMessage makes GetMessage return
            // 0; a return of -1 on error also ends the loop.
            while (WinApi.GetMessage(ref msg, IntPtr.Zero, 0, 0) > 0)
            {
                WinApi.TranslateMessage(ref msg);
                WinApi.DispatchMessage(ref msg);
            }
            // Keeps the WndProc delegate reachable for the whole loop, since native code holds
            // only a function pointer to it.
            GC.KeepAlive(wind_class.lpfnWndProc);
            return true;
        }
        private void DestroyWindow()
        {
            // Sends WM_DESTROY synchronously to WndProc, whose handler posts the quit message that
            // ends Create's loop.
            WinApi.SendMessage(windowHandle, WM_DESTROY, 0, IntPtr.Zero);
        }
        private void AllowMessages()
        {
            NativeUpdaterHelper.CHANGEFILTERSTRUCT cfs = new NativeUpdaterHelper.CHANGEFILTERSTRUCT();
            cfs.size = (uint)Marshal.SizeOf(cfs);
            cfs.info = NativeUpdaterHelper.MessageFilterInfo.None;
            // Lets WM_COPYDATA through the UIPI message filter for this window, so processes at a
            // lower integrity level can still send commands.
            NativeUpdaterHelper.ChangeWindowMessageFilterEx(windowHandle, WM_COPYDATA, NativeUpdaterHelper.ChangeWindowMessageFilterExAction.Allow, ref cfs);
        }
        /// <summary>
        /// Branch order matters here. cbData 1 with wParam 100 registers the sender; cbData 1 with
        /// wParam 0 starts the systray install. Any other message with dwData 2 is an app-list
        /// request, and anything else just returns zero.
        /// </summary>
        IntPtr ProcessCopyDataMessage(nint wParam, nint lParam) 
        {
            string appList = string.Empty;
            WinApi.COPYDATASTRUCT cds = (WinApi.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(WinApi.COPYDATASTRUCT));
            int nCommand = cds.cbData;
            if (nCommand == SENDING_ACTIVE_APPS_ENABLE && 100 == wParam)
            {
                // dwData is added to the shared observer list, and the current status goes back to
                // the sender as the SendMessage result.
                GlobalObservers.Get().Register(cds.dwData);
                return new IntPtr((int)silentUpdate.GetStatus());
            }
            else if (nCommand == SAU_REQUEST && 0 == wParam)
            {
                silentUpdate.ProceedFromSystray();
            }
            else if (WM_USER_PI_ADS == (int)cds.dwData)
            {
                if (cds.cbData > 0)
                {
                    // lpData is read as UTF-16, two bytes per character: cbData 20 gives a
                    // 10-character string. With cbData 0 the dialog gets an empty list.
                    appList = Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2);
                }
                silentUpdate.ShowUpdateDialog(appList);
            }
            return IntPtr.Zero;
        }
        private IntPtr WndProc(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam)
        {
            switch (message)
            {
                case WM_CREATE:
                    {
                        windowHandle = hWnd;
                        Func<bool> prototypeSend = new Func<bool>(SendMessageToReceiverToGetApps);
                        AllowMessages();
                        // Runs inside CreateWindowEx, before the message loop starts, so queued
                        // messages wait until Proceed returns.
                        silentUpdate.Proceed(prototypeSend, DestroyWindow, windowHandle);
                        return IntPtr.Zero;
                    }
                case (uint)WM_COPYDATA:
                    {
                        // The status object gets first look at every WM_COPYDATA; only messages it
                        // declines reach ProcessCopyDataMessage.
                        if (silentUpdate.ProcessMessage(lParam))
                        {
                            return IntPtr.Zero;
                        }
                        else
                        {
                            return ProcessCopyDataMessage(wParam, lParam);
                        }
                    }
                case WM_DESTROY:
                    {
                        WinApi.PostQuitMessage(0);
                        return IntPtr.Zero;
                    }
                default:
                    return WinApi.DefWindowProc(hWnd, message, wParam, lParam);
            }
        }
        private bool SendMessageToReceiverToGetApps() 
        {
            // RegisterWindowMessage returns the same ID for the same string in every process, so
            // sender and receiver agree on the request code.
            uint commandID = WinApi.RegisterWindowMessage("GetActiveList");
            IntPtr receiverWindow = WinApi.FindWindow("ReceiverMessageClass", "ReceiverMessageWindow");
            if (receiverWindow != IntPtr.Zero && windowHandle != IntPtr.Zero)
            {
                // Passes this window's handle as wParam so the receiver knows where to reply; true
                // only means the request was sent, whatever the receiver does with it.
                WinApi.SendMessage(receiverWindow, (int)commandID, (int)windowHandle, IntPtr.Zero);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
