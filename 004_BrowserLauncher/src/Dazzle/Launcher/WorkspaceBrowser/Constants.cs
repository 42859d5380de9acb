/*
 * Fixed string names used by the launcher: the messaging-host pipe name and the enterprise
 * browser's name.
 */
namespace Dazzle.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Constants used by launcher.
    /// </summary>
    internal static class Constants
    { 
        public const string MessagingHostPipeName       = "Ctx-NMH-77D05AFD-4E48-4B77-A681-861374026AC9";
        public const string ObrotroWorkspaceBrowser      = "ObrotroEnterpriseBrowser";
    }
}
