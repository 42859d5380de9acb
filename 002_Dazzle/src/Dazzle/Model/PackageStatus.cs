namespace Dazzle.Model
{
    /// <summary>
    /// State of a resource's install package.
    /// </summary>
    public enum PackageStatus
    {
        NotInstalled,
        NeedsSync,
        Installed
    }
}
