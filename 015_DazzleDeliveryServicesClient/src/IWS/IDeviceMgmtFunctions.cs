namespace Dazzle.DeliveryServicesClient.IWS
{
    /// <summary>
    /// Device id file operations, kept behind an interface so callers share a single
    /// implementation.
    /// </summary>
    public interface IDeviceMgmtFunctions
    {
        // this function writes to the device id file, then does all the book-keeping to update the
        // the telemetry DLL. (instead of duplicating that code all over the place).
        string WriteToDeviceIdFile(string value);

        // try to see if the device-id file is created.
        // return the contents from the file if it is.
        string fetchDeviceIdIfPresent();
    }
}
