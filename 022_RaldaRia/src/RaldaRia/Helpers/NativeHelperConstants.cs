namespace RaldaRia.Helpers
{
    /// <summary>
    /// Return codes of the native updater helper's calls.
    /// </summary>
    public static class NativeHelperConstants
    {
        public const int RETURN_SUCCESS = 0;
        public const int RETURN_FAILURE = 1;
    }
}
