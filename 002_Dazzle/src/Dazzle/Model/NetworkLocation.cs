namespace Dazzle.Model
{
    /// <summary>
    /// Where the machine is on the network, as a store sees it.
    /// </summary>
    public enum NetworkLocation
    {
        UNKNOWN,
        LOCAL,
        HOMEBASE,
        WAN,
        REMOTE,
        UNMANAGED
    }
}
