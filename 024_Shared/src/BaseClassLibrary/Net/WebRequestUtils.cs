/*
 * Flattens a header collection into "Name: value" lines, one per value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Dazzle.BaseClassLibrary.Net
{
    public static class WebRequestUtils
    {
        /// <summary>
        /// One "Name: value" line per header value.
        /// </summary>
        public static IEnumerable<string> WebHeaderCollectionToStringArray(WebHeaderCollection headers)
        {
            if (headers == null)
            {
                return new string[0];
            }
            // A header with the values a and b gives two lines: "Set-Cookie: a" and "Set-Cookie:
            // b". A null collection gives no lines.
            return headers.AllKeys.SelectMany(name => (headers.GetValues(name) ?? new string[0]).Select(value => name + ": " + value)).ToArray();
        }
    }
}
