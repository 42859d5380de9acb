using System.Net;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// The parts of an HTTP request the client sets before sending it.
    /// </summary>
    public interface IHttpWebRequest
    {
        string UserAgent { get; set; }
    }

    /// <summary>
    /// IHttpWebRequest over a System.Net.HttpWebRequest.
    /// </summary>
    public class LiveHttpWebRequest : IHttpWebRequest
    {
        private LiveHttpWebRequest(HttpWebRequest request)
        {
            Request = request;
        }

        public static LiveHttpWebRequest Wrap(HttpWebRequest request)
        {
            return request == null ? null : new LiveHttpWebRequest(request);
        }

        public HttpWebRequest Request { get; private set; }

        public string UserAgent
        {
            get { return Request.UserAgent; }
            set { Request.UserAgent = value; }
        }
    }
}
