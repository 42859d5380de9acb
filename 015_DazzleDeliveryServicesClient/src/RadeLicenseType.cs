/*
 * License kinds a Rade resource can carry; None is zero and the default.
 */
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    public enum RadeLicenseType
    {
        None,
        Online,
        Offline,
        OnlineStreaming,
        OfflineStreaming,
    }
}
