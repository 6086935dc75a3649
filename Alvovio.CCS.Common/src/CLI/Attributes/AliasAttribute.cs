/*
 * Marks any target with an alternative name. AllowMultiple lets one target carry several aliases,
 * one per attribute.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class AliasAttribute : System.Attribute
    {
        public AliasAttribute(string alias)
        {
            Alias = alias;
        }
        public string Alias { get; set; }
    }
}
