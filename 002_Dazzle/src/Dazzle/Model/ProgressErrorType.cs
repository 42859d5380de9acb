namespace Dazzle.Model
{
    /// <summary>
    /// Kind of failure of a resource job.
    /// </summary>
    public enum ProgressErrorType
    {
        UNKNOWN_ERROR,
        Temporary,
        Permanent
    }
}
