// Stands in for the ZTNA and EPA plug-ins' native state calls: neither plug-in is installed here.
namespace Win32
{
    public static class NativeMethods
    {
        public static bool IsZtnaIdleOrNotInstalled()
        {
            return true;
        }

        public static bool IsEpaIdleOrNotInstalled()
        {
            return true;
        }
    }
}
