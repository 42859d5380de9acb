using System.Windows.Forms;

namespace Obrotro.WinFormsControls
{
    /// <summary>
    /// Accessibility state of the desktop.
    /// </summary>
    public static class Accessibility
    {
        public static bool IsHighContrastModeOn
        {
            get { return SystemInformation.HighContrast; }
        }
    }
}
