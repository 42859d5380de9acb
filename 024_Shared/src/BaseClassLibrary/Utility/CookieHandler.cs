using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.BaseClassLibrary.Utility
{
    public static class CookieHandler
    {
        public const string NgsCookiePrefix = "NGS";

        /// <summary>
        /// The "name=value" of the first Set-Cookie header whose cookie name starts with NGS, or
        /// null. Headers are "Name: value" lines.
        /// </summary>
        public static string ExtractNgsCookie(IEnumerable<string> headers)
        {
            foreach (string header in headers ?? Enumerable.Empty<string>())
            {
                int colon = header.IndexOf(':');
                if (colon > 0 && header.Substring(0, colon).Trim().Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase))
                {
                    string cookie = header.Substring(colon + 1).Split(';')[0].Trim();
                    if (cookie.StartsWith(NgsCookiePrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return cookie;
                    }
                }
            }
            return null;
        }
    }
}
