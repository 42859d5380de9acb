/*
 * Exposes StoreBrowser's static command-line parsing through IStoreBrowse, passing args and the
 * index by reference so that changes reach the caller.
 */
using System.Collections.Generic;

namespace Dazzle.AppMonitor
{
    public class StoreBrowseWrapper : IStoreBrowse
    {
        public CommandLine ProcessStoreBrowseCommandLine(ref IList<string> args, ref int i)
        {
            return StoreBrowser.ProcessStoreBrowseCommandLine(ref args, ref i);
        }
    }
}
