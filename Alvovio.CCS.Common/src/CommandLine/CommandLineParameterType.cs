/*
 * Parameter flags: Optional is zero, so Required | MultiValue gives 3.
 */
using System;

namespace Alvovio.CCS.Common.CommandLine
{
    [Flags]
    public enum CommandLineParameterType
    {
        Optional = 0,
        Required = 1,
        MultiValue = 2,
    }
}
