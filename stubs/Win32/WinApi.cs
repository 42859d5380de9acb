// Stands in for the user32 message-only window calls of the updater (RegisterClassEx, CreateWindowEx, the message
// loop, SendMessage, FindWindow, RegisterWindowMessage): windows and their queues live in this process. A message
// sent to a window from another thread waits on the window's thread, as in Windows; a message sent to a WinForms
// control goes to its WndProc on its UI thread. No other process can reach these windows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace UpdaterServiceUtility
{
    public static class WinApi
    {
        public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);
        private const uint WM_QUIT = 0x0012;
        private const uint WM_CREATE = 0x0001;

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WNDCLASSEX
        {
            public uint cbSize;
            public uint style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public IntPtr hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private class Window
        {
            public string ClassName;
            public string Title;
            public WndProc Proc;
            public int ThreadId;
        }

        private class Sent
        {
            public MSG Msg;
            public IntPtr Result;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }

        private static readonly Dictionary<string, WndProc> classes = new Dictionary<string, WndProc>();
        private static readonly Dictionary<IntPtr, Window> windows = new Dictionary<IntPtr, Window>();
        private static readonly ConcurrentDictionary<int, BlockingCollection<object>> queues = new ConcurrentDictionary<int, BlockingCollection<object>>();
        private static readonly Dictionary<string, uint> registeredMessages = new Dictionary<string, uint>();
        private static int lastWindow = 0x7E000000;

        public static ushort RegisterClassEx(ref WNDCLASSEX windowClass)
        {
            lock (windows)
            {
                if (windowClass.lpszClassName == null || classes.ContainsKey(windowClass.lpszClassName))
                {
                    return 0;
                }
                classes[windowClass.lpszClassName] = windowClass.lpfnWndProc;
                return (ushort)(0xC000 + classes.Count);
            }
        }

        public static IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style, int x, int y,
            int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param)
        {
            IntPtr hWnd;
            Window window;
            lock (windows)
            {
                WndProc proc;
                if (className == null || !classes.TryGetValue(className, out proc))
                {
                    return IntPtr.Zero;
                }
                hWnd = new IntPtr(++lastWindow);
                window = new Window { ClassName = className, Title = windowName, Proc = proc, ThreadId = Thread.CurrentThread.ManagedThreadId };
                windows[hWnd] = window;
            }
            // Only WM_CREATE is sent, with a zero lParam, and its result is ignored; Windows sends
            // other messages first, passes a CREATESTRUCT pointer and destroys the window when
            // WM_CREATE returns -1.
            window.Proc(hWnd, WM_CREATE, IntPtr.Zero, IntPtr.Zero);
            return hWnd;
        }

        public static int GetMessage(ref MSG msg, IntPtr hWnd, uint filterMin, uint filterMax)
        {
            // The hWnd and filter arguments are ignored: every message queued for this thread is
            // returned in the order it was added.
            var queue = Queue(Thread.CurrentThread.ManagedThreadId);
            while (true)
            {
                object item = queue.Take();
                Sent sent = item as Sent;
                if (sent == null)
                {
                    msg = (MSG)item;
                    return msg.message == WM_QUIT ? 0 : 1;
                }
                sent.Result = Call(sent.Msg.hwnd, sent.Msg.message, sent.Msg.wParam, sent.Msg.lParam);
                sent.Done.Set();
            }
        }

        public static bool TranslateMessage(ref MSG msg)
        {
            // Never translates anything, unlike user32, which turns key messages into character
            // messages.
            return false;
        }

        public static IntPtr DispatchMessage(ref MSG msg)
        {
            return Call(msg.hwnd, msg.message, msg.wParam, msg.lParam);
        }

        public static IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // Returns zero for every message instead of doing user32's default handling.
            return IntPtr.Zero;
        }

        public static void PostQuitMessage(int exitCode)
        {
            Queue(Thread.CurrentThread.ManagedThreadId).Add(new MSG { message = WM_QUIT, wParam = new IntPtr(exitCode) });
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
        {
            Window window;
            lock (windows)
            {
                windows.TryGetValue(hWnd, out window);
            }
            if (window == null)
            {
                return SendToControl(hWnd, msg, new IntPtr(wParam), lParam);
            }
            if (window.ThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                return window.Proc(hWnd, (uint)msg, new IntPtr(wParam), lParam);
            }
            var sent = new Sent { Msg = new MSG { hwnd = hWnd, message = (uint)msg, wParam = new IntPtr(wParam), lParam = lParam } };
            Queue(window.ThreadId).Add(sent);
            sent.Done.Wait();
            return sent.Result;
        }

        public static IntPtr FindWindow(string className, string windowName)
        {
            lock (windows)
            {
                // Message-only windows are found here too, whereas the real FindWindow searches
                // only top-level windows.
                foreach (var pair in windows)
                {
                    if ((className == null || pair.Value.ClassName == className) && (windowName == null || pair.Value.Title == windowName))
                    {
                        return pair.Key;
                    }
                }
            }
            return IntPtr.Zero;
        }

        public static uint RegisterWindowMessage(string name)
        {
            lock (registeredMessages)
            {
                uint id;
                if (!registeredMessages.TryGetValue(name, out id))
                {
                    id = (uint)(0xC000 + registeredMessages.Count);
                    registeredMessages[name] = id;
                }
                return id;
            }
        }

        private static IntPtr Call(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Window window;
            lock (windows)
            {
                windows.TryGetValue(hWnd, out window);
            }
            return window == null ? IntPtr.Zero : window.Proc(hWnd, msg, wParam, lParam);
        }

        private static BlockingCollection<object> Queue(int threadId)
        {
            return queues.GetOrAdd(threadId, id => new BlockingCollection<object>());
        }

        /// <summary>
        /// A WinForms window takes the message in its WndProc, on its own UI thread.
        /// </summary>
        private static IntPtr SendToControl(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<IntPtr> deliver = () =>
            {
                object[] args = { Message.Create(hWnd, msg, wParam, lParam) };
                wndProc.Invoke(control, args);
                return ((Message)args[0]).Result;
            };
            return control.InvokeRequired ? (IntPtr)control.Invoke(deliver) : deliver();
        }
    }
}
