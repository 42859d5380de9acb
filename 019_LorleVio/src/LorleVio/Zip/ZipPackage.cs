/*
 * Implements the archive contract on System.IO.Packaging, storing each entry as a package part.
 * The package is opened in the constructor with the caller's FileMode, and every Add method does
 * nothing once IsOpen is false. Adding a name that already exists deletes the old part first, so
 * the last write wins. Files and directory trees are read through FileStreams and copied into
 * parts with GalretiaUtils.CopyStream. Close closes the package, and the finalizer calls Close as
 * a fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace LorleVio.Zip
{
    public class ZipPackage : IGalretiaZip
    {
        private readonly object lockObj = new object();

        private FileMode zipMode;
        private Package zipPackage;
        private bool IsOpen;

        public string FilePath
        {
            get;
            private set;
        }

        public ZipPackage(string zipFilePath, FileMode packageMode)
        {
            FilePath = zipFilePath;
            zipMode = packageMode;

            zipPackage = Package.Open(zipFilePath, packageMode);
            IsOpen = true;
        }

        ~ZipPackage()
        {
            // Close can run more than once because IsOpen guards the package close.
            // The package's streams may already be finalized here, so errors are not rethrown.
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        public void AddFileFromString(string fileName, string contents, string relativeDir = "")
        {
            if (IsOpen)
            {
                // The part path is built relative to the package root. For example, fileName a.txt
                // with relativeDir logs gives .\logs\a.txt before CreatePartUri turns it into a
                // part URI.
                string inArchivePath = ".\\" + (string.IsNullOrEmpty(relativeDir) ? "" : relativeDir + "\\") + fileName;
                Uri uri = PackUriHelper.CreatePartUri(new Uri(inArchivePath, UriKind.Relative));

                // Checking, deleting and recreating the part under lockObj keeps two concurrent
                // calls of this method from both creating the same part.
                lock (lockObj)
                {
                    if (zipPackage.PartExists(uri))
                    {
                        zipPackage.DeletePart(uri);
                    }

                    PackagePart part = zipPackage.CreatePart(uri, "", CompressionOption.Normal);
                    // Disposing the writer flushes the text into the part stream.
                    using (StreamWriter writer = new StreamWriter(part.GetStream()))
                    {
                        writer.Write(contents);
                    }
                }
            }
        }

        public void AddFileFromStream(string fileName, Stream inStream, string relativeDir = "")
        {
            if (IsOpen)
            {
                string inArchivePath = ".\\" + (string.IsNullOrEmpty(relativeDir) ? "" : relativeDir + "\\") + fileName;
                Uri uri = PackUriHelper.CreatePartUri(new Uri(inArchivePath, UriKind.Relative));

                if (zipPackage.PartExists(uri))
                {
                    zipPackage.DeletePart(uri);
                }

                PackagePart part = zipPackage.CreatePart(uri, "", CompressionOption.Normal);
                // CopyStream rewinds inStream and copies all of it, so a stream passed here has to
                // be seekable.
                using (Stream writer = part.GetStream())
                {
                    GalretiaUtils.CopyStream(inStream, writer);
                }
            }
        }

        public void AddFile(string filePath, string relativeDir = "")
        {
            if (IsOpen && File.Exists(filePath))
            {
                string zipFIleName = Path.GetFileName(filePath);

                // FileShare.ReadWrite lets a file that another handle holds open for writing still
                // be read.
                using (FileStream fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    AddFileFromStream(zipFIleName, fstream, relativeDir);
                }
            }
        }

        public void AddFiles(List<string> fileList, string directoryPathInArchive = "")
        {
            if (fileList != null && fileList.Count > 0 && IsOpen)
            {
                foreach (string file in fileList)
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        AddFile(file, directoryPathInArchive);
                    }
                }
            }
        }

        public void AddDirectory(string dirPath, string relativeDir = "")
        {
            if (IsOpen && Directory.Exists(dirPath))
            {
                // Each directory's own name extends the in-archive path: C:\data\run1 goes to
                // run1, and its subfolder sub goes to run1\sub.
                relativeDir = (string.IsNullOrEmpty(relativeDir) ? "" : relativeDir + "\\") + (new DirectoryInfo(dirPath)).Name;

                // Subdirectories are recursed into before this level's files are added.
                string[] dirs = Directory.GetDirectories(dirPath);
                foreach (string dir in dirs)
                {
                    AddDirectory(dir, relativeDir);
                }

                string[] files = Directory.GetFiles(dirPath);
                foreach (string file in files)
                {
                    AddFile(file, relativeDir);
                }
            }
        }

        public void Close()
        {
            if (IsOpen)
                zipPackage.Close();

            // After this, every Add method returns without doing anything.
            IsOpen = false;
        }
    }
}
