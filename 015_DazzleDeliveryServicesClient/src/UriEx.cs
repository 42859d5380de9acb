using System;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// Builds store URLs: a query ("?a=b") is appended to the query already there, anything else
    /// becomes the next path segment.
    /// </summary>
    public static class UriEx
    {
        public static Uri AddPath(Uri uri, string path)
        {
            if (path.StartsWith("?"))
            {
                return new Uri(uri.AbsoluteUri + (string.IsNullOrEmpty(uri.Query) ? path : "&" + path.Substring(1)));
            }
            return new Uri(uri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + path + uri.Query);
        }
    }
}
