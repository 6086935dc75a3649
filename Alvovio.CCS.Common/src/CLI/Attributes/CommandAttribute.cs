/*
 * Names a command by string. Without AttributeUsage the defaults apply: any target, inherited, and
 * at most one per target.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    public class CommandAttribute : System.Attribute
    {
        private string _Command;
        public CommandAttribute(string command)
        {
            _Command = command;
        }
        public string Command
        {
            get
            {
                return _Command;
            }
            set
            {
                _Command = value;
            }
        }
    }
}
