using System;
using System.Drawing;

namespace Dazzle.BaseClassLibrary.DeviceProperties
{
    public static class DeviceHelper
    {
        /// <summary>
        /// The screen's scaling: its horizontal DPI over the 96 DPI of 100 %.
        /// </summary>
        public static double GetScreenScalingFactor()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return g.DpiX / 96.0;
            }
        }
    }
}
