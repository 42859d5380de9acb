using System;
using System.Collections.Generic;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Helper to enumerate a one or more bit flag set.
    /// </summary>
    public static class DetailsEx
    {
        /// <summary>
        /// Yields every defined enum value that is non-zero and fully contained in details.
        /// Combined values such as AllIcons are included when all their bits are present.
        /// </summary>
        public static IEnumerable<Details> Flags(this Details details)
        {
            foreach (Details d in Enum.GetValues(typeof(Details)))
                if (d != 0 && ((details | d) == details))
                    yield return d;
        }
    }
}
