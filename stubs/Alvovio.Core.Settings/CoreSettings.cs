// Stand-in for the outside assembly Alvovio.Core.Settings: the application settings that the
// Logging part reads, taken from the running program's .config file.
using System.Collections.Specialized;
using System.Configuration;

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

        /// <summary>
        /// A key of the named section (declared with NameValueSectionHandler), or the default.
        /// </summary>
        public string GetValue(string sectionName, string valueName, string defaultValue)
        {
            NameValueCollection section = ConfigurationManager.GetSection(sectionName) as NameValueCollection;
            string value = (section == null) ? null : section[valueName];
            return value ?? defaultValue;
        }

        /// <summary>
        /// A key of the appSettings section, or the default.
        /// </summary>
        public string GetValue(string valueName, string defaultValue)
        {
            return ConfigurationManager.AppSettings[valueName] ?? defaultValue;
        }
    }
}
