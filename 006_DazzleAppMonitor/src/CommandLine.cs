/*
 * Holds one parsed command-line action plus any leftover arguments; Next re-parses those leftovers
 * through Program.ProcessCommandLine and takes over the result, so a caller can loop while Next
 * returns true.
 */
using Dazzle.Model;
using System.Collections.Generic;

namespace Dazzle.AppMonitor
{
    public class CommandLine
    {
        public CommandLineAction Action;
        public string InitialSearch;
        public bool ExplicitExit;
        public IList<IProvider> providersToRefresh = new List<IProvider>();
        public string[] moreArgs;

        public CommandLine(CommandLineAction action)
        {
            Action = action;
        }

        public CommandLine(CommandLineAction action, string[] args)
        {
            Action = action;
            moreArgs = args;
        }

        /// <summary>
        /// With no leftovers, Action becomes None and false is returned; a null parse result clears
        /// every copied field.
        /// </summary>
        internal bool Next()
        {
            if (moreArgs == null || moreArgs.Length == 0)
            {
                Action = CommandLineAction.None;
                return false;
            }

            var next = Program.ProcessCommandLine(moreArgs);
            if (next == null)
            {
                Action = CommandLineAction.None;
                moreArgs = null;
                InitialSearch = null;
                ExplicitExit = false;
            }
            else
            {
                Action = next.Action;
                // The next call parses whatever arguments the parser left over.
                moreArgs = next.moreArgs;
                InitialSearch = next.InitialSearch;
                ExplicitExit = next.ExplicitExit;
            }
            return (Action != CommandLineAction.None);
        }
    }
}
