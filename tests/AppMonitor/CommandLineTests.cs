using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.Helper;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// SelfService's command line (Program.ProcessCommandLine, CommandLine.Next): each switch becomes an action.
    /// </summary>
    [Collection("AppMonitor")]
    public class CommandLineTests
    {
        // J006-16: a shortcut's launch line is handed on whole, from -launch on.
        [Fact]
        public void Launch_KeepsItsArgumentsFromTheSwitchOn()
        {
            string[] args = { "-launch", "-s", "store", "-ObrotroID", "app", "-ica", "1" };

            CommandLine command = Program.ProcessCommandLine(args);

            Assert.Equal(CommandLineAction.Launch, command.Action);
            Assert.Equal(args, command.moreArgs);
        }

        // J006-09, J006-11: the switches run one after another; the paired log-off already done is not run again.
        [Fact]
        public void Next_RunsTheFollowingSwitches_ButNotAPairedLogoffAlreadyDone()
        {
            CommandLine command = Program.ProcessCommandLine(new[] { "-periodicpoll", "-logoff", "-logoffSessions" });
            try
            {
                Assert.Equal(CommandLineAction.PeriodicPoll, command.Action);
                Assert.True(Program.AgIgnoreCmdLine);
                Assert.True(command.Next());
                Assert.Equal(CommandLineAction.Logoff, command.Action);

                Program.logoffSessionsExecuted = true;
                Assert.False(command.Next());
                Assert.Equal(CommandLineAction.None, command.Action);
            }
            finally
            {
                Program.logoffSessionsExecuted = false;
                Program.AgIgnoreCmdLine = false;
            }
        }

        // J006-40: -desktopLockWaitforSR has its own action, which the main window runs as "-ipoll -launchDefaultDesktop".
        [Theory]
        [InlineData("-desktopLockWaitforSR", CommandLineAction.DesktopLockWaitforSR)]
        public void EachActionOfTheMainWindowHasItsSwitch(string name, CommandLineAction action)
        {
            Assert.Equal(action, Program.ProcessCommandLine(new[] { name }).Action);
        }

        // J006-02: a second start without a switch hands over a line that opens the picker.
        [Fact]
        public void SecondStartWithoutASwitch_OpensThePicker()
        {
            Assert.Equal(CommandLineAction.ShowAppPicker, HandedOver("").Action);
        }

        // J006-43: a file the client's file type hands over ("%1") opens the picker searching for the file's type.
        [Fact]
        public void FileArgument_OpensThePickerSearchingForItsType()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fta20");
            File.WriteAllText(file, "");
            try
            {
                CommandLine command = HandedOver(file);

                Assert.Equal(CommandLineAction.ShowAppPicker, command.Action);
                Assert.Equal(".fta20", command.InitialSearch);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>The command the running instance takes from a second start's WM_COPYDATA.</summary>
        static CommandLine HandedOver(string args)
        {
            var data = new NativeMethods.COPYDATASTRUCT { lpData = "DAZZLE\n" + args };
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
            try
            {
                Marshal.StructureToPtr(data, pointer, false);
                CommandLine command;
                Assert.True(IPC.ProcessMessage(Message.Create(IntPtr.Zero, 74, IntPtr.Zero, pointer), out command));
                return command;
            }
            finally
            {
                Marshal.DestroyStructure(pointer, typeof(NativeMethods.COPYDATASTRUCT));
                Marshal.FreeHGlobal(pointer);
            }
        }

        // J006-03: -exit asks for the clean exit; words that hold no switch give no command.
        [Fact]
        public void Exit_IsExplicit_AndTextWithoutASwitchGivesNoCommand()
        {
            Assert.True(Program.ProcessCommandLine(new[] { "-exit" }).ExplicitExit);
            Assert.Null(Program.ProcessCommandLine(new[] { "url", "http://127.0.0.1/" }));
        }
    }
}
