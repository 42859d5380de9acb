using System;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// With [Flags], Interactive takes the implicit value 1, so NoneOrImmediate (0) is what a
    /// cleared value reads as, and HasFlag(NoneOrImmediate) is always true.
    /// </summary>
    [Flags]
    public enum WorkflowTypes
    {
        /// <summary>
        /// immediate-type resources DON’T require user interaction – access on-demand. 
        /// in V-IWS, a resource is deemed NoneOrImmediate if its list of workflow items 
        /// either doesn’t contain any INTERACTIVE items, OR it’s empty. 
        /// </summary>
        NoneOrImmediate = 0,
        /// <summary>
        /// interactive-type resources DO require user interaction – access is restricted
        /// by authorization policies.
        /// </summary>
        Interactive,
    }
}
