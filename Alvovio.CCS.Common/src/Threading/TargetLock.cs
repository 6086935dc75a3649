/*
 * Binds the generic target lock to LockObj; the copying constructor shares the source's key and
 * counted object.
 */
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.CCS.Common.Threading
{
    public class TargetLock : GenericTargetLock<LockObj>
    {
        public TargetLock(string targetKey, CountedAutoDispose<LockObj> apObj)
            : base(targetKey, apObj)
        {
        }

        public TargetLock(GenericTargetLock<LockObj> copyFrom)
            : base(copyFrom)
        {
        }
    }
}
