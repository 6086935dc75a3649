/*
 * Extends ILogger with a category that can be read and replaced.
 */
namespace Alvovio.Logging
{
    public interface ICategoryLogger : ILogger
    {
        ILogMessageCategory Category
        {
            get;
            set;
        }
    }
}
