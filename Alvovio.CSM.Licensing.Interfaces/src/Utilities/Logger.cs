/*
 * Fetches the "Licensing" category logger from LogSingleton on first use of Instance and reuses
 * that cached instance afterward.
 */
namespace Alvovio.CSM.Licensing.Utilities
{
  using Alvovio.Logging;

  internal sealed class Logger
  {
    const string _logCategory = "Licensing";
    private static ILogger _logger;

    public static ILogger Instance
    {
      get
      {
        if (_logger == null)
        {
          _logger = LogSingleton.Instance[_logCategory];
        }
        return _logger;
      }
    }
  }
}
