using System;

namespace Settings
{
    /// <summary>
    /// Defines the set of  generic APIs for settings
    /// </summary>
    public interface IGalretiaSettingsStub
    {
        /// <summary>
        /// Can be called in case we want to open some newer settings file in the custom path.
        /// The first call to an instance call Init.
        /// Any call after it just ignores the call
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool Init(String path = "");

        // ------------------- Boolean entries  ------------------------

        /// <summary>
        /// Gets the typed boolean value from the setting, incase the entry is not present return false
        /// This writes a default value of the entry retrieved on the system if settings access was
        /// written and does not exist
        /// </summary>
        /// <param name="category">Category in settings file </param>
        /// <param name="path">Specific sub path in settings file </param>
        /// <param name="name">The entry to be fetched in settings </param>
        /// <returns>Default or existing value</returns>
        ValueTuple<int, bool> GetBoolean(UInt32 category, String path, String name);

        /// <summary>
        /// Setters take a storage selector as well as a category, while getters take only category,
        /// so the storage a read comes from is not chosen by the caller.
        /// </summary>
        Int32 SetBoolean(UInt32 storage, UInt32 category, String path, String name, Boolean value);

        /// <summary>
        /// Int32 results are status codes, matching the first item of the tuples returned by the
        /// getters.
        /// </summary>
        Int32 RemoveBoolean(UInt32 storage, UInt32 category, String path, String name);

        /// <summary>
        /// Removes the entries(including sub tree) corresponding to passed app-id in the url field
        /// </summary>
        /// <param name="storage">User or local</param>
        /// <param name="url">App-id to be passed</param>
        /// <returns></returns>
        Int32 RemoveBlocks(UInt32 storage, String url);
        
        // ------------------------ Sub paths ----------------------
        /// <summary>
        /// Gets the number of sub path
        /// </summary>
        /// <param name="category"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        ValueTuple<int, Int32> GetSubPathCount(UInt32 category, String path);

        /// <summary>
        /// Input index is the actual key name required to be fetched
        /// </summary>
        /// <param name="category"></param>
        /// <param name="path"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        ValueTuple<int, String> GetSubPath(UInt32 category, String path, Int32 index);

        // --------------- Truncated key and value from global strings ------------------------
        /// <summary>
        /// Get the string associated with the name and path inside settings
        /// </summary>
        /// <param name="category">Category name </param>
        /// <param name="path">Path in category </param>
        /// <param name="name">Name key in settings </param>
        /// <returns></returns>
        ValueTuple<int, String> GetString(UInt32 category, String path, String name);

        /// <summary>
        /// Get the string with the name and path from the one storage readFromGpo names
        /// </summary>
        (int err, String value) GetString(UInt32 firstFlagMask, String path, String name, UInt32 readFromGpo);

        /// <summary>
        /// Sets a string in settings with the given path and name
        /// </summary>
        /// <param name="category"></param>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Int32 SetString(UInt32 storage, UInt32 category, String path, String name, String value);

        /// <summary>
        /// Sets a numeric value in settings with the given path and name
        /// </summary>
        /// <param name="category"></param>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Int32 SetNumeric(UInt32 storage, UInt32 category, String path, String name, Int32 value);
        // ---------------------------------------------------------

        /// <summary>
        /// Resets the corresponding storage, called if we want to uninstall and
        /// clean up the user settings stored
        /// </summary>
        /// <param name="storage"></param>
        /// <returns></returns>
        Int32 ResetStorage(UInt32 storage);

        /// <summary>
        /// Like the other getters, the first tuple item is a status code and the second is the
        /// value.
        /// </summary>
        ValueTuple<int, String> GetPathMapping(UInt32 storage, UInt32 category);

        /// <summary>
        /// Reports whether the given category and path may be accessed; the first tuple item is
        /// again a status code.
        /// </summary>
        ValueTuple<int, Boolean> GetPermission(UInt32 category, String path);
    }
}
