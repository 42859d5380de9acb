// Stand-in for the native connection-lease storage library and its managed wrapper: files kept under
// <root>\<store>\<user>\<folder>\<key>, results handed back in CoTaskMem buffers as the native library does
// (a file as a UTF-16 string; a file list as an array of ANSI string pointers), metadata as a JSON file.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.Shims
{
    public interface ICLStorageNativeHelper
    {
        void CLStorageLibInit(string rootFolder);
        bool CLSaveFile(string userId, string storeId, string folder, string key, string file);
        int CLGetFile(string userId, string storeId, string folder, string key, ref IntPtr file);
        int CLGetAllFiles(string userId, string storeId, string key, ref IntPtr files);
        bool CLDeleteFile(string userId, string storeId, string folder, string key);
        bool CLDeleteFolder(string userId, string storeId, string folder);
        string ReadMetadata(string path);
        void DumpStoreMetadata(string path, string content);
    }

    public class CLStorageNativeHelper : ICLStorageNativeHelper
    {
        public static readonly CLStorageNativeHelper SingletonInstance = new CLStorageNativeHelper();

        private string root = "";

        public void CLStorageLibInit(string rootFolder)
        {
            root = rootFolder ?? "";
            Directory.CreateDirectory(root);
        }

        private string PathOf(string storeId, string userId, string folder, string key = "")
        {
            return Path.GetFullPath(Path.Combine(root, storeId, userId, folder, key));
        }

        public bool CLSaveFile(string userId, string storeId, string folder, string key, string file)
        {
            string path = PathOf(storeId, userId, folder, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file ?? "");
            return true;
        }

        public int CLGetFile(string userId, string storeId, string folder, string key, ref IntPtr file)
        {
            string path = PathOf(storeId, userId, folder, key);
            if (!File.Exists(path))
                return 0;
            string content = File.ReadAllText(path);
            file = Marshal.StringToCoTaskMemUni(content);
            return content.Length;
        }

        public int CLGetAllFiles(string userId, string storeId, string key, ref IntPtr files)
        {
            string dir = PathOf(storeId, userId, key);
            if (!Directory.Exists(dir))
                return 0;
            string[] names = Directory.GetFiles(dir).Select(Path.GetFileName).ToArray();
            if (names.Length == 0)
                return 0;
            files = Marshal.AllocCoTaskMem(IntPtr.Size * names.Length);
            for (int i = 0; i < names.Length; i++)
                Marshal.WriteIntPtr(files, i * IntPtr.Size, Marshal.StringToCoTaskMemAnsi(names[i]));
            return names.Length;
        }

        public bool CLDeleteFile(string userId, string storeId, string folder, string key)
        {
            string path = PathOf(storeId, userId, folder, key);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }

        public bool CLDeleteFolder(string userId, string storeId, string folder)
        {
            string dir = PathOf(storeId, userId, folder);
            if (!Directory.Exists(dir))
                return false;
            Directory.Delete(dir, true);
            return true;
        }

        public string ReadMetadata(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void DumpStoreMetadata(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }
    }
}
