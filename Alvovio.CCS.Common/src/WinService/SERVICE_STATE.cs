/*
 * Win32 service current-state values 1 to 7; these are not flags, so exactly one applies at a
 * time.
 */
namespace Alvovio.CCS.Common.WinService
{
    public enum SERVICE_STATE : uint
    {
        SERVICE_STOPPED = 1u,
        SERVICE_START_PENDING = 2u,
        SERVICE_STOP_PENDING = 3u,
        SERVICE_RUNNING = 4u,
        SERVICE_CONTINUE_PENDING = 5u,
        SERVICE_PAUSE_PENDING = 6u,
        SERVICE_PAUSED = 7u,
    }
}
