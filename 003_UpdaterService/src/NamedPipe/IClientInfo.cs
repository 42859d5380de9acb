/*
 * Looks up a pipe client's process ID, session and executable path, plus the current session,
 * running updater processes and internet connectivity.
 */
using System;

namespace UpdaterService.NamedPipe
{
    public interface IClientInfo
    {
        int GetClientProcessId(IntPtr clientHandle);

        int? GetClientSessionId(int processId);

        string GetProcessFilePath(int processId);

        int? GetCurrentSessionId();

        bool IsUpdaterProcessesRunning();

        bool IsConnectedToInternet();
    }
}
