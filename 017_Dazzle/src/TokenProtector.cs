/*
 * Stores token text encrypted on disk, one .dat file per unique ID under the local application
 * data folder. Save encrypts with entropy built from the store config URL and a fixed GUID, and
 * Retrieve decrypts with the same entropy. For a given ID, both calls must therefore pass the same
 * URL. File writes and reads run inside a GateKeeper with a shared name. Both methods trace errors
 * rather than throw them.
 */
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.IO;
using Dazzle.Logger;
using System;
using System.IO;

namespace Dazzle
{
    public class TokenProtector : ITokenProtector
    {
        private readonly static Guid guid = new Guid("{3CC3B741-1170-44e7-A7FE-494079330325}");
        private ICryptography cryptography;

        public TokenProtector(ICryptography cryptography)
        {
            this.cryptography = cryptography;
        }

        /// <summary>
        /// The path depends only on UniqueID, so a given ID always maps to the same file.
        /// </summary>
        public string GetFilePath(string UniqueID)
        {
            
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "SelfService", UniqueID + ".dat");
        }

        public void Save(string StoreConfigURL, string UniqueID, string TokenData)
        {
            FileStream fileStream = null;
            try
            {
                string filePath = GetFilePath(UniqueID);
                // Encrypt returns Base64 text, which is decoded to raw bytes because the file
                // stores bytes.
                byte[] data = Convert.FromBase64String(cryptography.Encrypt(TokenData, cryptography.GenerateEntropy(StoreConfigURL, guid.ToString())));
                // Creates the folder on first save and does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                var fileExists = File.Exists(filePath);
                if (fileExists == false)
                    fileStream = File.Create(filePath);

                if (data != null)
                {
                    using (new GateKeeper("CtxTokenFileProtectorMutex"))
                    {
                        // An existing file is reopened with truncation, so shorter new data leaves
                        // no old bytes behind.
                        if (fileExists == true)
                            fileStream = new FileStream(filePath, FileMode.Truncate);

                        if (fileStream.CanWrite)
                            fileStream.Write(data, 0, data.Length);
                    }
                }

                if (fileStream != null)
                    fileStream.Close();
            }
            catch (Exception ex)
            {
                if (fileStream != null)
                    fileStream.Close();

                Tracer.DServices.Error("Token save error : Exception {0}", ex.Message);
            }
        }

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked; it stops when the buffer is
        /// full or the stream ends, and returns the count read.
        /// </summary>
        private int ReadBytes(FileStream stream, byte[] buffer)
        {
            int offset = 0;
            do
            {
                int bytesToRead = buffer.Length - offset;
                int numBytesRead = stream.Read(buffer, offset, bytesToRead);
                if (numBytesRead == 0)
                    break;
                offset += numBytesRead;
            } while (offset != buffer.Length);
            return offset;
        }

        public string Retrieve(string StoreConfigURL, string UniqueID)
        {
            string p_PrivateData = string.Empty;
            string filePath = GetFilePath(UniqueID);
            // A missing file returns empty, which CASHelper treats as a token that needs
            // refreshing.
            if (!File.Exists(filePath))
            {
                Tracer.DServices.Trace("Token Retrieve error : .dat file doesnt exist. returning . . . ");
                return "";
            }
            FileStream fileStream = null;
            try
            {
                using (new GateKeeper("CtxTokenFileProtectorMutex"))
                {
                    fileStream = new FileStream(filePath, FileMode.Open);
                    byte[] encryptedData = new byte[fileStream.Length];
                    if (fileStream.CanRead)
                        ReadBytes(fileStream, encryptedData);
                    else
                        throw new IOException("Retrieve failed : Could not read the token file stream.");

                    // An empty file yields an empty string without calling Decrypt.
                    if (encryptedData.Length != 0)
                        p_PrivateData = cryptography.Decrypt(Convert.ToBase64String(encryptedData), cryptography.GenerateEntropy(StoreConfigURL, guid.ToString()));
                }

                fileStream.Close();
            }
            catch (Exception ex)
            {
                if (fileStream != null)
                    fileStream.Close();

                Tracer.DServices.Error("Token Retrieve : Exception {0}", ex.Message);
                // Read or decrypt failures also return empty, so callers cannot tell them apart
                // from a missing file.
                return String.Empty;
            }
            return p_PrivateData;
        }
    }
}
