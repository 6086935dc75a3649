/*
 * Marks an item with a command-info type and creates one instance of that type the first time Info
 * is read. That instance is cached and returned on later reads.
 */
using System;
using System.Reflection;

namespace Alvovio.CCS.Common.CLI.Attributes
{
    public class CommandInfoAttribute : System.Attribute
    {
        private Type _CommandInfoType;
        private ICLICommandInfo _Info;

        public CommandInfoAttribute(Type commandInfo)
        {
            _CommandInfoType = commandInfo;
        }

        public ICLICommandInfo Info
        {
            get
            {
                // While the created value is null, each read tries again. The type name is looked
                // up ignoring case.
                if (_Info == null)
                {
                    // instantiate the command info type from the assembly that defines it
                    _Info = (ICLICommandInfo)_CommandInfoType.Assembly.CreateInstance(_CommandInfoType.FullName, true);
                }
                return _Info;
            }
        }
    }
}
