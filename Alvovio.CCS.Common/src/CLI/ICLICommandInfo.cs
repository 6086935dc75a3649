namespace Alvovio.CCS.Common.CLI
{
    using System;

    using Alvovio.CCS.Common.CLI.Attributes;
    using Alvovio.CCS.Common.Exceptions;
    using Alvovio.CCS.Common.Reflection;

    /// <summary>
    /// An interface describing information about a CLI command
    /// </summary>
    public interface ICLICommandInfo : IComparable<ICLICommandInfo>
    {
        /// <summary>
        /// Gets the ICLICommand object for the command.
        /// </summary>
        /// <returns>
        /// The ICLICommand value
        /// </returns>
        ICLICommand GetCommandObject();

        /// <summary>
        /// Gets the AssemblyQualifiedName for the command's class
        /// </summary>
        string AssemblyQualifiedName { get; }

        /// <summary>
        /// Gets the command's name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the command's type
        /// </summary>
        CommandType CommandType { get; }

        /// <summary>
        /// Gets the command's summary
        /// </summary>
        string Summary { get; }

        /// <summary>
        /// Gets the command's description
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets if the command is a command or an option
        /// </summary>
        bool IsOption { get; }

        /// <summary>
        /// Gets a collection of alternate names the command can be called by.
        /// </summary>
        string[] Aliases { get; }

        /// <summary>
        /// Gets the default value for option commands.
        /// </summary>
        string DefaultOptionValue { get; }

        /// <summary>
        /// Gets a collection of example uses
        /// </summary>
        ExampleAttribute[] Examples { get; }

        /// <summary>
        /// Gets a collection of options that are required for the command
        /// </summary>
        BaseOptionAttribute[] RequiredOptions { get; }

        /// <summary>
        /// Gets a collection of options that are options for the command
        /// </summary>
        BaseOptionAttribute[] OptionalOptions { get; }

        /// <summary>
        /// Gets the command's order.  Only relevant for options
        /// </summary>
        System.Int32 Order { get; }
    }
}
