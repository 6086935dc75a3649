/*
 * Turns command-line arguments into named parameters held in a dictionary whose keys compare
 * case-insensitively under the current culture. A raw string is first cut by Split. The static
 * Parse then tries each argument as key=value, then as a bare switch, then as a value for
 * DefaultParameter. AddParameterHint registers one parameter object under a name and its aliases
 * so that parsed values land on it, and Validate then throws for any Required one left empty.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alvovio.CCS.Common.CommandLine
{
	public class CommandLine
		: Dictionary<string, CommandLineParameter>
	{
		public CommandLine()
			: base(StringComparer.CurrentCultureIgnoreCase)
		{ }

		/// <summary>
		/// DefaultParameter is still empty when this constructor and the string one parse, so
		/// arguments that match neither key form are dropped.
		/// </summary>
		public CommandLine(string[] args)
			: this()
		{
			Parse(args);
		}

		public CommandLine(string cmdLine)
			: this()
		{
			Parse(cmdLine);
		}

		static CommandLine _Instance;
		public static CommandLine Instance { get { return _Instance; } }

		static CommandLine()
		{
			_Instance = new CommandLine();
		}

		string _DefaultParameter = "";

		public string DefaultParameter
		{
			get { return _DefaultParameter; }
			set { _DefaultParameter = value; }
		}

		/// <summary>
		/// Splits on delimiter only when an even number of qualifiers follows, so "a \"b c\" d"
		/// gives three parts. With removeQualifier, every qualifier character is removed. Empty
		/// parts, as between two delimiters in a row, are skipped.
		/// </summary>
		public static string[] Split(string cmdLine, string delimiter, string qualifier, bool ignoreCase, bool removeQualifier)
		{
			string reg = string.Format("{0}(?=(?:[^{1}]*{1}[^{1}]*{1})*(?![^{1}]*{1}))", Regex.Escape(delimiter), Regex.Escape(qualifier));
			RegexOptions opts = RegexOptions.Multiline | RegexOptions.Compiled;
			if (ignoreCase)
				opts |= RegexOptions.IgnoreCase;
			Regex regex = new Regex(reg, opts);

			string[] args = regex.Split(cmdLine);
			if (removeQualifier) {
				List<string> strings = new List<string>();
				foreach (string arg in args)
					strings.Add(arg.Replace(qualifier, ""));
				args = strings.ToArray();
			}
			return Array.FindAll(args, arg => arg.Length > 0);
		}

		public static string[] Split(string cmdLine)
		{
			// Example: /name="John Smith" /v gives /name=John Smith and /v, because the space
			// inside the quotes has an odd number of quotes after it.
			return Split(cmdLine, " ", "\"", true, true);
		}

		public void Parse(string[] args)
		{
			Parse(args, this, DefaultParameter);
		}

		public void Parse(string cmdLine)
		{
			Parse(Split(cmdLine));
		}

		/// <summary>
		/// A parameter holding more than one value is expanded into one new object per value, with
		/// the same type, name and default. A hint stored under several aliases is yielded once per
		/// key.
		/// </summary>
		public IEnumerable<CommandLineParameter> Parameters
		{
			get
			{
				foreach (KeyValuePair<string, CommandLineParameter> kvp in this) {
					if (kvp.Value.Values.Count > 1) {
						foreach (string strParameter in kvp.Value.Values) {
							CommandLineParameter parameter = new CommandLineParameter(kvp.Value.Type, kvp.Value.Name,
								kvp.Value.DefaultValue, strParameter);
							yield return parameter;
						}

					} else
						yield return kvp.Value;
				}
			}
		}

		/// <summary>
		/// The name and every alias map to the same instance, so a value parsed under an alias is
		/// set on it and is seen under the name. The value starts as null.
		/// </summary>
		public void AddParameterHint(CommandLineParameterType type, string Name, string[] aliases, string defaultValue)
		{
			CommandLineParameter hint =
				new CommandLineParameter(type, Name, defaultValue, null);

			this[Name] = hint;
            foreach (string alias in aliases)
                this[alias] = hint;
		}

		/// <summary>
		/// Throws on the first Required parameter whose Value is null or empty, and otherwise
		/// returns true. The message shows the parameter's name, not the key it was found under.
		/// </summary>
		public bool Validate()
		{
			foreach (CommandLineParameter parameter in Values) {
				if (parameter.Type == CommandLineParameterType.Required) {
					if (string.IsNullOrEmpty(parameter.Value)) {
						throw new MissingRequiredCommandLineException(string.Format("Missing required commandline parameter: /{0}", parameter.Name));
					}
				}
			}
			return true;
		}

		static void SetParameterValue(IDictionary<string, CommandLineParameter> properties, string key, string value)
		{
			CommandLineParameter parameter;
			if (properties.TryGetValue(key, out parameter)) {
				// it was already there
				// flag it so that they know they passed in multiple values
				parameter.Type |= CommandLineParameterType.MultiValue;
				parameter.Value = value;
			} else
				properties[key] = new CommandLineParameter(CommandLineParameterType.Optional, key, value, value);
		}

		/// <summary>
		/// Example: /out=a.txt, -v and file give out=a.txt, v=True and file=True, because a plain
		/// word also matches the switch pattern. Only one leading / or - is removed, so --Sim is
		/// stored under -Sim. An argument reaches DefaultParameter only when it fails both
		/// patterns, for example an empty one or one with a quote inside.
		/// </summary>
		public static void Parse(string[] args, IDictionary<string, CommandLineParameter> properties, string defaultParameter)
		{
#pragma warning disable 168
			foreach (string arg in args) {
				bool matched = false;
				//find key/value pairs like:  Key=Value
				if (!matched && arg.Contains("=")) {
					try {
						Match match = Regex.Match(arg, @"^[""]{0,1}[/-]{0,1}[""]{0,1}(?<Key>[^=""]+)[""]{0,1}=[""]{0,1}(?<Value>[^""]*)[""]{0,1}$");
						matched = match.Success;
						if (matched) {
							GroupCollection groups = match.Groups;
							string key = groups["Key"].Value;
							string value = groups["Value"].Value;
							SetParameterValue(properties, key, value);
						}
					} catch (ArgumentException e) {
						// Regex failures become a CommandLineParseException that carries the
						// argument being read and the whole argument list.
						throw new CommandLineParseException("Unable to parse key/value argument", arg, args, e);
					}
				}

				//finds switch only keys like:
				// --InteractorSimulation
				if (!matched) {
					try {
						Match match = Regex.Match(arg, @"^[""]{0,1}[/-]{0,1}[""]{0,1}(?<Key>[^=""]+)[""]{0,1}$");
						matched = match.Success;
						if (matched) {
							string key = match.Groups["Key"].Value;
							string value = true.ToString();
							SetParameterValue(properties, key, value);
						}
					} catch (ArgumentException e) {
						throw new CommandLineParseException("Unable to parse key-only argument", arg, args, e);
					}
				}
				//finds a default parameter (a non-key/value pair) and sets it into properties table
				if (!matched && defaultParameter.Length > 0) {
					string key = defaultParameter;
					string value = arg;
					SetParameterValue(properties, key, value);
				}
			}
#pragma warning restore 168
		}

	}
}
