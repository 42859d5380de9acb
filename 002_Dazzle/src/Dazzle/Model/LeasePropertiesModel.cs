/*
 * Shapes the lease-properties reply: LeasePropertiesResponseModel holds a LeasePropertiesModel
 * under properties. Member names are lower-case to match the JSON names, so renaming one breaks
 * that match. Unset numbers stay 0 and unset flags stay false.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// A store's connection-lease settings (JSON names as the server sends them).
    /// </summary>
    public class LeasePropertiesModel
    {
        public bool alwaysBypassAuthForCachedResources { get; set; }
        public bool bypassAuthForCachedResources { get; set; }
        public bool resourceLeasingEnabled { get; set; }
        public bool deleteResourceLeasesOnLogOff { get; set; }
        public int resourceLeaseValidityPeriodInDays { get; set; }
        public bool telemetryHeadlessLaunchEnabled { get; set; }
        public int telemetryLaunchShadowDelayMins { get; set; }
        public int telemetryLaunchMinTimeIntervalMins { get; set; }
    }

    public class LeasePropertiesResponseModel
    {
        public LeasePropertiesModel properties { get; set; }
    }
}
