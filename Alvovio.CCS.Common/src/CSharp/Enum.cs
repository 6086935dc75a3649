using System;
using System.Collections.Generic;

namespace Alvovio.CCS.Common.CSharp {
    /// <summary>
    /// Typed wrappers over System.Enum. T must be an enum type, otherwise the System.Enum calls
    /// throw.
    /// </summary>
    public static class Enum<T> {
        /// <summary>
        /// Parses the supplied enum and string values to find an associated enum value (case sensitive).
        /// </summary>
        public static T Parse(string value) {
            return Parse(value, false);
        }

        /// <summary>
        /// Parses the supplied enum and string values to find an associated enum value.
        /// </summary>
        public static T Parse(string value, bool ignoreCase) {
            return (T)System.Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>
        /// Parses the supplied enum and string values to find an associated enum value (case sensitive).
        /// </summary>
        public static T Parse(string value, T defaultValue) {
            return Parse(value, defaultValue, false);
        }

        /// <summary>
        /// Parses the supplied enum and string values to find an associated enum value.
        /// </summary>
        public static T Parse(string value, T defaultValue, bool ignoreCase) {
            try {
                return Parse(value, ignoreCase);
            } catch (Exception) {
                return defaultValue;
            }
        }

        /// <summary>
        /// Lists all possible values for this enum.
        /// </summary>
        public static IList<T> GetValues() {
            IList<T> values = new List<T>();
            foreach (object val in System.Enum.GetValues(typeof(T))) {
                values.Add((T)val);
            }
            return values;
        }

        /// <summary>
        /// Determines if the specified flag is set.
        /// </summary>
        public static bool IsFlagSet(T enumeration, T flag) {
            // Convert.ToInt32 throws OverflowException for values outside the int range, such as
            // large long-based flags.
            if (!typeof(T).IsEnum)
                throw new InvalidOperationException("Parameter type must be an enumeration");

            int enumValue = Convert.ToInt32(enumeration);
            int testValue = Convert.ToInt32(flag);

            // True only when every bit of flag is set. A zero flag is always reported as set.
            return (enumValue & testValue) == testValue;
        }
    }
}
