/*
 * Extension that lets any delegate be run as target.InvokeWithStyle(style, args), passing straight
 * to DelegateInvoker.Invoke.
 */
using System;
using Alvovio.CCS.Common.Threading;

namespace Alvovio.CCS.Common.Events {
    public static class DelegateExtensions
    {
        public static void InvokeWithStyle(this Delegate target, DelegateExecutionStyle executionStyle, params object[] args) {
            DelegateInvoker.Invoke(executionStyle, target, args);
        }
    }
}
