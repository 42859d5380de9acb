using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi.Windows.EditFarms
{
    /// <summary>
    /// A store as the Accounts dialog and the store configuration see it: a copy of a configured
    /// store's settings (SourceProvider set), or the settings of a store still to be added.
    /// </summary>
    public class ConfigUiStore
    {
        public ConfigUiStore(string storeName)
        {
            StoreName = storeName;
            Enabled = true;
        }

        public ConfigUiStore(IProvider provider)
        {
            SourceProvider = provider;
            Id = provider.ID;
            StoreName = provider.FriendlyName;
            Description = provider.Description;
            ConfigUrl = provider.ConfigURL;
            Enabled = provider.Enabled;
            EnabledByAdmin = provider.EnabledByAdmin;
            EnabledUserOverride = provider.EnabledUserOverride;
            ServiceRecordID = provider.ServiceRecordId;
            IsCloudAccount = provider.IsCloudAccount() == true;
            IsSubStoreOf = provider.IsSubProviderOf;
        }

        public IProvider SourceProvider { get; set; }
        public string Id { get; set; }
        public string StoreName { get; set; }
        public string Description { get; set; }
        public string ConfigUrl { get; set; }
        public bool Enabled { get; set; }
        public bool EnabledByAdmin { get; set; }
        public bool? EnabledUserOverride { get; set; }
        public string ServiceRecordID { get; set; }
        public bool IsCloudAccount { get; set; }
        public bool IsPrimary { get; set; }
        public string IsSubStoreOf { get; set; }
        public bool isCustomPortal { get; set; }
    }
}
