using Dazzle.AppMonitor;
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

        // J006-03: -exit asks for the clean exit; words that hold no switch give no command.
        [Fact]
        public void Exit_IsExplicit_AndTextWithoutASwitchGivesNoCommand()
        {
            Assert.True(Program.ProcessCommandLine(new[] { "-exit" }).ExplicitExit);
            Assert.Null(Program.ProcessCommandLine(new[] { "url", "http://127.0.0.1/" }));
        }
    }
}
