/*
 * Launches a file elevated in a given session and downloads an RTME installer.
 */
namespace UpdaterService.InstallHandlers
{
    public interface IUserModeProcessLauncher
    {
        uint LaunchAppWithAdminPrivilege(string path, int clientSessionId, string cmdLineArguments = "");
        bool DownloadRTME(string folderPath, string rtmeMsiPath);
    }
}
