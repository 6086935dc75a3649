/*
 * Holds descriptive text that is set only through the constructor, since Description has no
 * setter. Default attribute usage rules apply.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    public class DescriptionAttribute : System.Attribute
    {
        public DescriptionAttribute(string description)
        {
            _Description = description;
        }
        private string _Description;
        public string Description
        {
            get
            {
                return _Description;
            }
        }
    }
}
