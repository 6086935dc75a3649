// Stand-in for the outside assembly Alvovio.Core.Settings: the application settings that the
// Logging part reads, taken from the running program's .config file, and a change event raised
// when that file is edited while the program runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Alvovio.Core.Settings
{
    /// <summary>
    /// Raised when a setting changes; the section is null for a top-level appSettings key.
    /// </summary>
    public delegate void AppSettingChangeHandler(string sectionName, string valueName, string oldValue, string newValue);

    /// <summary>
    /// The settings of the running program's .config file.
    /// </summary>
    public class CoreSettings
    {
        private static readonly CoreSettings _AppSettings = new CoreSettings();

        /// <summary>
        /// The program's settings; never null.
        /// </summary>
        public static CoreSettings AppSettings
        {
            get { return _AppSettings; }
        }

        public event AppSettingChangeHandler OnAppSettingChange;

        private readonly string _File = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        // The file as last read. It is read here rather than through ConfigurationManager, whose
        // RefreshSection does nothing under Mono.
        private XmlDocument _Document;
        // (section, name) of each value read, to { default, value returned }.
        private readonly Dictionary<Tuple<string, string>, string[]> _ValuesRead = new Dictionary<Tuple<string, string>, string[]>();
        private readonly FileSystemWatcher _Watcher;

        private CoreSettings()
        {
            _Document = Load(_File);
            if (File.Exists(_File))
            {
                _Watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(_File)), Path.GetFileName(_File));
                _Watcher.Changed += delegate { Reload(); };
                _Watcher.Created += delegate { Reload(); };
                _Watcher.Renamed += delegate { Reload(); };
                _Watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// A key of the named section (in the form that NameValueSectionHandler reads), or the default.
        /// </summary>
        public string GetValue(string sectionName, string valueName, string defaultValue)
        {
            lock (_ValuesRead)
            {
                string value = Read(sectionName, valueName, defaultValue);
                _ValuesRead[Tuple.Create(sectionName, valueName)] = new string[] { defaultValue, value };
                return value;
            }
        }

        /// <summary>
        /// A key of the appSettings section, or the default.
        /// </summary>
        public string GetValue(string valueName, string defaultValue)
        {
            return GetValue(null, valueName, defaultValue);
        }

        private static XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(file))
            {
                // Shared for writing, so that an editor of the file is never refused while it is read.
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    document.Load(stream);
                }
            }
            return document;
        }

        private string Read(string sectionName, string valueName, string defaultValue)
        {
            XmlElement node = (_Document.DocumentElement == null) ? null : _Document.DocumentElement[sectionName ?? "appSettings"];
            NameValueCollection section = (node == null) ? null : (NameValueCollection)new NameValueSectionHandler().Create(null, null, node.CloneNode(true));
            string value = (section == null) ? null : section[valueName];
            return value ?? defaultValue;
        }

        /// <summary>
        /// Rereads the file and raises the change event for each value read before that now differs.
        /// </summary>
        private void Reload()
        {
            List<string[]> changes = new List<string[]>();
            lock (_ValuesRead)
            {
                try
                {
                    _Document = Load(_File);
                }
                catch (XmlException)
                {
                    // The file is still being written; its next change event reads it again.
                    return;
                }
                foreach (KeyValuePair<Tuple<string, string>, string[]> read in new List<KeyValuePair<Tuple<string, string>, string[]>>(_ValuesRead))
                {
                    string value = Read(read.Key.Item1, read.Key.Item2, read.Value[0]);
                    if (value != read.Value[1])
                    {
                        changes.Add(new string[] { read.Key.Item1, read.Key.Item2, read.Value[1], value });
                        _ValuesRead[read.Key] = new string[] { read.Value[0], value };
                    }
                }
            }

            AppSettingChangeHandler handler = OnAppSettingChange;
            foreach (string[] change in changes)
            {
                if (handler != null)
                {
                    handler(change[0], change[1], change[2], change[3]);
                }
            }
        }
    }
}
