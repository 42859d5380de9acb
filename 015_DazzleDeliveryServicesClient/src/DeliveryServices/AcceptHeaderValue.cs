/*
 * Builds the text of an HTTP Accept header from ContentType values and compares headers by that
 * text. The public constructors and the implicit conversion go through ConvertTypesToString; the
 * copy constructor and Anything reuse a ready string through the private constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AcceptHeaderValue
    {
        private readonly string value;

        public static AcceptHeaderValue Anything = new AcceptHeaderValue("*/*");

        public AcceptHeaderValue(params ContentType[] types)
        {
            // For (Png, Jpg) this stores "image/png, image/jpeg"; no types, or a null array, store
            // the empty string.
            this.value = ConvertTypesToString(types);
        }

        public AcceptHeaderValue(IEnumerable<ContentType> types) :this(types.ToArray())
        {
            
        }

        private AcceptHeaderValue(string value)
        {
            this.value = value;
        }

        public AcceptHeaderValue(AcceptHeaderValue copy)
            : this(copy.value)
        {
        }

        public override string ToString()
        {
            return value;
        }

        public static implicit operator AcceptHeaderValue(ContentType contentType)
        {
            return new AcceptHeaderValue(contentType);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AcceptHeaderValue);
        }

        public bool Equals(AcceptHeaderValue other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares the stored header text, so two values built from the same types in the same
            // order are equal.
            return Equals(other.value, value);
        }

        public override int GetHashCode()
        {
            if (value != null)
            {
                return value.GetHashCode();
            }
            return 0;
        }

        private static string ConvertTypesToString(IEnumerable<ContentType> types)
        {
            if (types != null)
            {
                // ContentType defines no equality operators, so these checks drop the None and
                // Unknown instances by reference; both hold null text and would otherwise appear
                // as "<no type>".
                var stringTypes = types
                    .Where(t => t != null)
                    .Where(t => t != ContentType.None)
                    .Where(t => t != ContentType.Unknown)
                    .Select(t => t.ToString());
                return string.Join(", ", stringTypes.ToArray());
            }

            return "";
        }
    }
}
