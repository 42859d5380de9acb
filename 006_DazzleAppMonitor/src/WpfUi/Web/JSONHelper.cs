/*
 * Builds JSON text by joining strings for the web page, and holds the status values passed to it.
 * JS emits a value, quoted or raw, optionally after a quoted name; JV, JA and JO wrap JS or
 * JEncode for booleans, arrays and objects. Names and values are inserted as given, with no
 * escaping, so nested parts must already be encoded.
 */
using System.Collections.Generic;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// Values returned by CloudWebControl and stored in the provider's online status.
    /// </summary>
    public static class StatusStrings
    {
        public static string Success = "success";
        public static string Pending = "pending";
        public static string Failure = "failure";
        public static string Cancelled = "cancelled";
        public static string Error = "error";
        public static string cloudOnlineStatus = "online";
        public static string cloudOfflineStatus = "cloud-offline";
    }

    public class JSONHelper
    {
        public static string JS(string name, string value, bool quote = true)
        {
            // quote is false for raw values such as the true and false that JV passes.
            string encodedValue = quote ? "\"" + value + "\"" : value;

            if (name != null)
            {
                return "\"" + name + "\":" + encodedValue;
            }

            return encodedValue;
        }

        public static string JV(string name, bool value)
        {
            return JS(name, value ? "true" : "false", false);
        }

        public static string JA(string name, IList<string> encodedContent)
        {
            return JEncode(name, encodedContent, '[', ']');
        }

        public static string JO(string name, params string[] encodedFields)
        {
            return JEncode(name, encodedFields, '{', '}');
        }

        /// <summary>
        /// Null entries are skipped and commas go only between written ones: JO("a", "\"x\":1",
        /// null, "\"y\":2") gives "a":{"x":1,"y":2}; null contents give "{}" or "[]".
        /// </summary>
        public static string JEncode(string name, IList<string> contents, char open, char close)
        {
            string result;

            if (name != null)
            {
                result = "\"" + name + "\":";
            }
            else
            {
                result = "";
            }

            result += open;

            if (contents != null)
            {
                bool anyWritten = false;
                for (int i = 0; i < contents.Count; i++)
                {
                    if (contents[i] == null)
                    {
                        continue;
                    }

                    if (anyWritten)
                    {
                        result += ",";
                    }

                    result += contents[i];
                    anyWritten = true;
                }
            }

            return result + close;
        }
    }
}
