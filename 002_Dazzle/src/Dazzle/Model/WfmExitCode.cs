namespace Dazzle.Model
{
    /// <summary>
    /// Result codes of an SSO answer (STFMessage.ErrCode).
    /// </summary>
    public static class WfmExitCode
    {
        public const int SUCCESS = 0;
        public const int ERROR = 1;
        public const int SHAREFILEUNKNOWNFAIL = 2;
    }
}
