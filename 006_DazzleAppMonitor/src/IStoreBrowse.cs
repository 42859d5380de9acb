using System.Collections.Generic;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Turns the store-browse switches of a command line into the command to run.
    /// </summary>
    public interface IStoreBrowse
    {
        CommandLine ProcessStoreBrowseCommandLine(ref IList<string> args, ref int i);
    }
}
