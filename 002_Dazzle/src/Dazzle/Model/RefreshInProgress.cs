namespace Dazzle.Model
{
    /// <summary>
    /// Whether a refresh is running.
    /// </summary>
    public enum RefreshInProgress
    {
        NotRefreshing,
        InProgress,
        NetworkFirstPostProvisioning
    }
}
