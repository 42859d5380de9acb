/*
 * Serializable data holder with public fields for an inactivity log-off request; it has no
 * behavior.
 */
using System;

namespace Dazzle.DeliveryServicesClient
{
    [Serializable()]
    public class InactivityLogOffArgs
    {
        public bool PromptUser;
        public string CallbackId;
        public string ConfigURL;
        public bool ExplicitLogoff;

    }
}
