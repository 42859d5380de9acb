/*
 * Shared string constants; const values are compiled into each caller that uses them.
 */
namespace Dazzle.DeliveryServicesClient
{
    public static class ResourceConstants
    {
        public const string RecordLaunchUrlTag = "recordlaunch";
    }
}
