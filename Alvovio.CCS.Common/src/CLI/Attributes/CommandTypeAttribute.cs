/*
 * Tags a target with a single CommandType value. AllowMultiple is false, so a second one on the
 * same target is a compile error.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class CommandTypeAttribute : System.Attribute
    {
        public CommandTypeAttribute(CommandType type)
        {
            Type = type;
        }

        public CommandType Type { get; set; }
    }
}
