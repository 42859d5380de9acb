using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace BrandingHelperUI
{
    /// <summary>
    /// Indexes of the branded images.
    /// </summary>
    public enum ImageIndex
    {
        BRANDED_ICON = 5
    }

    /// <summary>
    /// Brands the windows of the client: its icon and its taskbar identity. The icon is the
    /// branded icon kept in this assembly, sized on request.
    /// </summary>
    public sealed class BrandingHelperUI
    {
        public const int GALRIZO_CoreBrandingIcon = (int)ImageIndex.BRANDED_ICON;

        private const string IconResource = "BrandingHelperUI.Resources.BrandedIcon.ico";

        private static BrandingHelperUI _instance;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

        private BrandingHelperUI()
        {
        }

        public static BrandingHelperUI GetBrandingHelperUI()
        {
            if (_instance == null)
            {
                _instance = new BrandingHelperUI();
            }
            return _instance;
        }

        /// <summary>
        /// Loads the native branding library, as BrandingHelper does.
        /// </summary>
        public bool Init(string path)
        {
            return BrandingHelper.BrandingHelper.GetBrandingHelper().Init(path);
        }

        /// <summary>
        /// The image at the index, width by height; null for an index that has no image.
        /// </summary>
        public Icon GetImage(int index, int width, int height)
        {
            if (index != (int)ImageIndex.BRANDED_ICON)
            {
                return null;
            }
            using (var stream = typeof(BrandingHelperUI).Assembly.GetManifestResourceStream(IconResource))
            using (var icon = new Icon(stream))
            using (var bitmap = new Bitmap(icon.ToBitmap(), width, height))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }

        /// <summary>
        /// Gives the windows of this process the program's name as their taskbar identity, so
        /// they are pinned and grouped as one program.
        /// </summary>
        public void UpdatePinProperty(IntPtr hwnd, string processName)
        {
            try
            {
                SetCurrentProcessExplicitAppUserModelID(processName);
            }
            catch (Exception)
            {
                // No shell to tell: nothing to group.
            }
        }

        /// <summary>
        /// Sets the branded icon on the form when setIcon, and its taskbar identity when setPin.
        /// </summary>
        public static void ApplyBranding(System.Windows.Forms.Form form, bool setIcon, bool setPin)
        {
            BrandingHelperUI helper = GetBrandingHelperUI();
            if (setIcon)
            {
                form.Icon = helper.GetImage(GALRIZO_CoreBrandingIcon, 32, 32);
            }
            if (setPin)
            {
                helper.UpdatePinProperty(form.Handle, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            }
        }

        /// <summary>
        /// The same for a WPF window.
        /// </summary>
        public static void ApplyBranding(System.Windows.Window window, bool setIcon, bool setPin)
        {
            BrandingHelperUI helper = GetBrandingHelperUI();
            if (setIcon)
            {
                using (Icon icon = helper.GetImage(GALRIZO_CoreBrandingIcon, 32, 32))
                {
                    window.Icon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            if (setPin)
            {
                helper.UpdatePinProperty(new WindowInteropHelper(window).Handle, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            }
        }
    }
}
