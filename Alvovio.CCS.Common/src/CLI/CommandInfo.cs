/*
 * Describes command types found by reflection. FindCommands scans the executing, entry and calling
 * assemblies for types that implement ICLICommand and yields one CommandInfo per type, holding
 * only its assembly-qualified name. Each descriptive property resolves the type again from that
 * name and reads its attributes. When an attribute is absent, it falls back to a default: Normal
 * type, order 10, empty strings, or a name taken from the class name. GetCommandObject builds a
 * fresh command instance for running, CompareTo orders infos by name, and TypeExtensions supplies
 * the interface test used while scanning.
 */
using System.Collections.Generic;
using Alvovio.CCS.Common.CLI.Attributes;
using System.Reflection;
using System.Collections;
using System;
using Alvovio.CCS.Common.Reflection;
using Alvovio.CCS.Common.CLI.Exceptions;
using Alvovio.CCS.Common.CSharp;

namespace Alvovio.CCS.Common.CLI
{
    /// <summary>
    /// The assembly-qualified name is the only state and nothing is cached, so each property read
    /// repeats the type load and attribute lookup.
    /// </summary>
    public class CommandInfo : ICLICommandInfo, IComparable<ICLICommandInfo>
    {
        public CommandInfo(string assemblyQualifiedName)
        {
            AssemblyQualifiedName = assemblyQualifiedName;
        }

        public ICLICommand GetCommandObject()
        {
            // The type is loaded again from its assembly-qualified name on every call, so each
            // call yields a new command object.
            ICLICommand command = ObjectLoader<ICLICommand>.Load(AssemblyQualifiedName);
            // A null from the loader becomes a CommandNotFoundException, so callers never receive
            // a null command from this method.
            if (command == null)
            {
                throw new CommandNotFoundException(string.Format("Unable to load command: {0} ({1})", command, AssemblyQualifiedName));
            }
            return command;
        }

        private Type GetCommandType()
        {
            // Loaded with case-insensitive matching and without throwing; each property below
            // calls this again on every access.
            return Type.GetType(AssemblyQualifiedName, false, true);
        }

        #region ICLICommandInfo Members

        public string AssemblyQualifiedName { get; private set; }

        public string Name
        {
            get
            {
                // An explicit CommandAttribute name wins, and the suffix rule below is then
                // skipped.
                var cmd = AttributeHelper.GetAttribute<CommandAttribute>(GetCommandType());
                if (cmd != null)
                    return cmd.Command;

                string name = GetCommandType().Name;
                // Without a CommandAttribute, a type called CopyCommand is named Copy; the suffix
                // is matched ignoring case.
                if (name.EndsWith("Command", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the leading part is kept. A type named exactly Command would get an
                    // empty name.
                    name = name.Remove(name.Length - "Command".Length);
                }
                return name;
            }
        }

        public CommandType CommandType
        {
            get
            {
                var cmd = AttributeHelper.GetAttribute<CommandTypeAttribute>(GetCommandType());
                if (cmd != null)
                {
                    return cmd.Type;
                }
                // Types without a CommandTypeAttribute count as Normal, so the CLI lists them as
                // commands and not as options.
                return CommandType.Normal;
            }
        }

        public string Summary
        {
            get
            {
                var attr = AttributeHelper.GetAttribute<SummaryAttribute>(GetCommandType());
                if (attr != null)
                {
                    return attr.Summary;
                }
                return string.Empty;
            }
        }

        public string Description
        {
            get
            {
                var attr = AttributeHelper.GetAttribute<DescriptionAttribute>(GetCommandType());
                if (attr != null)
                {
                    return attr.Description;
                }
                return string.Empty;
            }
        }

        public bool IsOption
        {
            get
            {
                // A type with both option flags, or an option flag combined with another flag,
                // still counts as an option.
                return Enum<CommandType>.IsFlagSet(CommandType, CommandType.RequiredOption) ||
                       Enum<CommandType>.IsFlagSet(CommandType, CommandType.OptionalOption);

            }
        }

        public string[] Aliases
        {
            get
            {
                // The result holds one entry per AliasAttribute, or an empty array when there are
                // none. The CLI passes these as the aliases of the option's parameter hint.
                var aliases = new List<AliasAttribute>(AttributeHelper.GetAttributes<AliasAttribute>(GetCommandType()));
                List<string> values = new List<string>();
                aliases.ForEach(
                    (attr) =>
                    {
                        values.Add(attr.Alias);
                    });
                return values.ToArray();
            }
        }

        public string DefaultOptionValue
        {
            get
            {
                // The CLI passes this value as the default of the option's parameter hint, so a
                // missing attribute gives an empty default.
                var attr = AttributeHelper.GetAttribute<DefaultValueAttribute>(GetCommandType());
                if (attr != null)
                {
                    return attr.DefaultValue;
                }
                return string.Empty;
            }
        }

        public ExampleAttribute[] Examples
        {
            get
            {
                return new List<ExampleAttribute>(AttributeHelper.GetAttributes<ExampleAttribute>(GetCommandType())).ToArray();
            }
        }
        public BaseOptionAttribute[] RequiredOptions
        {
            get
            {
                // The array's runtime type is RequiredOptionAttribute[], so storing any other
                // BaseOptionAttribute subtype into it throws ArrayTypeMismatchException. The same
                // holds for OptionalOptions.
                return new List<RequiredOptionAttribute>(AttributeHelper.GetAttributes<RequiredOptionAttribute>(GetCommandType())).ToArray();
            }
        }

        public BaseOptionAttribute[] OptionalOptions
        {
            get
            {
                return new List<OptionalOptionAttribute>(AttributeHelper.GetAttributes<OptionalOptionAttribute>(GetCommandType())).ToArray();
            }
        }

        public int Order
        {
            get
            {
                // The CLI lists sort by this value, lowest first. OrderBy is stable, so commands
                // with equal orders keep their scan order.
                var attr = AttributeHelper.GetAttribute<OrderAttribute>(GetCommandType());
                if (attr != null)
                {
                    return attr.Order;
                }
                // Commands without an OrderAttribute sort with order 10.
                return 10;
            }
        }

        #endregion

        #region IComparable<ICLICommandInfo> Members

        /// <summary>
        /// Both names are resolved through reflection on each comparison, and a null other throws.
        /// </summary>
        public int CompareTo(ICLICommandInfo other)
        {
            // Compares names using culture-sensitive string comparison; this is what
            // GetSortedCommands sorts by.
            return Name.CompareTo(other.Name);
        }

        #endregion

        /// <summary>
        /// The filter only sees types already known to implement ICLICommand. Returning false
        /// leaves that type out of the results.
        /// </summary>
        public delegate bool CommandFilter(Type command);

        /// <summary>
        /// The executing, entry and calling assemblies are searched, each only once, because they
        /// are often the same assembly.
        /// </summary>
        private static List<Assembly> GetAssemblies()
        {
            List<Assembly> asms = new List<Assembly>();
            // The executing assembly is the one holding this class, so commands defined alongside
            // it are always found, whatever the entry assembly is.
            Assembly asm = Assembly.GetExecutingAssembly();
            if (!asms.Contains(asm))
            {
                asms.Add(asm);
            }
            asm = Assembly.GetEntryAssembly();
            if (!asms.Contains(asm))
            {
                asms.Add(asm);
            }
            // When called through FindCommands, the calling assembly is this one, since the method
            // is private.
            asm = Assembly.GetCallingAssembly();
            if (!asms.Contains(asm))
            {
                asms.Add(asm);
            }
            return asms;
        }

        /// <summary>
        /// The CLI calls this each time it reads its command or option lists, so the whole scan
        /// repeats every time.
        /// </summary>
        public static IEnumerable<ICLICommandInfo> FindCommands()
        {
            return FindCommands(delegate (Type command)
            {
                return true;
            }
            );
        }

        /// <summary>
        /// This is an iterator, so no assembly is scanned until the result is enumerated. Each new
        /// enumeration scans again from the start.
        /// </summary>
        public static IEnumerable<ICLICommandInfo> FindCommands(CommandFilter filter)
        {
            List<Assembly> assemblies = GetAssemblies();

            foreach (Assembly assembly in assemblies)
            {
                // GetTypes throws if any type in the assembly cannot be loaded, and that stops the
                // whole search.
                foreach (Type type in assembly.GetTypes())
                {
                    // Abstract classes that implement the interface are not excluded by this test.
                    // The filter runs only after the interface check passes.
                    if (type.ImplementsInterface(typeof(ICLICommand)) && filter(type))
                    {
                        // Only the name is kept; the type is resolved again from it whenever a
                        // property is read.
                        ICLICommandInfo info = new CommandInfo(type.AssemblyQualifiedName);
                        yield return info;
                    }
                }
            }
        }
    }
    public static class TypeExtensions
    {
        /// <summary>
        /// FindInterfaces covers interfaces inherited through base classes and other interfaces, so
        /// indirect implementation also counts.
        /// </summary>
        public static bool ImplementsInterface(this Type myType, Type myInterface)
        {
            // criteriaObj is the interface passed as the second argument to FindInterfaces below.
            TypeFilter typeFilter =
                delegate (Type typeObj, Object criteriaObj)
                {
                    // Interfaces are matched by full name ignoring case, not by type identity.
                    return string.Compare(typeObj.FullName, (criteriaObj as Type).FullName, true) == 0;
                };

            return myType.FindInterfaces(typeFilter, myInterface).Length > 0;
        }
    }
}
