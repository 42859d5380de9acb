namespace Dazzle.Model
{
    /// <summary>
    /// Result of a lease call-home: the status name and the response body.
    /// </summary>
    public class CallHomeResponseState
    {
        public string ResponseStatus { get; set; }
        public byte[] ResponseBytes { get; set; }

        public bool IsSuccessfulResponse()
        {
            return ResponseStatus == "Success";
        }
    }
}
