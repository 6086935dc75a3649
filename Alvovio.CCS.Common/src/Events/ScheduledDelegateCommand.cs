/*
 * Command that DelegateInvoker places on its thread pool. Execute calls the stored delegate with
 * the stored arguments through DynamicInvoke, does nothing for a null delegate, and always returns
 * a null exit context. Dispose drops both references.
 */
using System;
using Alvovio.CCS.Common.Threading;

namespace Alvovio.CCS.Common.Events
{
    public class ScheduledDelegateCommand : ICommand
    {
        public ScheduledDelegateCommand(Delegate target, params object[] args)
        {
            Target = target;
            Args = args;
        }

        public Delegate Target { get; set; }
        public object[] Args { get; set; }

        public ICommandExitContext Execute(IShutdownState state)
        {
            if (Target == null)
                return null;

            Target.DynamicInvoke(Args);
            return null;
        }

        public void Dispose()
        {
            Args = null;
            Target = null;
        }
    }
}
