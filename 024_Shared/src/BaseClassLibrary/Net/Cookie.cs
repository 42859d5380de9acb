using System;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// A browser cookie, as handed between the embedded browsers and the workspace browser.
    /// </summary>
    public class Cookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        public DateTime Expires { get; set; }

        public bool IsSecure { get; set; }

        public bool IsHttpOnly { get; set; }

        public bool IsSession { get; set; }

        public CookieSameSite SameSite { get; set; } = new CookieSameSite(CookieSameSite.Kind.No_Restriction);
    }

    /// <summary>
    /// The SameSite attribute of a cookie; its text form is the name of its kind.
    /// </summary>
    public class CookieSameSite
    {
        public enum Kind
        {
            No_Restriction,
            None,
            Lax,
            Strict
        }

        public CookieSameSite(Kind kind)
        {
            SameSiteKind = kind;
        }

        public Kind SameSiteKind { get; private set; }

        /// <summary>
        /// Text that names no kind gives No_Restriction.
        /// </summary>
        public static CookieSameSite FromString(string value)
        {
            Kind kind;
            return new CookieSameSite(Enum.TryParse(value, true, out kind) ? kind : Kind.No_Restriction);
        }

        public override string ToString()
        {
            return SameSiteKind.ToString();
        }
    }
}
