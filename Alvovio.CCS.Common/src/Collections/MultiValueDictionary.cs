/*
 * Maps string keys to lists of strings. StringList converts implicitly to and from string and
 * string[], so a single value can be assigned and read as a plain string.
 */
using System.Collections.Generic;

namespace Alvovio.CCS.Common.Collections
{
    public class MultiValueDictionary : Dictionary<string, StringList>
    {
    }

    public class StringList : List<string>
    {
        public StringList()
            : base()
        {
        }

        public StringList(string value)
            : base()
        {
            this.Add(value);
        }

        public StringList(string[] values)
            : base()
        {
            foreach (string value in values)
            {
                this.Add(value);
            }
        }

        /// <summary>
        /// Reading a list as a string gives only its first element: {"a","b"} becomes "a", an empty
        /// list becomes an empty string, and a null list throws.
        /// </summary>
        public static implicit operator string(StringList list)
        {
            if (list.Count == 0)
            {
                return string.Empty;
            }

            return list[0];
        }

        public static implicit operator StringList(string value)
        {
            return new StringList(value);
        }

        public static implicit operator StringList(string[] values)
        {
            return new StringList(values);
        }
    }
}
