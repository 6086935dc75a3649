using System;

namespace Alvovio.CCS.Common.Threading
{
    /// <summary>
    /// A unit of work that a PCThreadPool runs once and then disposes.
    /// </summary>
    public interface ICommand : IDisposable
    {
        ICommandExitContext Execute(IShutdownState state);
    }

    /// <summary>
    /// What a command hands back when it has run.
    /// </summary>
    public interface ICommandExitContext
    {
    }

    /// <summary>
    /// The state of the pool that runs a command.
    /// </summary>
    public interface IShutdownState
    {
    }
}
