namespace Alvovio.CCS.Common.CLI
{
    /// <summary>
    /// The kind of a CLI command
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Values are distinct bits, so kinds can be combined as a mask.
        /// </summary>
        Normal = 1,
        Prolog = 2,
        Epilog = 4,
        RequiredOption = 8,
        OptionalOption = 16,
    }
}
