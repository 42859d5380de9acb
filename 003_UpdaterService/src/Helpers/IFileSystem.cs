/*
 * File operations the install handlers and cleanup call: copy binaries, create or prune a folder,
 * find an .msi.
 */
namespace UpdaterService.Helpers
{
    public interface IFileSystem
    {
        bool CopyUpdateBinaries(string installLocation, string updateBinariesFolderPath);
        bool CreateDirectory(string directoryPath);
        bool DeleteDirectory(string directoryPath);
        string GetRTMEMsiPath(string folderPath);
    }
}
