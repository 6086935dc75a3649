using System;
using Alvovio.CSM.Business.Shared;

namespace Alvovio.CSM.Licensing
{
    /// <summary>
    /// Holds one answer to whether the Entitlement license is installed. Each of the two shared
    /// instances is built once per process, on first access.
    /// </summary>
    public sealed class EntitlementLicenseChecker
    {
        private readonly bool _isLicensed;
        
        /// <summary>
        /// Lazy in its default mode is thread safe and also caches an exception from the factory. A
        /// failed first check therefore rethrows on every later access and is never retried.
        /// </summary>
        private static readonly Lazy<EntitlementLicenseChecker> _remote = new Lazy<EntitlementLicenseChecker>(() => CreateRemoteLicenseChecker());
        private static readonly Lazy<EntitlementLicenseChecker> _local = new Lazy<EntitlementLicenseChecker>(() => CreateLocalLicenseChecker());

        private EntitlementLicenseChecker(bool isLicensed)
        {
            _isLicensed = isLicensed;
        }

        public bool IsLicensed
        {
            get
            {
                return _isLicensed;
            }
        }

        /// <summary>
        /// 
        /// Gets remote license checker which will talk to the central license service
        /// to determine if the Entitlement license is installed.
        /// </summary>
        /// <remarks>
        /// OUT: Will do a Service call to the central licensing service
        /// IN: Caches the result in memory
        /// </remarks>
        public static EntitlementLicenseChecker Remote
        {
            get
            {
                return _remote.Value;
            }
        }

        /// <summary>
        /// Gets license checker which will talk to the license manager 
        /// to determine if the Entitlement license is installed.
        /// </summary>
        /// <remarks>
        /// OUT: Will talk to DB to determine if Entitlement licence is installed
        /// IN: Caches the result in memory
        /// </remarks>
        public static EntitlementLicenseChecker Local
        {
            get
            {
                return _local.Value;
            }
        }

        private static EntitlementLicenseChecker CreateRemoteLicenseChecker()
        {
            bool isLicensed = false;

            try
            {
                // The service factory is disposed right after the single call. Only the boolean
                // result outlives it.
                using (var licenseFactory = ServiceFactory.GetFactory<ILicenseService>())
                {
                    isLicensed = licenseFactory.Create().IsLicensed(LicenseKeys.Entitlements);
                }
            }
            catch (Exception ex)
            {
                Utilities.Logger.Instance.Error("Exception while checking Entitlement license remotely. Details: {0}", ex.Message);
                // Rethrows after logging, so a failed check is never turned into a cached
                // unlicensed answer.
                throw;
            }

            return new EntitlementLicenseChecker(isLicensed);
        }

        private static EntitlementLicenseChecker CreateLocalLicenseChecker()
        {
            bool isLicensed = false;

            try
            {
                // Builds a new license manager by reflection for this one query.
                isLicensed = LicenseFactory.MakeLicenseManager().IsLicensed(LicenseKeys.Entitlements);
            }
            catch (Exception ex)
            {
                Utilities.Logger.Instance.Error("Exception while checking Entitlement license locally. Details: {0}", ex.Message);
                throw;
            }

            return new EntitlementLicenseChecker(isLicensed);
        }
    }
}
