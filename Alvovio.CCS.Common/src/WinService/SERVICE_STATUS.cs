/*
 * Managed layout of the Win32 SERVICE_STATUS structure: type, current state, accepted controls,
 * exit codes, and checkpoint and wait hint for pending operations.
 */
namespace Alvovio.CCS.Common.WinService
{
    public struct SERVICE_STATUS
    {
        public SERVICE_TYPE dwServiceType;
        public SERVICE_STATE dwCurrentState;
        public SERVICE_ACCEPT dwControlsAccepted;
        public int dwWin32ExitCode;
        public int dwServiceSpecificExitCode;
        public uint dwCheckPoint;
        public uint dwWaitHint;
    }
}
