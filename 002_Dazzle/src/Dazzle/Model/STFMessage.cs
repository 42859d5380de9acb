namespace Dazzle.Model
{
    /// <summary>
    /// Reply to a file-sharing client over the SSO pipe.
    /// </summary>
    public class STFMessage
    {
        public int ErrCode { get; set; }
        public string ErrMsg { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string Address { get; set; }
        public string SecondaryToken { get; set; }
        public string ShareFileData { get; set; }
    }

    /// <summary>
    /// Reply to a browser client over the SSO pipe (sent as JSON).
    /// </summary>
    public class CBMessage
    {
        public int ErrCode { get; set; }
        public string ErrMsg { get; set; }
        public string NgsCookie { get; set; }
    }
}
