namespace Dazzle.Model
{
    /// <summary>
    /// How far a store's configuration has got. NotConfigured is the default of an unparsable stored value.
    /// </summary>
    public enum StoreConfigurationStatus
    {
        NotConfigured,
        Pending,
        Initiated,
        InProgress,
        Success,
        Complete,
        NonLaunchable,
        LaunchOscBulkConfigEvaluated,
        LaunchOscAccountFullyConfigured
    }
}
