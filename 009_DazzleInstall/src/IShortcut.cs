namespace Dazzle.Install
{
    /// <summary>
    /// A shortcut file: where it is and what it starts.
    /// </summary>
    public interface IShortcut
    {
        string Location { get; }

        string TargetPath { get; }

        string Arguments { get; }

        string IconLocation { get; }
    }
}
