using System.Net;

namespace Dazzle.BaseClassLibrary.Net
{
    public static class HttpHeaderExtensions
    {
        /// <summary>
        /// The header's name as sent, e.g. "Content-Type".
        /// </summary>
        public static string ToHttpString(this HttpResponseHeader header)
        {
            var headers = new WebHeaderCollection();
            headers.Add(header, string.Empty);
            return headers.AllKeys[0];
        }
    }
}
