namespace Dazzle.Logger
{
    /// <summary>
    /// The kind of a trace line. A tracing configuration enables kinds per module.
    /// </summary>
    public enum TraceKind
    {
        Trace,
        Info,
        AdvInfo,
        Information,
        Data,
        Insanity,
        Detailed,
        Verbose,
        Error,
        AdvError,
        CBO,
        Misc,
        Event,
        ProcessStep,
        Note,
        DynamicDefault,
        Perf,
        LaunchUser,
        Enter,
        Flow,
        Blocking,
        Minor
    }
}
