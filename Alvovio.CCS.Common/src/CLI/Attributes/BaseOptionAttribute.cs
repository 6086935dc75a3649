/*
 * Abstract base for option attributes. It holds the option name, a value hint, a description and
 * any example strings. The required and optional option attributes pass all four constructor
 * arguments straight through to it. AllowMultiple lets one target carry several option
 * declarations.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract class BaseOptionAttribute : System.Attribute
    {
        string _Option;
        string _ValueHint;
        string _Description;
        ICollection<string> _Examples;

        /// <summary>
        /// Trailing arguments become the examples. With none the list is empty, not null.
        /// </summary>
        public BaseOptionAttribute(string option, string valueHint, string description, params string[] args)
        {
            _Option = option;
            _ValueHint = valueHint;
            _Description = description;
            // The params array is copied into a new list, so adding to Examples leaves the
            // caller's array untouched.
            _Examples = new List<string>(args);
        }
        public string Option
        {
            get
            {
                return _Option;
            }
            set
            {
                _Option = value;
            }
        }
        public string ValueHint
        {
            get
            {
                return _ValueHint;
            }
            set
            {
                _ValueHint = value;
            }
        }
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        public ICollection<string> Examples
        {
            get
            {
                return _Examples;
            }
            set
            {
                _Examples = value;
            }
        }
    }
}
