/*
 * Compiles a wildcard file pattern into an anchored regular expression, with optional
 * case-insensitive matching.
 */
using System;
using System.Text.RegularExpressions;

namespace Dazzle.BaseClassLibrary.IO
{
    [Flags]
    public enum WildcardOptions
    {
        None = 0,
        IgnoreCase = 1
    }

    /// <summary>
    /// A file-name pattern where * matches any run of characters and ? one character.
    /// </summary>
    public class WildcardPattern
    {
        private readonly Regex _regex;

        public WildcardPattern(string pattern, WildcardOptions options = WildcardOptions.None)
        {
            // Escaping first keeps every other character literal. "*.txt" escapes to \*\.txt, the
            // wildcards are then replaced, and the result is ^.*\.txt$.
            string expression = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            _regex = new Regex(expression, (options & WildcardOptions.IgnoreCase) != 0 ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        public bool IsMatch(string input)
        {
            // A null input gives false instead of an exception from the regex.
            return input != null && _regex.IsMatch(input);
        }
    }
}
