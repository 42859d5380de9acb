using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// List of possible client types, which can be provided for a single published application/desktop.
    /// </summary>
    [Serializable]
    public class ClientTypes : List<string>
    {
        /// <summary>
        /// These tokens are compared with ordinal string equality, so casing and surrounding
        /// whitespace must match exactly.
        /// </summary>
        public const string Ica = "ica30";
        public const string Rdp = "rdp";
        public const string Rade = "rade";
        public const string GotoMeeting = "g2m";
        public const string Content = "content";
        /// <summary>
        /// Clienttype indicator for Rade Offline - handles the case where we might need to use a URL
        /// </summary>
        public const string RadeOffline = "radeOffline";
        /// <summary>
        /// Clienttype indicator for Rade Online - handles the case where we must use the Rade binary
        /// </summary>
        public const string RadeOnline = "radeOnline";

        public const string Android = "application/android";
        public const string iOS = "application/ios";

        /// <summary>
        /// Construct a list from an enumerator of strings.
        /// </summary>
        public ClientTypes(IEnumerable<string> types)
        {
            // A null sequence yields an empty list. The base Add is used, so duplicates in the
            // input are kept.
            if (types != null)
            {
                foreach (string s in types)
                {
                    base.Add(s);
                }
            }
        }

        /// <summary>
        /// Construct from a single string.
        /// </summary>
        public ClientTypes(string type)
        {
            // This goes through the base Add, so a null string is stored as it is.
            base.Add(type);
        }

        public ClientTypes() { }

        /// <summary>
        /// If the entry doesn't already exist, add it.
        /// </summary>
        public new void Add(string type)
        {
            // Add only keeps the first occurrence of a value. The constructors and indexer bypass
            // this check.
            if (!Contains(type))
                base.Add(type);
        }

        /// <summary>
        /// Returns the list as a comma-separated string - but with the Rade entries replaced with the special RadeOnline or RadeOffline entries
        /// </summary>
        /// <param name="supportsOffline"></param>
        /// <returns></returns>
        public string ToExtensionClientTypes(bool supportsOffline)
        {
            return ListToCommaSeperatedString(ToInstallerClientTypes(supportsOffline));
        }

        /// <summary>
        /// Returns the list with the Rade entries replaced with the special RadeOnline or RadeOffline entries
        /// </summary>
        public IList<string> ToInstallerClientTypes(bool supportOffline)
        {
            // This works on a copy, so the list itself keeps plain Rade entries. For example,
            // "ica30,rade" with offline support gives "ica30,radeOffline".
            List<string> extensionClientTypes = new List<string>(this);
            for (int i = 0; i < extensionClientTypes.Count; i++)
            {
                string clientType = extensionClientTypes[i];
                if (clientType == Rade)
                    extensionClientTypes[i] = supportOffline ? RadeOffline : RadeOnline;
            }
            return extensionClientTypes;
        }

        /// <summary>
        /// Parse the list Client Types. Expected format is:
        /// clientType[,clientType]*
        /// </summary>
        public static ClientTypes Parse(string s)
        {
            ClientTypes l = new ClientTypes();

            // A null string throws here. Empty tokens are dropped, but kept tokens are stored
            // untrimmed, so " rdp" stays distinct from "rdp".
            foreach (String token in s.Split(','))
            {
                if (!string.IsNullOrEmpty(token.Trim()))
                {
                    // This is the de-duplicating Add, so "rdp,rdp" parses to a single entry.
                    l.Add(token);
                }
            }

            return l;
        }

        private static string ListToCommaSeperatedString(IList<string> str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Count; i++)
            {
                if (i != 0)
                    sb.Append(',');
                sb.Append(str[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The list in a string representation. Format is same as provided at parse time.
        /// </summary>
        public override string ToString()
        {
            return ListToCommaSeperatedString(this);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ClientTypes);
        }

        public bool Equals(ClientTypes other)
        {
            if (other == null)
                return false;
            // Equality is order-sensitive, so {rdp,ica30} differs from {ica30,rdp}.
            if (Count != other.Count)
                return false;
            for (int i = 0; i < Count; i++)
            {
                if (this[i] != other[i])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            foreach (string clientType in this)
            {
                // The hash ORs the elements together, so it ignores order, and equal lists always
                // hash alike. Long lists tend toward values with many bits set.
                hashCode = hashCode | clientType.GetHashCode();
            }
            return hashCode;
        }
    }
}
