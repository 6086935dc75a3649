/*
 * Pushes a category onto the shared category stack when created and pops the top entry on Dispose,
 * so nested instances must be disposed in reverse creation order.
 */
using System;

namespace Alvovio.Logging
{
    public class ScopedLogMessageCategory : IDisposable
    {
        public ScopedLogMessageCategory(string categoryName) : this(new LogMessageCategory(categoryName))
        {

        }

        public ScopedLogMessageCategory(ILogMessageCategory category)
        {
            LogMessageCategoryStack.Instance.Push(category);
        }

        public void Dispose()
        {
            LogMessageCategoryStack.Instance.Pop();
        }
    }
}
