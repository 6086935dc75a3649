namespace Alvovio.CCS.Common.CLI
{
    /// <summary>
    /// An interface implemented by every CLI command
    /// </summary>
    public interface ICLICommand
    {
        /// <summary>
        /// Gets or sets the command line the command works on
        /// </summary>
        Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        /// <summary>
        /// Executes the command
        /// </summary>
        void Execute();
    }
}
