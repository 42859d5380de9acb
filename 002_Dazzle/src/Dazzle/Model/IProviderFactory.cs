using Microsoft.Win32;

namespace Dazzle.Model
{
    /// <summary>
    /// Makes providers of one kind: from a store key, or new from what the user entered.
    /// </summary>
    public interface IProviderFactory
    {
        /// <summary>
        /// The provider the key describes, or null when the key is not of this factory's kind.
        /// </summary>
        IProvider Load(IGlobalState state, RegistryKey key);

        IProvider Create(IGlobalState state, RegistryKey parentKey, string name, string configURL, string fromAdmin,
            bool isCloudAccount = false, bool isCustomPortal = false, bool isDiscoveredByEmail = false, string sourceAddress = "");

        bool ValidateURLFormat(string configURL);

        ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualUrl, bool useNetwork);
    }
}
