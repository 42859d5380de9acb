using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Obrotro.Grid12E.UI
{
    /// <summary>
    /// The fonts of the client's dialogs: the dialog font of the desktop at the size asked for.
    /// </summary>
    public static class FontProvider
    {
        public static Font GetTitleFont(float size)
        {
            return new Font(SystemFonts.MessageBoxFont.FontFamily, size, FontStyle.Regular);
        }

        public static Font GetTextFont(float size)
        {
            return new Font(SystemFonts.MessageBoxFont.FontFamily, size, FontStyle.Regular);
        }

        /// <summary>
        /// A label that draws its text with the rendering hint it is given.
        /// </summary>
        public class AntiAliasLabel : Label
        {
            public TextRenderingHint TextRenderingHint { get; set; } = TextRenderingHint.AntiAlias;

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.TextRenderingHint = TextRenderingHint;
                base.OnPaint(e);
            }
        }
    }
}
