using System;

namespace Alvovio.Logging
{
    /// <summary>
    /// Evertime you log, you should specify a category to the logging message. To create a message category:
    /// 
    /// new LogMessageCategory("MyApp.Processor.Load") for hierarchical dotted names, can also be namespace-generated names
    /// </summary>
    public class LogMessageCategory : ILogMessageCategory
    {
        private string _Name = "";

        public LogMessageCategory()
        {
        }

        public LogMessageCategory(string name)
        {
            _Name = name;
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Retrieves the category that is currently in scope
        /// </summary>
        /// <returns></returns>
        public static ILogMessageCategory New()
        {
            return LogMessageCategoryStack.Instance.Peek();
        }

        /// <summary>
        /// Creates a category named by the formatted parameters, or retrieves the category
        ///   that is currently in scope when no name is given
        /// </summary>
        /// <returns></returns>
        public static ILogMessageCategory New(string format, params object[] args)
        {
            if (format == null || format.Length == 0)
            {
                return LogMessageCategoryStack.Instance.Peek();
            }

            if (args.GetLength(0) == 0)
                return new LogMessageCategory(format);

            return new LogMessageCategory(LogMessage.FormatToString(format, args));
        }


        #region overrides
        public override bool Equals(object obj)
        {
            LogMessageCategory category = obj as LogMessageCategory;
            if (category == null) return false;
            return string.Equals(this.Name, category.Name);
        }

        public override int GetHashCode()
        {
            // Throws if Name was set to null.
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name.ToString();
        }
        #endregion
    }
}
