namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// possible values for the web client's "prelogoff" argument.
    /// </summary>
    public enum AllowLogon
    {
        // no logon (interactive or silent) is allowed.
        None = 0,

        // silent logon is allowed in notification scenarios in V-IWS, 
        // PRE-LOGOFF sequence for App and Desktop Resources happens when session is terminated.
        Silent,    

        // interactive logon is allowed in notification scenarios in V-IWS, 
        // PRE-LOGOFF sequence for App and Desktop Resources happens when a session is terminated.
        Interactive,
    }
}
