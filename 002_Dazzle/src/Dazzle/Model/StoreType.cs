namespace Dazzle.Model
{
    /// <summary>
    /// What kind of store a provider is.
    /// </summary>
    public enum StoreType
    {
        Unknown,
        Visible,
        Hidden,
        Native,
        Placeholder,
        Web,
        WebStore,
        StoreFrontMode,
        DeliveryServicesCurrent,
        AuthmanControlled,
        StoreControlledByAuthmanAndDdcs,
        CEIP,
        X1
    }
}
