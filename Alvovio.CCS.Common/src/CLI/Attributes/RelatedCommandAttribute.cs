/*
 * Names another command, by string, that is related to the target. AllowMultiple allows several
 * references per target, and they are inherited.
 */
using System;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class RelatedCommandAttribute : System.Attribute
    {
        private string _Command;
        public RelatedCommandAttribute(string command)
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
