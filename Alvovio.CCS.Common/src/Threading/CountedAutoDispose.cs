using System;
using System.Threading;

namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// Counted handle on a shared disposable object. The first handle counts 1, each clone() adds
    /// one, each handle's Dispose subtracts once, and the object is disposed when the count reaches 0.
    /// </summary>
    public sealed class CountedAutoDispose<T> : IDisposableSharableObject
        where T : IDisposable
    {
        /// <summary>
        /// The state that all handles on one object share.
        /// </summary>
        private sealed class Shared
        {
            public T Target;
            public int Count;
            public bool AllowThrowOnDisposal = true;
        }

        private readonly Shared _shared;
        private int _disposed;

        public CountedAutoDispose(T target)
        {
            _shared = new Shared { Target = target, Count = 1 };
            IDisposableSharableObject sharable = target as IDisposableSharableObject;
            if (sharable != null)
            {
                _shared.AllowThrowOnDisposal = sharable.AllowThrowOnDisposal;
            }
        }

        private CountedAutoDispose(Shared shared)
        {
            _shared = shared;
        }

        /// <summary>
        /// A new handle on the same object.
        /// </summary>
        public CountedAutoDispose<T> clone()
        {
            Interlocked.Increment(ref _shared.Count);
            return new CountedAutoDispose<T>(_shared);
        }

        public T get()
        {
            return _shared.Target;
        }

        public int ReferenceCounter
        {
            get { return _shared.Count; }
        }

        public bool IsShared()
        {
            return ReferenceCounter > 1;
        }

        public bool AllowThrowOnDisposal
        {
            get { return _shared.AllowThrowOnDisposal; }
            set { _shared.AllowThrowOnDisposal = value; }
        }

        /// <summary>
        /// Releases this handle once; the last release disposes the object.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0
                && Interlocked.Decrement(ref _shared.Count) == 0
                && _shared.Target != null)
            {
                _shared.Target.Dispose();
            }
        }
    }
}
