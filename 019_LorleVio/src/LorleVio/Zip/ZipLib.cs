/*
 * Implements the archive contract on top of the DotNetZip ZipFile class. The constructor removes
 * an existing file when asked to create a new archive, then binds a ZipFile to the path. Every Add
 * method checks its input, adds the entries and calls Save at once, so the file on disk already
 * holds each successful addition before Close. Failures are logged to IncidentLog rather than
 * thrown. Close and Dispose both go through Dispose(bool), whose mDisposed flag makes repeated
 * calls harmless.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Logging;

namespace LorleVio.Zip
{
    public class ZipLib: IGalretiaZip, IDisposable
    {
        string mZipFileName;
        FileMode mZipPkgMode;

        public string FilePath
        {
            get
            {
                return mZipFileName;
            }
        }

        ZipFile mZipFile = null;
        
        public ZipLib(string zipFilePath, System.IO.FileMode packageMode)
        {
            mZipFileName = zipFilePath;
            mZipPkgMode = packageMode;

            // Only Create and CreateNew delete an existing file; other modes leave whatever is at
            // the path in place.
            if (packageMode == FileMode.Create || packageMode == FileMode.CreateNew)
            {
                if (!string.IsNullOrEmpty(zipFilePath) && File.Exists(zipFilePath))
                    File.Delete(zipFilePath);
            }

            mZipFile = new ZipFile(zipFilePath);
            // -1 turns off DotNetZip's parallel deflate, so compression runs on a single thread.
            mZipFile.ParallelDeflateThreshold = -1;

        }

        public void AddDirectory(string dirPath, string directoryPathInArchive = "")
        {
            if (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
            {
                try
                {
                    // The directory's own name becomes a folder in the archive. For example,
                    // dirPath C:\logs\run1 with prefix "diag" gives diag\run1, and with an empty
                    // prefix just run1.
                    directoryPathInArchive = (string.IsNullOrEmpty(directoryPathInArchive) ? "" : directoryPathInArchive + "\\") + (new DirectoryInfo(dirPath)).Name;
                    mZipFile.AddDirectory(dirPath, directoryPathInArchive);
                    mZipFile.Save();
                }
                catch (Exception exp)
                {
                    IncidentLog.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
                }
            }
            else
            {
                IncidentLog.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "Directory {0} doesn't exist", dirPath);
            }
        }

        public void AddFile(string filePath, string directoryPathInArchive = "")
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                try
                {
                    // An empty directoryPathInArchive puts the file at the archive root.
                    mZipFile.AddFile(filePath, directoryPathInArchive);
                    mZipFile.Save();
                }
                catch (Exception exp)
                {
                    IncidentLog.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
                }
            }
            else
            {
                IncidentLog.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "File {0} doesn't exist", filePath);
            }
        }

        public void AddFiles(List<string> fileList, string directoryPathInArchive = "")
        {
            if (fileList != null && fileList.Count > 0)
            {
                try
                {
                    // Empty paths and files that do not exist are skipped without a log entry. The
                    // archive is saved once after the loop, and an exception partway through stops
                    // the loop and skips that save.
                    foreach(string file in fileList)
                    {
                        if (!string.IsNullOrEmpty(file) && File.Exists(file))
                        {
                            mZipFile.AddFile(file, directoryPathInArchive);
                        }
                    }
                    mZipFile.Save();
                }
                catch (Exception exp)
                {
                    IncidentLog.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
                }
            }
            else
            {
                IncidentLog.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "File list is empty");
            }
        }

        public void AddFileFromString(string fileName, string contents, string directoryPathInArchive = "")
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    if (!string.IsNullOrEmpty(directoryPathInArchive))
                    {
                        // The prefix is joined with a backslash, matching the folder naming used
                        // by AddDirectory.
                        fileName = directoryPathInArchive + "\\" + fileName;
                    }
                    mZipFile.AddEntry(fileName, contents);
                    mZipFile.Save();
                }
                catch (Exception exp)
                {
                    IncidentLog.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
                }
            }
            else
            {
                IncidentLog.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "File name is empty");
            }
        }

        public void AddFileFromStream(string fileName, Stream stream, string directoryPathInArchive = "")
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    if (!string.IsNullOrEmpty(directoryPathInArchive))
                    {
                        fileName = directoryPathInArchive + "\\" + fileName;
                    }
                    // Save runs before this method returns, so the stream must stay open and
                    // readable for the whole call.
                    mZipFile.AddEntry(fileName, stream);
                    mZipFile.Save();
                }
                catch (Exception exp)
                {
                    IncidentLog.AddException(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
                }
            }
            else
            {
                IncidentLog.AddError(System.Reflection.MethodBase.GetCurrentMethod().Name, "File name is empty");
            }
        }

        public void Close()
        {
            Dispose(true);
        }

        bool mDisposed = false;

        protected virtual void Dispose(bool bDisposing)
        {
            // The flag turns Close followed by Dispose, or a second Close, into a no-op.
            if (!mDisposed)
            {
                if (bDisposing)
                {
                    // Dispose managed resources.
                    mZipFile.Dispose();
                }

                // Note disposing has been done.
                mDisposed = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
