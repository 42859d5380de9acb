using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Obrotro.Receiver.SelfService.ConfigMgr.Communication;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Logger;
using Newtonsoft.Json;
namespace Dazzle.AppMonitor.CLSync
{
    /// <summary>
    /// Common storage.
    /// We store secrets with DPAPI encryption.
    /// The simplified code for storage is set as following:<br />
    /// store_id\user_id\filename\key
    /// where key is the actual data.
    /// </summary>
    public class CLStorageHelperShim : IFileStorage
    {
        public const string kFolderName = "keys";
        public const string kMetadata = "metadata";
        public const string kTmpFile = "TmpFile";
        private readonly ICLStorageNativeHelper clStorageNativeHelper_;

        /// <summary>
        /// In-memory metadata cache, keyed by GetStoreKey ("storeId-userId") and then by file key.
        /// It is written to disk only by DumpMetadata, so SaveMetadata and DeleteMetadata have no
        /// effect on disk until a dump.
        /// </summary>
        private Dictionary<string, Dictionary<string, GetMetadataReplyV1>> storesMetadata_ =
            new Dictionary<string, Dictionary<string, GetMetadataReplyV1>>();

        public string RootFolder { get; set; }

        /// <summary>
        /// Sample: rootFolder = C:\\Users\\User1\\AppData\\Local\\Obrotro\\Receiver StoreFront\\f1
        /// </summary>
        /// <param name="rootFolder"></param>
        public CLStorageHelperShim(string rootFolder, ICLStorageNativeHelper cLStorageNativeHelper)
        {
            // Failures are only logged. The object still exists but may be uninitialised, and each
            // later call then fails in its own catch.
            try
            {
                this.RootFolder = rootFolder;
                Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::Constructor rootFolder:" + rootFolder);
                clStorageNativeHelper_ = cLStorageNativeHelper;
                clStorageNativeHelper_.CLStorageLibInit(rootFolder);
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::Initialize CLStorageHelperShim failed");
            }
        }

        /// <summary>
        /// Save key to the common storage
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <param name="file"></param>
        /// <returns>true of false</returns>
        public bool SaveFile(string userId, string storeId, string key, string file)
        {
            bool result = false;

            try
            {
                if (!IsRelativeStoragePath(userId, storeId, key))
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::SaveFile rejected path outside storage, key:" + key);
                    return false;
                }

                if (ShouldProtectFile(key))
                {
                    file = ProtectData(file);
                }

                result = clStorageNativeHelper_.CLSaveFile(userId, storeId, ".", key, file);
                Tracer.ConnectionLeasing.Trace(String.Format("CLStorageHelperShim::SaveFile userId:{0}, storeGuid:{1}, key:{2}, result:{3}",
                    userId, storeId, key, result));
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::SaveFile failed");
            }

            return result;
        }

        /// <summary>
        /// Get key from the common storage
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <returns>the file content, or null</returns>
        public string GetFile(string userId, string storeId, string key)
        {
            try
            {
                if (!IsRelativeStoragePath(userId, storeId, key))
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::GetFile rejected path outside storage, key:" + key);
                    return null;
                }

                IntPtr file = IntPtr.Zero;
                bool protectFile = ShouldProtectFile(key);
                // The native call allocates the buffer, and this method must free it with
                // FreeCoTaskMem. If UnprotectData throws, the free is skipped.
                int fileLength = clStorageNativeHelper_.CLGetFile(userId, storeId, ".", key, ref file);
                Tracer.ConnectionLeasing.Trace(String.Format("CLStorageHelperShim::GetFile userId:{0}, storeId:{1}, key:{2}, length:{3}",
                    userId, storeId, key, fileLength));

                // This reads a UTF-16 string. A null pointer gives null, and UnprotectData would
                // then throw and the method returns null.
                var fileContent = Marshal.PtrToStringUni(file);
                if (protectFile)
                {
                    fileContent = UnprotectData(fileContent);
                }
                Marshal.FreeCoTaskMem(file);
                file = IntPtr.Zero;

                return fileContent;
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::GetFile failed");
                return null;
            }
        }

        public string[] GetAllFiles(string userId, string storeId, string key)
        {
            try
            {
                IntPtr allfilesInfo = IntPtr.Zero;
                Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::GetAllFiles userId:" + userId + ", storeId:" + storeId + ", key:" + key);
                if (!IsRelativeStoragePath(userId, storeId, key))
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::GetAllFiles rejected path outside storage");
                    return new string[] { };
                }
                int fileCount = clStorageNativeHelper_.CLGetAllFiles(userId, storeId, key, ref allfilesInfo);
                Tracer.ConnectionLeasing.Trace(String.Format("CLStorageHelperShim::GetAllFiles fileCount = {0}", fileCount));

                // A zero or negative count means no files or a failure. In both cases the array is
                // not read.
                if (fileCount < 1)
                    return new string[] { };

                IntPtr[] files = new IntPtr[fileCount];
                // The native result is an array of fileCount pointers to ANSI strings. Each one,
                // and the array itself, is freed with FreeCoTaskMem.
                Marshal.Copy(allfilesInfo, files, 0, fileCount);

                // Returns early when the only entry is the metadata file. That early return leaves
                // both the entry and the array unfreed.
                if (fileCount == 1 && Marshal.PtrToStringAnsi(files[0]) == kMetadata)
                    return new string[] { };

                List<string> fileNames = new List<string>();
                int j = 0;
                for (int i = 0; i < fileCount; i++)
                {
                    string filteredFile = Marshal.PtrToStringAnsi(files[i]);
                    // The metadata file and the temp file are internal and are never reported to
                    // the script.
                    if (filteredFile != kMetadata && filteredFile != kTmpFile)
                    {
                        fileNames.Add(filteredFile);
                        j++;
                    }
                    Marshal.FreeCoTaskMem(files[i]);
                    files[i] = IntPtr.Zero;
                }

                Marshal.FreeCoTaskMem(allfilesInfo);
                allfilesInfo = IntPtr.Zero;

                return fileNames.ToArray();
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error(ex, "CLStorageHelperShim::GetAllFiles failed");
                return new string[] { };
            }
        }

        /// <summary>
        /// Delete file from the common storage
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <returns>true of false</returns>
        public bool DeleteFile(string userId, string storeId, string key)
        {
            bool result = false;

            try
            {
                if (!IsRelativeStoragePath(userId, storeId, key))
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::DeleteFile rejected path outside storage, key:" + key);
                    return false;
                }

                result = clStorageNativeHelper_.CLDeleteFile(userId, storeId, ".", key);
                Tracer.ConnectionLeasing.Trace(String.Format("CLStorageHelperShim::DeleteFile userId:{0}, storeGuid:{1}, key:{2}, result:{3}",
                    userId, storeId, key, result));
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::DeleteFile failed");
            }

            return result;
        }

        /// <summary>
        /// Delete folder from the common storage
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <returns>true of false</returns>
        public bool DeleteFolder(string userId, string storeId, string key)
        {
            bool result = false;

            try
            {
                if (!IsRelativeStoragePath(userId, storeId, key))
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::DeleteFolder rejected path outside storage, key:" + key);
                    return false;
                }

                result = clStorageNativeHelper_.CLDeleteFolder(userId, storeId, key);
                Tracer.ConnectionLeasing.Trace(String.Format("CLStorageHelperShim::DeleteFolder userId:{0}, storeGuid:{1}, key:{2}, result:{3}",
                    userId, storeId, key, result));
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::DeleteFolder failed");
            }

            return result;
        }

        /// <summary>
        /// Gets the metadata for the key in the store id and userid. If not found, returns null.
        /// This operation does not fail.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public GetMetadataReplyV1 GetMetadata(string userId, string storeId, string key)
        {
            Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::GetMetadata userId:" + userId + ", storeId:" + storeId + ", key:" + key);

            try
            {
                var storeKey = GetStoreKey(userId, storeId);
                // The disk file is read only while this store is not cached. Once the store is
                // cached, a key that is missing in the cache returns null.
                if (!storesMetadata_.ContainsKey(storeKey))
                {
                    if (!IsRelativeStoragePath(userId, storeId))
                    {
                        Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::GetMetadata rejected path outside storage");
                        return null;
                    }
                    var content = clStorageNativeHelper_.ReadMetadata(System.IO.Path.Combine(RootFolder, storeId, userId, kMetadata));
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        storesMetadata_[storeKey] = JsonConvert.DeserializeObject<Dictionary<string, GetMetadataReplyV1>>(content);
                    }
                }

                GetMetadataReplyV1 result = null;

                if (storesMetadata_.ContainsKey(storeKey))
                {
                    var map = storesMetadata_[storeKey];
                    if (map.ContainsKey(key))
                    {
                        result = map[key];
                        Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::GetMetadata content:" + JsonConvert.SerializeObject(result));
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::GetMetadata failed");
                return null;
            }
        }

        /// <summary>
        /// Deletes the metadata for corresponding user id and store id. Also deletes the entries that is no more needed
        /// such as metadata list. If nothing left for that user and store id, delete everything.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool DeleteMetadata(string userId, string storeId, string key)
        {
            Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::DeleteMetadata userId:" + userId + ", storeId:" + storeId + ", key:" + key);

            var result = true;
            var storeKey = GetStoreKey(userId, storeId);
            var map = storesMetadata_.ContainsKey(storeKey) ? storesMetadata_[storeKey] : null;

            if (map != null && map.ContainsKey(key))
            {
                // The map object is shared with the cache, so removing the key already updates the
                // cache. An empty map stays cached, so DumpMetadata then writes it out.
                map.Remove(key);
                storesMetadata_[storeKey] = map;
            }
            else
            {
                // Returns false for an unknown store or key. The disk file is never touched.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Updates the metadata for corresponding user id and store id. It also updates the intermediate entries that is needed
        /// such as metadata list. For old entries, it doesn't delete file
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="storeId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool SaveMetadata(string userId, string storeId, string key, GetMetadataReplyV1 metadata)
        {
            Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::SaveMetadata userId:" + userId + ", storeId:" + storeId + ", key:" + key);

            var storeKey = GetStoreKey(userId, storeId);
            // Loads this store from disk into the cache if it is not cached yet.
            GetMetadata(userId, storeId, key);
            var map = new Dictionary<string, GetMetadataReplyV1>();
            if (storesMetadata_.ContainsKey(storeKey))
            {
                map = storesMetadata_[storeKey];
            }

            // The metadata is stored as given, even if it is null after deserialization.
            map[key] = metadata;
            storesMetadata_[storeKey] = map;

            return true;
        }

        public bool DumpMetadata(string userId, string storeId)
        {
            bool result = false;
            try
            {
                var storeKey = GetStoreKey(userId, storeId);
                Dictionary<string, GetMetadataReplyV1> map = storesMetadata_.ContainsKey(storeKey) ? storesMetadata_[storeKey] : null;

                // A missing map is never written. An empty map is written, so a store whose last
                // key was deleted keeps no entries on disk.
                if (map != null)
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::DumpMetadata userId:" + userId + ", storeId:" + storeId);
                    if (!IsRelativeStoragePath(userId, storeId))
                    {
                        Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::DumpMetadata rejected path outside storage");
                        return false;
                    }
                    clStorageNativeHelper_.DumpStoreMetadata(System.IO.Path.Combine(RootFolder, storeId, userId, kMetadata),
                        JsonConvert.SerializeObject(map));
                    result = true;
                }
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::DumpMetadata failed");
            }

            return result;
        }

        public bool ClearAllFiles(string storeId, string userId)
        {
            bool result = false;

            try
            {
                if (!IsRelativeStoragePath(userId, storeId))
                {
                    Tracer.ConnectionLeasing.Trace("CLStorageHelperShim::ClearAllFiles rejected path outside storage");
                    return false;
                }

                // This passes an empty user and "." as the folder, so the store's whole folder is
                // removed for every user. Only this user's metadata cache entry is dropped
                // afterwards.
                result = clStorageNativeHelper_.CLDeleteFolder("", storeId, ".");
                if (result)
                {
                    var storeKey = GetStoreKey(userId, storeId);
                    // remove store key from metadata dictionary also
                    if (storesMetadata_.ContainsKey(storeKey))
                    {
                        // The result becomes the outcome of the cache removal. If the folder
                        // delete succeeded but no cache entry existed, the result stays true.
                        result = storesMetadata_.Remove(storeKey);
                    }
                }
                Tracer.ConnectionLeasing.Trace(String.Format("CLStorageHelperShim::ClearAllFiles storeGuid:{0}, result:{1}",
                    storeId, result));
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLStorageHelperShim::ClearAllFiles failed");
            }

            return result;
        }

        string GetStoreKey(string userId, string storeId)
        {
            return storeId + "-" + userId;
        }

        /// <summary>
        /// Rejects any rooted segment, and any segment made only of two or more dots once trailing
        /// spaces are trimmed ("..", "... "). This keeps the native path inside the store folder.
        /// Null or empty segments are skipped, so the call returns true for them.
        /// </summary>
        private static bool IsRelativeStoragePath(params string[] paths)
        {
            char[] separators =
                new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            foreach (var path in paths)
            {
                if (string.IsNullOrEmpty(path)) continue;
                if (System.IO.Path.IsPathRooted(path)) return false;
                foreach (var part in path.Split(separators))
                {
                    var name = part.TrimEnd(' ');
                    // A single "." is allowed because callers pass "." as the folder argument.
                    // Trailing spaces are trimmed because Windows drops them, so ".. " would
                    // resolve as "..".
                    if (name.Length > 1 && name.All(c => c == '.')) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first non-empty segment, but only when the path has at least two. For
        /// example, "keys\abc" gives "keys", while "keys" and "keys\" give "". A bare folder name
        /// therefore never counts as protected.
        /// </summary>
        public string GetTopLevelFolder(string path)
        {
            char[] separators =
                new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            if (path.IndexOfAny(separators) == -1)
                return "";


            string[] parts = path.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length <= 1) return "";

            return parts[0];
        }

        /// <summary>
        /// Some files need to be protected for non-admin user. given the path, determine
        /// if the file needs protection
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool ShouldProtectFile(string path)
        {
            return this.IsPublicKey(path);
        }

        /// <summary>
        /// Public keys are the keys in the public folder.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsPublicKey(string path)
        {
            // Only files directly or deeply under a "keys" top folder (any case) are
            // DPAPI-encrypted. Other files are stored as plain text.
            return String.Equals(this.GetTopLevelFolder(path), CLStorageHelperShim.kFolderName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The content is encoded as ASCII, so non-ASCII characters become '?' before encryption.
        /// The result is Base64 so it can pass through the string-based native API. Encryption is
        /// bound to the current Windows user, and another user cannot decrypt it.
        /// </summary>
        public virtual string ProtectData(string content)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.ASCII.GetBytes(content),
                null, DataProtectionScope.CurrentUser));
        }

        public virtual string UnprotectData(string content)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(content), null,
                DataProtectionScope.CurrentUser);
            return Encoding.ASCII.GetString(data);
        }


    }
}
