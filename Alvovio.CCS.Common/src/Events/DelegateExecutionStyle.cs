/*
 * Ways to run delegates: synchronous or asynchronous, each either directly or queued.
 */
namespace Alvovio.CCS.Common.Events
{
    public enum DelegateExecutionStyle
    {
        Synchronous = 0,
        Asynchronous = 1,
        QueuedSynchronous = 2,
        QueuedAsynchronous = 3,
    }
}
