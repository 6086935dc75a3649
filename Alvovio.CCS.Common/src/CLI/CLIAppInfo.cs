using System;
using System.Reflection;
using Alvovio.CCS.Common.Reflection;

namespace Alvovio.CCS.Common.CLI
{
    /// <summary>
    /// Used to gather info about your app
    /// </summary>
    public class CLIAppInfo
    {
        /// <summary>
        /// All backing fields start unset, so each getter loads its value on first read and keeps
        /// it until the setter replaces it.
        /// </summary>
        private string _Name = null;
        private string _Title = null;
        private string _Copyright = null;
        private string _Description;
        private Version _Version = null;

        public string ProcessName
        {
            get
            {
                // Always read fresh, unlike Name, which can be overridden.
                return Assembly.GetEntryAssembly().GetName().Name;
            }
        }

        public string Name
        {
            get
            {
                // An empty or null name falls back to the entry assembly name, so setting it to ""
                // does not stick.
                if (string.IsNullOrEmpty(_Name))
                {
                    _Name = Assembly.GetEntryAssembly().GetName().Name;
                }
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        public string Title
        {
            get
            {
                // When the title attribute is missing, the field stays null, so the attribute
                // lookup runs again on every read.
                if (string.IsNullOrEmpty(_Title))
                {
                    AssemblyTitleAttribute title = AttributeHelper.GetAttribute<AssemblyTitleAttribute>(Assembly.GetEntryAssembly());
                    // An entry assembly without the attribute gives null.
                    _Title = (title != null) ? title.Title : null;
                }
                return _Title;
            }
            set
            {
                _Title = value;
            }
        }
        public string Copyright
        {
            get
            {
                if (string.IsNullOrEmpty(_Copyright))
                {
                    AssemblyCopyrightAttribute copyright = AttributeHelper.GetAttribute<AssemblyCopyrightAttribute>(Assembly.GetEntryAssembly());
                    // The © sign is replaced, so "© Example" reads "(c) Example". A value given
                    // through the setter is returned as set, without the replacement.
                    _Copyright = (copyright != null) ? copyright.Copyright.Replace("©", "(c)") : null;
                }
                return _Copyright;
            }
            set
            {
                _Copyright = value;
            }
        }
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_Description))
                {
                    AssemblyDescriptionAttribute description = AttributeHelper.GetAttribute<AssemblyDescriptionAttribute>(Assembly.GetEntryAssembly());
                    // Same fallback as Title. An attribute whose description is empty also stores
                    // "", which sends the next read through the lookup again.
                    _Description = (description != null) ? description.Description : null;
                }
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        public Version Version
        {
            get
            {
                // Unlike the string properties, only null triggers the fallback.
                if (_Version == null)
                {
                    _Version = Assembly.GetEntryAssembly().GetName().Version;
                }
                return _Version;
            }
            set
            {
                // Setting null makes the next read fall back to the entry assembly version again.
                _Version = value;
            }
        }
    }
}
