/*
 * Win32 service type flags; own-process ORed with interactive gives 272.
 */
using System;

namespace Alvovio.CCS.Common.WinService
{
    [Flags]
    public enum SERVICE_TYPE : uint
    {
        SERVICE_WIN32_OWN_PROCESS = 16u,
        SERVICE_INTERACTIVE_PROCESS = 256u,
    }
}
