/*
 * Offline modes for a Rade resource; None is zero and the default.
 */
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    public enum RadeOfflineMode
    {
        None,
        Immediate,
        Launch,
    }
}
