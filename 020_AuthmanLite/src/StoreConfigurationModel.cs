/*
 * Plain settings holder for a store: token service URL, oidcConfiguration, authDomain, acrValues
 * and promptLoginEnabled.
 */
namespace AuthmanLite
{
    public class StoreConfigurationModel
    {
        public string tokenServiceURL { get; set; }
        public string oidcConfiguration { get; set; }
        public string authDomain { get; set; }
        public string acrValues { get; set; }
        public bool promptLoginEnabled { get; set; }
    }
}
