/*
 * Keeps a default value as a string, one per target. Turning it into any other type is left to
 * whoever reads it.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class DefaultValueAttribute : System.Attribute
    {
        public DefaultValueAttribute(string defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public string DefaultValue { get; set; }
    }
}
