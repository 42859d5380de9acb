namespace Dazzle.AppMonitor.CLSync
{
    /// <summary>
    /// The lease sync engine's file and metadata store (CLStorageHelperShim).
    /// </summary>
    public interface IFileStorage
    {
        bool SaveFile(string userId, string storeId, string key, string file);
        string GetFile(string userId, string storeId, string key);
        string[] GetAllFiles(string userId, string storeId, string key);
        bool DeleteFile(string userId, string storeId, string key);
        bool DeleteFolder(string userId, string storeId, string key);
        GetMetadataReplyV1 GetMetadata(string userId, string storeId, string key);
        bool DeleteMetadata(string userId, string storeId, string key);
        bool SaveMetadata(string userId, string storeId, string key, GetMetadataReplyV1 metadata);
        bool DumpMetadata(string userId, string storeId);
        bool ClearAllFiles(string storeId, string userId);
    }

    /// <summary>
    /// The lease sync controller that hosts the sync engine's page.
    /// </summary>
    public interface ICLSyncController
    {
    }
}
