/*
 * Common contract for the two archive writers, ZipLib and ZipPackage. Entries are added from a
 * file, a file list, a directory tree, a string or a stream, optionally under a folder inside the
 * archive, and the archive is then closed.
 */
using System.Collections.Generic;
using System.IO;

namespace LorleVio.Zip
{
    public interface IGalretiaZip
    {
        string FilePath
        {
            get;
        }
        void AddFile(string filePath, string directoryPathInArchive = "");
        void AddFiles(List<string> fileList, string directoryPathInArchive = "");
        void AddDirectory(string dirPath, string directoryPathInArchive = "");
        void AddFileFromString(string fileName, string contents, string directoryPathInArchive = "");
        void AddFileFromStream(string fileName, Stream stream, string directoryPathInArchive = "");
        void Close();
    }
}
