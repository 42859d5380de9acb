using System;

namespace Dazzle.BaseClassLibrary.Utility
{
    public static class UrlHandler
    {
        /// <summary>
        /// The URL without its query and fragment, which may carry tokens, for writing to logs.
        /// </summary>
        public static string GetUrlForLogs(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return url;
            }
            return uri.GetLeftPart(UriPartial.Path);
        }
    }
}
