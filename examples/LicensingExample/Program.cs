// The Licensing example: maps old licence keys to the new ones and runs the local and remote
// entitlement checks (answered here by the refusing licence stand-in in stubs/).
using System;
using Alvovio.CSM.Licensing;

namespace LicensingExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            foreach (string key in args.Length > 0 ? args : new[] { "CCS_Core", "CCS_Entitlements" })
            {
                Console.WriteLine("{0} -> {1}", key, LicenseKeys.MapToEnzoLicenseKey(key));
            }
            Console.WriteLine("Local entitlement check: licensed = {0}", EntitlementLicenseChecker.Local.IsLicensed);
            Console.WriteLine("Remote entitlement check: licensed = {0}", EntitlementLicenseChecker.Remote.IsLicensed);
            return 0;
        }
    }
}
