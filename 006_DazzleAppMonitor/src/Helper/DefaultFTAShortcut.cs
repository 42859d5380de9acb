namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// The program default file-type associations run: this program, which then asks whether
    /// to open the file with the store's app.
    /// </summary>
    internal static class DefaultFTAShortcut
    {
        public static string DefaultFTAHelperProgram
        {
            get { return Config.AppPickerProg; }
        }
    }
}
