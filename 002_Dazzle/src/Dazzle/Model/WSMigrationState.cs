namespace Dazzle.Model
{
    /// <summary>
    /// State of a store's migration to a workspace URL.
    /// </summary>
    public enum WSMigrationState
    {
        QueryRequired,
        NotStarted,
        Active,
        Success
    }
}
