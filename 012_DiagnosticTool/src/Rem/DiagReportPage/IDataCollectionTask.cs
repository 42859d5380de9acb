namespace Rem.DiagReportPage
{
    internal enum DataCollectionStatus
    {
        NOT_STARTED,
        IN_PROGRESS,
        COMPLETED,
        FAILED,
        EXCLUDED,
        NOT_FOUND
    }

    /// <summary>
    /// A step of the diagnostics collection: its name, state and output (file or folder).
    /// </summary>
    internal interface IDataCollectionTask
    {
        string Name { get; }
        DataCollectionStatus Status { get; }
        string FilePath { get; }
    }
}
