// Stand-in for Alvovio.Core (outside code): SuiteHelper.Utility.SetLoggingSuiteVersion, which hands
// the running program's name and version to the logging product version record.
using System.Reflection;
using Alvovio.Logging;

namespace Alvovio.Core
{
    public static class SuiteHelper
    {
        public static class Utility
        {
            public static void SetLoggingSuiteVersion()
            {
                Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
                AssemblyName name = program.GetName();
                LogSingleton.Instance.SetProductVersionInfo(name.Name, name.Version);
            }
        }
    }
}
