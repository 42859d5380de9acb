/*
 * Passes a command line from a second instance to running main windows through WM_COPYDATA. The
 * sender looks for top-level windows titled SelfServiceMain, waiting up to
 * Config.MaxLingerTimeOnStartup for one to appear. It allows each window's process to take the
 * foreground, then sends the arguments joined by newlines after a fixed marker line. The receiver,
 * ProcessMessage, accepts only WM_COPYDATA messages whose text starts with that marker. It strips
 * the marker, splits the rest on newlines and parses the lines with Program.ProcessCommandLine,
 * exiting if the parsed line asks for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Linq;

using Dazzle.Logger;


namespace Dazzle.AppMonitor.Helper
{
    public static class IPC
    {
        // files in to the protocol.  A uri message is just:
        // "DAZZLE\nws://<host>:80"

        const string DAZZLE_MARKER = "DAZZLE\n";


        /// <summary>
        /// Builds the message as the marker followed by the arguments joined with newlines, so the
        /// arguments -a and x become the marker, then -a, a newline and x. Message 74 is
        /// WM_COPYDATA, and the method returns true when the receiving window's return value is
        /// zero.
        /// </summary>
        public static Boolean SendMessage(IntPtr destWnd, String[] args)
        {
            String Message = DAZZLE_MARKER;
            Message += String.Join("\n", args);

            Int32 byteArraySize = Encoding.Unicode.GetBytes(Message).Length;    // Message size in bytes.

            NativeMethods.COPYDATASTRUCT copyData;
            copyData.dwData = (IntPtr)100;      // user defined value.
            copyData.cbData = (byteArraySize + 1) * 2;
            copyData.lpData = Message;
            Int32 rc = NativeMethods.SendMessage(destWnd, 74, 0, ref copyData);
            return (rc == 0);
        }

        /// <summary>
        /// If no window is found at first, it polls once a second until one appears or
        /// Config.MaxLingerTimeOnStartup has passed, and returns false on timeout; a 10-second
        /// limit gives about ten retries. Every window found gets the message, and the result is
        /// true if any send reported success.
        /// </summary>
        public static Boolean SendMessage(String[] args)
        {
            Boolean retval = false;

            IList<IntPtr> windows = FindDazzleWindows();
            if (windows.Count == 0)
            {
                // wait for Dazzle to start up.
                DateTime start = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(1000);
                    windows = FindDazzleWindows();
                    if (windows.Count > 0) break;

                    if (DateTime.Now - start > Config.MaxLingerTimeOnStartup)
                    {
                        return false;
                    }
                }
            }

            Tracer.Misc.Trace("SendMessage window count={0}", windows.Count);

            foreach (IntPtr window in windows)
            {
                try
                {
                    int procId;
                    int thread = NativeMethods.GetWindowThreadProcessId(window, out procId);
                    // Allows the receiving process to bring itself to the foreground. The result
                    // is only traced, and an exception here does not stop the message from being
                    // sent.
                    Boolean rc2 = NativeMethods.AllowSetForegroundWindow(procId);
                    Tracer.Misc.Trace("AllowSetForegroundWindow process={0} rc1={1} rc2={2}", procId, thread, rc2);
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Error(ex, "Error with AllowSetForegroundWindow");
                }
                retval |= SendMessage(window, args);
            }
            Tracer.Misc.Trace("SendMessage rc={0}", retval);
            return retval;
        }

        /// <summary>
        /// EnumWindows visits top-level windows, and the callback returns true so the enumeration
        /// continues through all of them. A window is kept only if its title, read into a
        /// 1024-character buffer, is exactly SelfServiceMain.
        /// </summary>
        public static IList<IntPtr> FindDazzleWindows()
        {
            List<IntPtr> windowList = new List<IntPtr>();
            NativeMethods.EnumWindows((hwnd, lParam) =>
            {
                StringBuilder windowTitle = new StringBuilder(1024, 1024);
                NativeMethods.GetWindowText(hwnd, windowTitle, windowTitle.Capacity);
                if (windowTitle.ToString() == "SelfServiceMain")
                {
                    windowList.Add(hwnd);
                }
                return true;
            }, 0);

            return windowList;
        }

        /// <summary>
        /// Returns true and a parsed command line for a WM_COPYDATA that carries
        /// the marker. For any other message it returns false and a null command line.
        /// </summary>
        internal static Boolean ProcessMessage(System.Windows.Forms.Message m, out CommandLine commandLine)
        {
            using (Tracer.Misc.Block("ProcessMessage from 2nd instance"))
            {
                // Still returns true when parsing fails, in which case it falls back to
                // Program.CommandLineWithoutSwitch. It returns false with a null command line when
                // reading the data or handling the lines throws. When the parsed line asks for an
                // explicit exit, Program.CleanExit is called before returning.
                if (m.Msg == 74)
                {
                    String message;

                    try
                    {
                        Object o = m.GetLParam(typeof(NativeMethods.COPYDATASTRUCT));
                        NativeMethods.COPYDATASTRUCT copyData = (NativeMethods.COPYDATASTRUCT)o;
                        message = copyData.lpData;
                    }
                    catch (Exception ex)
                    {
                        Tracer.Misc.Error(ex, "Error processing message from second instance");
                        message = null;
                    }

                    if ((message != null) && (message.StartsWith(DAZZLE_MARKER)))
                    {
                        try
                        {
                            // With the marker stripped, a message whose remainder is -a, a newline
                            // and x splits into the two lines -a and x.
                            String[] lines = message.Substring(DAZZLE_MARKER.Length).Split('\n');
                            commandLine = Program.ProcessCommandLine(lines);
                            if (commandLine == null)
                            {
                                Tracer.Misc.Trace("Failed to parse command line (ignore error)");
                                commandLine = Program.CommandLineWithoutSwitch(lines);
                            }
                            else if (commandLine.ExplicitExit)
                            {
                                Tracer.Misc.Trace("Told to exit. do so");
                                Program.CleanExit();
                            }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            Tracer.Misc.Error(ex, "Error processing args from second instance");
                        }
                    }
                }
                commandLine = null;
                return false;
            }
        }
    }
}
