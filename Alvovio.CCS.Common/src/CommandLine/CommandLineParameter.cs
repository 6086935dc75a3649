/*
 * Holds one command-line parameter: its type flags, name, default and a list of values. Value
 * reads the first value or falls back to the default. The MultiValue flag in Type decides whether
 * assigning Value appends or replaces.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.CCS.Common.CommandLine
{
    public class CommandLineParameter
    {
        CommandLineParameterType _Type;
        string _Name;
        string _DefaultValue;
        List<string> _Values;
        
        public CommandLineParameter(CommandLineParameterType type, string name, string defaultValue, string value)
        {
            _Type = type;
            _Name = name;
            _DefaultValue = defaultValue;
            // Type is assigned first because the Value setter reads it. A null value leaves the
            // list empty, so Value returns defaultValue.
            Value = value;
        }

        public bool HasValue { get { return (Values.Count > 0); } }

        public CommandLineParameterType Type { get { return _Type; } set { _Type = value; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string DefaultValue { get { return _DefaultValue; } set { _DefaultValue = value; } }

        public List<string> Values
        {
            get
            {
                // Created on first read, so Values is never null and HasValue can rely on it.
                if (_Values == null) {
                    _Values = new List<string>();
                }

                return _Values;
            }
        }

        /// <summary>
        /// Throws NullReferenceException when the parameter itself is null.
        /// </summary>
        public static implicit operator string(CommandLineParameter str) { return str.Value; }

        public string this[int index]
        {
            // An index at or past Values.Count throws instead of falling back to the default.
            get { return Values[index]; }
            set { Values[index] = value; }
        }

        /// <summary>
        /// Returns the first value, or DefaultValue if there are none. The setter replaces all
        /// values unless MultiValue is set, and a null value adds nothing.
        /// </summary>
        public string Value
        {
            get
            {
                if (HasValue)
                    return Values[0];

                return DefaultValue;
            }

            set
            {
                if (!EnumValueHas(this.Type, CommandLineParameterType.MultiValue)) {
                    Values.Clear();
                }
                if (value != null)
                {
                    Values.Add(value);
                }
            }
        }

        /// <summary>
        /// True only when every bit of valueToTest is set in value, so Optional combined with
        /// MultiValue tests true for MultiValue.
        /// </summary>
        internal static bool EnumValueHas(CommandLineParameterType value, CommandLineParameterType valueToTest) { return (value & valueToTest) == valueToTest; }
    }
}
