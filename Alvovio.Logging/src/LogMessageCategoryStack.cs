/*
 * Holds the categories currently in scope as one process-wide stack, shared by all threads rather
 * than kept per thread. Push and Pop are paired by scoped helpers, and each operation locks the
 * stack. The constructor seeds an unnamed category so Peek has a result before anything is pushed;
 * once that base entry is popped too, Stack.Peek and Pop throw InvalidOperationException.
 */
using System.Collections.Generic;
using System.Threading;

namespace Alvovio.Logging
{
    public class LogMessageCategoryStack
    {
        private Stack<ILogMessageCategory> _stack = new Stack<ILogMessageCategory>();

        private LogMessageCategoryStack()
        {
            _stack.Push(new LogMessageCategory());
        }

        private static LogMessageCategoryStack _Instance = null;
        public static LogMessageCategoryStack Instance
        {
            get
            {
                // Double-checked creation: the second null test inside the lock stops two threads
                // from each building an instance.
                if (_Instance == null)
                {
                    lock (typeof(LogMessageCategoryStack))
                    {
                        if (_Instance == null)
                        {
                            Interlocked.Exchange(ref _Instance, new LogMessageCategoryStack());
                        }
                    }
                }
                return _Instance;
            }
        }

        public ILogMessageCategory Peek()
        {
            lock (_stack)
            {
                return _stack.Peek();
            }
        }

        public ILogMessageCategory Pop()
        {
            lock (_stack)
            {
                return _stack.Pop();
            }
        }

        public void Push(ILogMessageCategory item)
        {
            lock (_stack)
            {
                _stack.Push(item);
            }
        }
    }
}
