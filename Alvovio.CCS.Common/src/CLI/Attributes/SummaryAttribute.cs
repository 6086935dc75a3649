/*
 * Carries summary text that can be set only through the constructor.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    public class SummaryAttribute : System.Attribute
    {
        public SummaryAttribute(string summary)
        {
            Summary = summary;
        }
        public string Summary { get; private set; }
    }
}
