namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// enumeration describing the possible image types communicated over V-IWS
    /// </summary>
    public enum RawImageFormat
    {
        /// <summary>
        /// Members are numbered from 0 in this order, so Png is the default value.
        /// </summary>
        Png,
        Gif,
        Jpg,
        Bmp,
        Tiff,   
    }
}
