/*
 * Lists process DPI awareness levels, from unaware (0) to per-monitor aware (2).
 */
using RaldaRia.Helpers;
using RaldaRia.SilentAutoUpdate;

namespace RaldaRia
{
    public enum _Process_DPI_Awareness
    {
        Process_DPI_Unaware = 0,
        Process_System_DPI_Aware = 1,
        Process_Per_Monitor_DPI_Aware = 2
    }
}
