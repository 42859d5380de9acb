using System.Linq;
using Dazzle.BaseClassLibrary.Registry;

namespace Dazzle.Install
{
    /// <summary>
    /// The handlers a file type had before our prog ids took it over, newest first, kept in the
    /// Windows MRU-list form (values a-z and an "MRUList" order string) under the type's key.
    /// </summary>
    public class BackupFtaList
    {
        private const string STR_MRUList = "MRUList";
        private readonly string registryPath;
        private readonly MostRecentlyUsedList list;

        public BackupFtaList(string ftaRegistryPath)
        {
            registryPath = ftaRegistryPath + @"\DazzleBackup";
            list = new MostRecentlyUsedList();
            using (IRegistryKey key = Env.Registry.CurrentUser.OpenSubKey(registryPath))
            {
                if (key != null)
                {
                    string order = (key.GetValue(STR_MRUList) as string) ?? "";
                    list = new MostRecentlyUsedList(order, order.ToDictionary(c => c, c => (key.GetValue(c.ToString()) as string) ?? ""));
                }
            }
        }

        public void Push(string progId)
        {
            list.Push(progId);
        }

        public void Remove(string progId)
        {
            list.Remove(progId);
        }

        public string Pop()
        {
            return list.Pop();
        }

        public void Clear()
        {
            while (list.Count > 0)
                list.Pop();
        }

        /// <summary>
        /// An empty list removes the backup key.
        /// </summary>
        public void Save()
        {
            Env.Registry.CurrentUser.DeleteSubKey(registryPath, false);
            if (list.Count == 0)
                return;
            using (IRegistryKey key = Env.Registry.CurrentUser.CreateSubKey(registryPath))
            {
                foreach (var item in list.Items)
                    key.SetValue(item.Key.ToString(), item.Value);
                key.SetValue(STR_MRUList, new string(list.Order.ToArray()));
            }
        }
    }
}
