namespace Dazzle.AppMonitor.WpfUi.UserControls
{
    /// <summary>
    /// The unit a download's size is shown in.
    /// </summary>
    public enum SizeUnit
    {
        Bytes,
        KB,
        MB,
        GB
    }
}
