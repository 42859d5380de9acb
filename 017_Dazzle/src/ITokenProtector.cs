/*
 * Contract for saving, reading and locating encrypted token data by ID.
 */
namespace Dazzle
{
    public interface ITokenProtector
    {
        string Retrieve(string StoreConfigURL, string UniqueID);
        void Save(string StoreConfigURL, string UniqueID, string TokenData);
        string GetFilePath(string UniqueID);
    }
}
