using System;

namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// A disposable object that may be shared by several holders.
    /// </summary>
    public interface IDisposableSharableObject : IDisposable
    {
        /// <summary>
        /// True while more than one holder shares the object.
        /// </summary>
        bool IsShared();

        /// <summary>
        /// Whether an exception thrown while disposing may reach the caller.
        /// </summary>
        bool AllowThrowOnDisposal { get; set; }
    }
}
