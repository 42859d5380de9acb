using System;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Used to mark objects (currently just DIS resources) with some sort of order.
    /// This lets us repeatedly insert new marks without ever having to redo all the
    /// markers. And we can insert forever without having to worry about a maximum
    /// limit.
    /// </summary>
    public class OrderMarker : IComparable<OrderMarker>, IComparable
    {
        const char zerochar = '0';
        const char oneChar = '1';
        /// <summary>
        /// These are static, so SetHighChar changes the alphabet range for every marker in the
        /// process.
        /// </summary>
        static char highChar;
        static char midChar;

        /// <summary>
        /// The characters are in ascending ordinal order, so CompareTo's char comparison matches
        /// their position in Symbols.
        /// </summary>
        const string Symbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private readonly string _value;

        static OrderMarker()
        {
            ResetSetHighChar();
        }

        /// <summary>
        /// Used to artificially make the range really small. Only used for testing.
        /// </summary>
        /// <param name="c"></param>
        public static void SetHighChar(char c)
        {
            highChar = c;
            int ix = Symbols.IndexOf(c);
            // midChar is half of highChar's index. With 'z' at index 61, that gives index 30,
            // which is 'U'.
            midChar = Symbols[ix / 2];
        }

        public static OrderMarker Infinity
        {
            // '|' sorts after every symbol in ordinal order, so this marker compares greater than
            // any generated one.
            get { return new OrderMarker("|"); }
        }

        public static void ResetSetHighChar()
        {
            SetHighChar('z');
        }

        static char NextChar(char c)
        {
            // This throws past the last symbol. GenNext guards it by appending instead once
            // highChar is reached.
            return Symbols[Symbols.IndexOf(c) + 1];
        }

        /// <summary>
        /// Return the middle of two chars. The middle of 'a' and 'd' is 'c'. The
        /// middle of 'A' and 'b' is 'O'. The middle of 'A' and 'C' is 'B'.
        /// </summary>
        static char MidChar(char c1, char c2)
        {
            int ix1 = Symbols.IndexOf(c1);
            int ix2 = Symbols.IndexOf(c2);
            // The midpoint rounds up. For '0' and '2' (indexes 0 and 2), (2+1)/2+0 = 1, which
            // gives '1'.
            int ix3 = (ix2-ix1 + 1)/2 + ix1;
            return Symbols[ix3];
        }

        static string GenNext(string order)
        {
            int ix = order.Length - 1;
            char lastchar = order[ix];
            // For example, "5" becomes "6", and "z" becomes "z1". Appending keeps the result
            // greater than the input.
            if (lastchar != highChar)
            {
                return order.Substring(0, ix) + NextChar(lastchar);
            }
            else
            {
                // append '1'
                return order + oneChar;
            }
        }

        /// <summary>
        /// Generate a string between o1 and o2 but not o1 or o2 themselves.
        /// </summary>
        static string Between(string o1, string o2)
        {
            int l1 = o1.Length;
            int l2 = o2.Length;
            string after = "";
            // Equal inputs give back the input itself, not a strictly-between value.
            if (o1 == o2)
                return o1;
            for (int i = 0; ; i++)
            {
                char c1;
                char c2;
                if (i < l1)
                {
                    c1 = o1[i];
                }
                else
                {
                    // Past the end of o1, it is padded with '0'. after records the padding so that
                    // it can be copied into the result.
                    c1 = zerochar;
                    after += zerochar;
                }
                if (i < l2)
                {
                    c2 = o2[i];
                }
                else
                {
                    c2 = zerochar;
                }
                if (c1 != c2)
                {
                    char middle = MidChar(c1, c2);
                    // Rounding up can land on c2 at o2's last char, which would produce o2 itself.
                    // In that case it searches deeper positions of o1 for a char below highChar.
                    if (middle == c2 && i==l2-1)
                    {
                        // Special case - at the end of string 2. If we were also at the end
                        // of string 1, we'd use our special algorithm. Otherwise we need
                        // to replicate that algorithm.
                        i++;
                        for (;;)
                        {
                            if (i < l1)
                            {
                                c1 = o1[i];
                            }
                            else
                            {
                                c1 = zerochar;
                            }
                            if (c1 != highChar)
                            {
                                // Got a d+1.

                                if (i < l1)
                                {
                                    return o1.Substring(0, i) + MidChar(c1, highChar);
                                }
                                else if (i == l1)
                                {
                                    return  o1 + midChar;
                                }
                                else
                                {
                                    return o1 + after + midChar;
                                }
                            }
                            i++;
                        }
                    }
                    if (i < l1)
                    {
                        // This assumes o1 < o2. Reversed arguments are not checked.
                        return o1.Substring(0, i) + middle;
                    }
                    else if (i == l1)
                    {
                        return o1 + middle;
                    }
                    else
                    {
                        return o1 + after + middle;
                    }
                }
            }
        }

        public OrderMarker(string value)
        {
            _value = value ;
        }

        public string Text
        {
            get { return _value; }
        }

        public override string ToString()
        {
            return _value;
        }

        public int CompareTo(OrderMarker other)
        {
            // Comparing against null returns 0, so null looks equal to any marker.
            if (other == null) return 0;
            string s1 = _value;
            string s2 = other._value;
            int i = 0;
            for (; ; ++i)
            {
                if (s1.Length == i)
                {
                    if (s2.Length == i)
                        return 0;
                    // A prefix sorts before its extensions, so "5" comes before "51".
                    return -1;
                }
                if (s2.Length == i)
                {
                    return 1;
                }
                int res = s1[i].CompareTo(s2[i]);
                if (res != 0)
                    return res;
            }
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as OrderMarker);
        }

        public static OrderMarker Zero
        {
            get { return new OrderMarker(zerochar + ""); }
        }

        public OrderMarker Next
        {
            get { return new OrderMarker(GenNext(_value)); }
        }

        /// <summary>
        /// Generate a marker somewhere between a and b, e.g. sorted order of strings between markers a and b.
        /// </summary>
        /// <returns></returns>
        public static OrderMarker Between(OrderMarker a, OrderMarker b)
        {
            return new OrderMarker(Between(a._value,b._value));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OrderMarker);
        }

        public bool Equals(OrderMarker other)
        {
            return other != null && _value == other._value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }
}
