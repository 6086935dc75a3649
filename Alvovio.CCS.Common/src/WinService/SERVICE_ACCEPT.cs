/*
 * Bit flags for the controls a Windows service accepts, matching the Win32 SERVICE_ACCEPT values;
 * STOP | SHUTDOWN gives 5.
 */
using System;

namespace Alvovio.CCS.Common.WinService
{
    [Flags]
    public enum SERVICE_ACCEPT : uint
    {
        STOP = 1u,
        PAUSE_CONTINUE = 2u,
        SHUTDOWN = 4u,
        PARAMCHANGE = 8u,
        NETBINDCHANGE = 16u,
        HARDWAREPROFILECHANGE = 32u,
        POWEREVENT = 64u,
        SESSIONCHANGE = 128u,
    }
}
