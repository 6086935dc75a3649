/*
 * Maps one log category name to three loggers from the logging singleton: a Debug sub-category, a
 * Details sub-category, and the base category itself, which is used for Summary.
 */
using Scm = Alvovio.Logging;


namespace Alvovio.CCS.Common.Logging
{
    public class LogHelper
    {
        string _DebugCategoryName;
        string _DetailsCategoryName;
        string _SummaryCategoryName;

        string _Category;


        public LogHelper(string logCategory)
        {
            _Category = logCategory;

            // E.g. "Process" gives "Process_Debug", "Process_Details", and "Process" for Summary.
            _DebugCategoryName   = string.Format("{0}_Debug", logCategory);
            _DetailsCategoryName = string.Format("{0}_Details", logCategory);
            _SummaryCategoryName = logCategory;
        }

        string DebugCategoryName   { get { return _DebugCategoryName;   } }
        string DetailsCategoryName { get { return _DetailsCategoryName; } }
        string SummaryCategoryName { get { return _SummaryCategoryName; } }

        public virtual string Category { get { return _Category; } }

        /// <summary>
        /// Each access looks the logger up in the singleton by name rather than caching it.
        /// </summary>
        public virtual Scm.ICategoryLogger Debug   { get { return Scm.LogSingleton.Instance[ DebugCategoryName ]; } }
        public virtual Scm.ICategoryLogger Details { get { return Scm.LogSingleton.Instance[ DetailsCategoryName ]; } }
        public virtual Scm.ICategoryLogger Summary { get { return Scm.LogSingleton.Instance[ SummaryCategoryName ]; } }
    }
}
