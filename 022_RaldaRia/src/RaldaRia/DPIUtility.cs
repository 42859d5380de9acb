using System.Drawing;
using System.Windows.Forms;

namespace RaldaRia
{
    /// <summary>
    /// Tracks in preDpi the DPI the controls are currently laid out for. Every Scale_ method maps
    /// from preDpi to the new DPI, so the caller must set preDpi to the new value only after
    /// scaling every control, or the next change scales from the wrong base.
    /// </summary>
    public class DPIUtility
    {
        // WM_NCCREATE is sent prior to WM_CREATE.
        public static readonly int WM_NCCREATE = 0x0081;
        // Sent to a window when the effective dots per inch (dpi) for the window has changed.        
        public static readonly int WM_DPICHANGED = 0x02E0;

        [System.Runtime.InteropServices.DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(_Process_DPI_Awareness value);

        /// <summary>
        /// This method is used to EnableNonClientDpiScaling based on the input window handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool EnableNonClientDpiScaling(System.IntPtr hWnd);

        /// <summary>
        /// This property is used to store the DPI value, to keep track if DPI value is Change or not.
        /// </summary>
        public int preDpi { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DPIUtility()
        {
        }

        public int GetDPIValue()
        {

            // If reading DpiX throws, preDpi keeps 96 (100% scaling), though the exception still
            // propagates.
            preDpi = 96;

            // A Graphics for the zero window handle reads the screen DPI. It holds a device
            // context, hence the dispose in finally.
            Graphics graphics = Graphics.FromHwnd(System.IntPtr.Zero);

            try
            {
                preDpi = (int)graphics.DpiX;
            }
            finally
            {
                graphics.Dispose();
            }
            return preDpi;
        }

        /// <summary>
        /// This method is used to Scale the Non Client Area.
        /// </summary>
        public bool Scale_NonClientArea(System.IntPtr hWnd)
        {
            // The version test short-circuits, so EnableNonClientDpiScaling is never called unless
            // Major is 10.
            return System.Environment.OSVersion.Version.Major == 10 && EnableNonClientDpiScaling(hWnd);
        }

        /// <summary>
        /// This method is used to scale the button element based on the new DPI value.
        /// </summary>
        /// <param name="entity">Button element</param>
        /// <param name="newDpi">New DPI value</param>
        public void Scale_Button(ref Button entity, int newDpi)
        {
            // Font ratio is a float so sizes keep fractions. Positions use integer math,
            // multiplying before dividing: from 96 to 144 DPI, X 50 becomes 50*144/96 = 75.
            // Truncation can accumulate over repeated changes.
            float fontSizeRatio = (float)newDpi / preDpi;

            entity.Location = new Point(entity.Location.X * newDpi / preDpi, entity.Location.Y * newDpi / preDpi);
            entity.Size = new Size(entity.Width * newDpi / preDpi, entity.Height * newDpi / preDpi);
            // The font is always replaced with regular Segoe UI Symbol, whatever family or style
            // the control had before.
            entity.Font = new Font("Segoe UI Symbol", entity.Font.Size * fontSizeRatio, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        }

        /// <summary>
        /// This method is used to scale the label element based on the new DPI value.
        /// </summary>
        /// <param name="entity">Label element</param>
        /// <param name="newDpi">New DPI value</param>
        public void Scale_Label(ref Label entity, int newDpi)
        {
            float fontSizeRatio = (float)newDpi / preDpi;

            entity.Location = new Point(entity.Location.X * newDpi / preDpi, entity.Location.Y * newDpi / preDpi);
            entity.Size = new Size(entity.Width * newDpi / preDpi, entity.Height * newDpi / preDpi);
            entity.Font = new Font("Segoe UI Symbol", entity.Font.Size * fontSizeRatio, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        }


        /// <summary>
        /// This method is used to scale the picture box element based on the new DPI value.
        /// </summary>
        /// <param name="pictureBox">Picture box element</param>
        /// <param name="dialogObject">Form where picture is placed</param>
        /// <param name="newDpi">New DPI value</param>
        public void Scale_PictureBox(ref PictureBox pictureBox, Form dialogObject, int newDpi)
        {
            // Only position and size are scaled here. The icon is fetched again at the new size
            // instead of stretching the old bitmap.
            pictureBox.Location = new Point(pictureBox.Location.X * newDpi / preDpi, pictureBox.Location.Y * newDpi / preDpi);
            pictureBox.Size = new Size(pictureBox.Width * newDpi / preDpi, pictureBox.Height * newDpi / preDpi);
            SetPicture(ref pictureBox, dialogObject, newDpi);
        }

        /// <summary>
        /// This method is used to Set the Picture in Picture Box.
        /// </summary>
        /// <param name="pictureBox">Picture box element</param>
        /// <param name="dialogObject">Form where picture is placed</param>
        /// <param name="newDpi">New DPI value</param>
        public void SetPicture(ref PictureBox pictureBox, Form dialogObject, int newDpi)
        {
            // Fetch the Obrotro Icon with new DPI Value
            BrandingHelperUI.BrandingHelperUI handle = BrandingHelperUI.BrandingHelperUI.GetBrandingHelperUI();
            handle.Init("");
            // Icon size is scaled from 32 against a fixed 96, not preDpi: at 144 DPI it requests
            // 48x48. A null icon leaves both the picture and the form icon unchanged.
            Icon icon = handle.GetImage(5, 32 * newDpi / 96, 32 * newDpi / 96);
            if (icon != null)
            {
                pictureBox.Image = icon.ToBitmap();
                dialogObject.Icon = icon;
            }

        }

        /// <summary>
        /// This method is used to scale the ProgressBar element based on the new DPI value.
        /// </summary>
        /// <param name="newDpi">New DPI value</param>
        public void Scale_ProgressBar(ref ProgressBar progressBar, int newDpi)
        {
            progressBar.Location = new Point(progressBar.Location.X * newDpi / preDpi, progressBar.Location.Y * newDpi / preDpi);
            progressBar.Size = new Size(progressBar.Width * newDpi / preDpi, progressBar.Height * newDpi / preDpi);
        }


        /// <summary>
        /// This method is used to scale the TextBox element based on the new DPI value.
        /// </summary>
        /// <param name="entity">TextBox element</param>
        /// <param name="newDpi">New DPI value</param>
        public void Scale_TextBox(ref TextBox entity, int newDpi)
        {
            float fontSizeRatio = (float)newDpi / preDpi;

            entity.Location = new Point(entity.Location.X * newDpi / preDpi, entity.Location.Y * newDpi / preDpi);
            entity.Size = new Size(entity.Width * newDpi / preDpi, entity.Height * newDpi / preDpi);
            entity.Font = new Font("Segoe UI Symbol", entity.Font.Size * fontSizeRatio, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        }

    }
}
