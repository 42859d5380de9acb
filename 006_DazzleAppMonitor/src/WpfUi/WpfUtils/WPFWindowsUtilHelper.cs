using Dazzle.Logger;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace Dazzle.AppMonitor.WpfUi.WpfUtils
{
    public static class WPFWindowsUtilHelper
    {
        public static void ResizeToFitOnScreen(this Window window, bool positionAtScreenCenter = false)
        {
            try
            {
                // In the WPF code below, "pixels" are physical device pixels.

                PresentationSource source = PresentationSource.FromVisual(window);
                // TransformFromDevice maps device pixels to DIPs, so at 150% scaling M11 is about
                // 0.667; before the window has a presentation source the factor falls back to 1.
                double dpiScalingX = source?.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.M11 : 1;
                double dpiScalingY = source?.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.M22 : 1;

                // Stays null until the window has a position, and the primary screen is used below
                // in that case.
                Screen currentMonitor = null;
                // window.Left will return double NaN before it's displayed
                if (!double.IsNaN(window.Left))
                {
                    Tracer.UI.Trace("Choose screen in use");
                    // window.Left is measured from the left edge of the virtual desktop
                    // when we span multiple monitors (e.g. desktop composition sessions)
                    // window.Left will be a negative number. Screen.FromRectangle(...)
                    // returns the default (primary screen) when it can't find a screen
                    // that contains the window rectangle.  We always want a screen
                    // regardless of whether window.Left is negative.

                    currentMonitor = positionAtScreenCenter
                                         ? Screen.FromPoint(Cursor.Position)
                                         : Screen.FromRectangle(new Rectangle((int)window.Left, (int)window.Top, 1, 1));
                }

                // null case happens the first time, we make sure that we always
                // have a screen.
                if (currentMonitor == null)
                {
                    Tracer.UI.Trace("Choose primary screen");
                    currentMonitor = Screen.PrimaryScreen;
                }

                // Total margin in physical pixels, half of it kept on each side; a 1920 wide
                // working area leaves 1880 for the window.
                double margin = 40.0;

                // working area is the bounds less the task bar (physical device pixels)
                double screenHeight = currentMonitor.WorkingArea.Height - margin;
                double screenWidth = currentMonitor.WorkingArea.Width - margin;

                // The centring path scales by the WPF transform, while the other path divides by
                // the system DPI ratio; each yields DIPs, e.g. 1880 physical pixels at 150% become
                // about 1253.
                if (positionAtScreenCenter)
                {
                    // Setting window properties requires logical pixels measured in device independent pixels (DIPs).
                    // currentMonitor.WorkingArea returns dimensions that have not been adjusted for DPI level.
                    screenHeight *= dpiScalingX;
                    screenWidth *= dpiScalingY;
                    margin *= dpiScalingY;
                    // Left and Top are set here, before the size clamp below, so a window later
                    // shrunk in height or width keeps its centred origin.
                    PositionAtCenterOfScreen(window, currentMonitor, dpiScalingX, dpiScalingY);
                }
                else
                {
                    Tracer.UI.Trace("Screen working area ({0},{1}) {2}x{3} (physical pixels)", currentMonitor.WorkingArea.Left, currentMonitor.WorkingArea.Top, screenWidth, screenHeight);
                    double x, y;
                    try
                    {
                        // DpiX and Dpi are non-public static members read by reflection; if they
                        // are absent the GetValue call throws and the WPF transform is tried
                        // instead.
                        PropertyInfo PIx = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                        PropertyInfo PIy = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                        int Dpix = (int)PIx.GetValue(null, null);
                        int Dpiy = (int)PIy.GetValue(null, null);
                        Tracer.UI.Trace("Screen dpi {0}x{1}", Dpix, Dpiy);
                        // 96 DPI is 100% scaling, so 144 DPI gives a multiplier of 1.5.
                        x = Dpix / 96.0;
                        y = Dpiy / 96.0;
                    }
                    catch (Exception ex)
                    {
                        Tracer.UI.UninterestingError(ex, "Error trying to determine DPI multipier using system parameters. Try WPF");
                        try
                        {
                            source = PresentationSource.FromVisual(window);
                            x = source.CompositionTarget.TransformToDevice.M11;
                            y = source.CompositionTarget.TransformToDevice.M22;
                        }
                        catch (System.Exception ex2)
                        {
                            // With a factor of 1 physical sizes are used unchanged as DIPs, which
                            // only matches at 100% scaling.
                            Tracer.UI.UninterestingError(ex2, "Error trying to determine DPI multipier using WPF assume x1");
                            x = 1;
                            y = 1;
                        }
                    }

                    Tracer.UI.Trace("Pixel multiplier = {0},{1}", x, y);
                    screenHeight /= x;
                    screenWidth /= y;
                    margin /= y;
                }

                Tracer.UI.Trace("Screen working area ({0},{1}) {2}x{3} (logical pixels)", currentMonitor.WorkingArea.Left, currentMonitor.WorkingArea.Top, screenWidth, screenHeight);

                Tracer.UI.Trace("Requested Window {0},{1} {2}x{3}", window.Left, window.Top, window.Width, window.Height);

                // Height is clamped before Top so the top check works on the final height.
                if (screenHeight < window.Height)
                {
                    window.Height = screenHeight;
                    Tracer.UI.Trace("Adjust height. Window now {0},{1} {2}x{3}", window.Left, window.Top, window.Width, window.Height);
                }

                // NaN means the window has never been placed; the comparison and the assignment both
                // use the working area top converted by dpiScalingY.
                if (double.IsNaN(window.Top) || window.Top < currentMonitor.WorkingArea.Top * dpiScalingY + margin / 2)
                {
                    window.Top = currentMonitor.WorkingArea.Top * dpiScalingY + margin / 2;
                    Tracer.UI.Trace("Adjust top.    Window now {0},{1} {2}x{3}", window.Left, window.Top, window.Width, window.Height);
                }

                if (screenWidth < window.Width)
                {
                    window.Width = screenWidth;
                    Tracer.UI.Trace("Adjust width.  Window now {0},{1} {2}x{3}", window.Left, window.Top, window.Width, window.Height);
                }

                // Same rule as for Top, along the horizontal axis with dpiScalingX.
                if (double.IsNaN(window.Left) || window.Left < (currentMonitor.WorkingArea.Left * dpiScalingX) + (margin / 2))
                {
                    window.Left = currentMonitor.WorkingArea.Left * dpiScalingX + margin / 2;
                    Tracer.UI.Trace("Adjust left.   window now {0},{1} {2}x{3}", window.Left, window.Top, window.Width, window.Height);
                }

                Tracer.UI.Trace("Final window info: {0},{1} {2}x{3}", window.Left, window.Top, window.Width, window.Height);
            }
            catch (Exception e)
            {
                // Any failure is only logged, so the window keeps whatever size and position it
                // had reached.
                Tracer.UI.Error(e, "Error trying to resize window to fit on screen (ignore)");
            }
        }

        /// <summary>
        /// The working area is scaled into DIPs first, so the window width and height, already in
        /// DIPs, can be subtracted directly. A 1920 wide area at factor 0.667 gives 1280, and a 600
        /// wide window gets Left 340 plus the scaled area left edge.
        /// </summary>
        private static void PositionAtCenterOfScreen(Window window, Screen currentMonitor,
            double dpiScalingX, double dpiScalingY)
        {
            Rectangle workingArea = currentMonitor.WorkingArea;
            var screenWidth = (int)Math.Floor((workingArea.Width) * dpiScalingX);
            var screenHeight = (int)Math.Floor((workingArea.Height) * dpiScalingY);
            window.Left = ((screenWidth - window.Width) / 2) + workingArea.Left * dpiScalingX;
            window.Top = ((screenHeight - window.Height) / 2) + workingArea.Top * dpiScalingY;
        }
    }
}
