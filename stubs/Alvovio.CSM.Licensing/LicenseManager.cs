// Stand-in for the licence implementation assembly Alvovio.CSM.Licensing (outside code, the licence
// server) that LicenseFactory and ServiceConstants load by name. It always refuses: nothing is
// licensed or metered, no licence installs or parses, and no usage is found.
using System;
using System.Collections.Generic;

namespace Alvovio.CSM.Licensing
{
    public class LicenseManager : ILicenseManager
    {
        public LicenseManager()
        {
        }

        public LicenseManager(string serverName, string userName, string password)
        {
        }

        public LicenseManager(string serverName, string userName, string password, DatabaseConnection databaseConnection)
        {
        }

        internal static LicenseNotInstalledException NotInstalled(string feature)
        {
            return new LicenseNotInstalledException("No license is installed for " + feature);
        }

        public void InstallLicense(string slf)
        {
            throw new LicenseInvalidException("The license cannot be read");
        }

        public List<License> CreateLicenseObjects(string slf)
        {
            throw new LicenseInvalidException("The license cannot be read");
        }

        public void ValidateExisting(string feature)
        {
            throw NotInstalled(feature);
        }

        public List<License> GetAllLicenses()
        {
            return new List<License>();
        }

        public List<License> GetAllLicenses(string feature)
        {
            return new List<License>();
        }

        public List<License> GetLatestLicense(string feature)
        {
            return new List<License>();
        }

        public bool IsLicensed(string featureName)
        {
            return false;
        }

        public bool IsLicenseMetered(string featureName)
        {
            return false;
        }

        public List<string> GetAllMeteredLicenseFeatureNames()
        {
            return new List<string>();
        }

        public void PurgeExpiredLicensesFromCache()
        {
        }

        public LicenseUsageDetails GetLicenseUsage(string featureName, bool checkIfLicenseIsInstalled = true)
        {
            throw NotInstalled(featureName);
        }

        public LicenseUsageDetails GetLicenseUsage(IEnumerable<License> licenses)
        {
            throw NotInstalled("the given licenses");
        }

        public bool HasLicenseCountExceeded(string feature, out LicenseUsageDetails licenseUsageDetails, bool checkIfLicenseIsInstalled = true)
        {
            throw NotInstalled(feature);
        }

        public List<string> GetProductNames(License licence)
        {
            return new List<string>();
        }
    }

    public class AssetLicenseManager : IAssetLicenseManager
    {
        public AssetLicenseManager()
        {
        }

        public AssetLicenseManager(string serverName, string userName, string password, DatabaseConnection databaseConnection)
        {
        }

        public void Increment(AssetMeteringData assetMeteringData)
        {
            throw LicenseManager.NotInstalled("asset metering");
        }

        public void Decrement(AssetMeteringData assetMeteringData)
        {
            throw LicenseManager.NotInstalled("asset metering");
        }

        public List<Guid> GetAllMeteredAssets(string feature)
        {
            return new List<Guid>();
        }

        public List<string> GetAllLicenseTypeFromScope(AssetMeteringData assetMeteringData)
        {
            return new List<string>();
        }
    }

    /// <summary>
    /// The licensing service, answering through a refusing LicenseManager.
    /// </summary>
    public class LicensingService : ILicenseService
    {
        private readonly LicenseManager _manager = new LicenseManager();

        public void ValidateLicensesForFeature(string feature) { _manager.ValidateExisting(feature); }

        public bool HasLicenseCountExceeded(string feature, out LicenseUsageDetails licenseUsageDetails)
        {
            return _manager.HasLicenseCountExceeded(feature, out licenseUsageDetails);
        }

        public LicenseUsageDetails GetLicenseUsage(string featureName) { return _manager.GetLicenseUsage(featureName); }

        public LicenseUsageDetails GetLicenseUsageByGivenLicenses(IEnumerable<License> licenses) { return _manager.GetLicenseUsage(licenses); }

        public void InstallLicense(string slf) { _manager.InstallLicense(slf); }

        public List<License> GetAllLicenses() { return _manager.GetAllLicenses(); }

        public bool IsLicensed(string featureName) { return _manager.IsLicensed(featureName); }

        public bool IsLicenseMetered(string featureName) { return _manager.IsLicenseMetered(featureName); }

        public List<License> CreateLicenseObjects(string slf) { return _manager.CreateLicenseObjects(slf); }

        public List<License> GetLatestLicense(string feature) { return _manager.GetLatestLicense(feature); }

        public List<License> GetAllLicensesByFeature(string feature) { return _manager.GetAllLicenses(feature); }

        public List<string> GetProductNames(License licence) { return _manager.GetProductNames(licence); }

        public string GetProductName(string licenseText, string featureName)
        {
            throw new LicenseInvalidException("The license cannot be read");
        }
    }
}
