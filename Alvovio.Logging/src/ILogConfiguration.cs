/*
 * Read-only string lookup of configuration values by key.
 */
namespace Alvovio.Logging
{
    public interface ILogConfiguration
    {
       
        string this[string key] { get; }
    }
}
