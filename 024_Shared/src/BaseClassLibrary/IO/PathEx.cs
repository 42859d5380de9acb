using System;
using System.Collections.Generic;

namespace Dazzle.BaseClassLibrary.IO
{
    public static class PathEx
    {
        /// <summary>
        /// Resolves "." and ".." segments of a path and joins it with backslashes; ".." above the
        /// start of the path is dropped.
        /// </summary>
        public static string Canonicalize(string path)
        {
            var parts = new List<string>();
            foreach (string part in path.Split(new[] { '\\', '/' }))
            {
                if (part == "..")
                {
                    if (parts.Count > 0 && parts[parts.Count - 1] != "")
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (part != "." && !(part == "" && parts.Count > 0))
                {
                    parts.Add(part);
                }
            }
            return string.Join("\\", parts);
        }
    }
}
