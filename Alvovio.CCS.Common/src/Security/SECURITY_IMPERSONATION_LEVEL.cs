/*
 * Windows impersonation levels numbered 0 to 3, anonymous through delegation, as in the Win32
 * enum.
 */
namespace Alvovio.CCS.Common.Security
{
    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous = 0,
        SecurityIdentification = 1,
        SecurityImpersonation = 2,
        SecurityDelegation = 3,
    }
}
