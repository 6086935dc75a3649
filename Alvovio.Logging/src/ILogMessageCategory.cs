namespace Alvovio.Logging
{
    /// <summary>
    /// Defines interface for log message category.
    /// </summary>
    public interface ILogMessageCategory
    {
        /// <summary>
        /// Get or set the Name of the Category.
        /// </summary>
        string Name { get; set; }
    }
}
