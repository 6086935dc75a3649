/*
 * Checks the licensing surface: old license key names map to new ones, each license manager built
 * here refuses or reports nothing, and asset and license records follow their own equality rules.
 */
using System;
using System.Collections.Generic;
using Alvovio.CSM.Licensing;
using Xunit;

namespace Alvovio.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void OldKeysMapToNewKeysAndCompareIgnoringCase()
        {
            Assert.Equal(LicenseKeys.Core, LicenseKeys.MapToEnzoLicenseKey("ccs_core"));
            Assert.Equal(LicenseKeys.Entitlements, LicenseKeys.MapToEnzoLicenseKey(C1LicenseKeys.Entitlements));
            // A name with no mapping comes back unchanged.
            Assert.Equal("CCS Server", LicenseKeys.MapToEnzoLicenseKey("CCS Server"));
            Assert.True(LicenseKeys.AreLicenseKeysEqual("ccs core", LicenseKeys.Core));
            // Comparison ignores case, and null is not equal to Core.
            Assert.False(LicenseKeys.AreLicenseKeysEqual(LicenseKeys.Core, null));
        }

        [Fact]
        public void EntitlementChecksAnswerNotLicensed()
        {
            Assert.False(EntitlementLicenseChecker.Local.IsLicensed);
            Assert.False(EntitlementLicenseChecker.Remote.IsLicensed);
            // Local returns the same instance on each read.
            Assert.Same(EntitlementLicenseChecker.Local, EntitlementLicenseChecker.Local);
        }

        [Fact]
        public void LicenseManagersMadeByNameRefuse()
        {
            DatabaseConnection db = new DatabaseConnection { ConnectionString = "db" };
            foreach (ILicenseManager manager in new[] { LicenseFactory.MakeLicenseManager(), LicenseFactory.MakeLicenseManager("adam", "u", "p"), LicenseFactory.MakeLicenseManager("adam", "u", "p", db) })
            {
                Assert.False(manager.IsLicensed(LicenseKeys.Core));
                Assert.Empty(manager.GetAllLicenses());
                // Installing is refused as invalid, and usage checks throw because no license is
                // installed.
                Assert.Throws<LicenseInvalidException>(() => manager.InstallLicense("<license/>"));
                LicenseUsageDetails usage;
                Assert.Throws<LicenseNotInstalledException>(() => manager.HasLicenseCountExceeded(LicenseKeys.Core, out usage));
            }

            AssetMeteringData metering = new AssetMeteringData { Assets = new List<AssetData>() };
            foreach (IAssetLicenseManager assets in new[] { LicenseFactory.MakeAssetLicenseManager(), LicenseFactory.MakeAssetLicenseManager("s", "u", "p", db) })
            {
                Assert.Throws<LicenseNotInstalledException>(() => assets.Increment(metering));
                Assert.Empty(assets.GetAllMeteredAssets(LicenseKeys.Core));
            }
        }

        [Fact]
        public void AssetDataIsPopulatedOnlyWithEveryField()
        {
            Guid id = Guid.NewGuid();
            AssetData full = new AssetData { AssetID = id, AssetType = "Server", DisplayName = "host", Path = "/hosts/host", OStype = AssetData.OSType.WindowsServer };
            AssetData noOs = new AssetData { AssetID = id, AssetType = "Server", DisplayName = "other", Path = "/hosts/other" };
            Assert.True(full.IsPopulated());
            // Without OStype, the record does not count as populated.
            Assert.False(noOs.IsPopulated());
            // Equality ignores DisplayName, Path and OStype: these two share AssetID and AssetType
            // and compare equal, while a record with a different AssetID does not.
            Assert.Equal(full, noOs);
            Assert.NotEqual(full, new AssetData { AssetID = Guid.NewGuid() });

            AssetMeteringData metering = new AssetMeteringData { Assets = new List<AssetData> { full } };
            Assert.Equal(new[] { id }, metering.AssetIDs);
            // MeterCount is left out of License equality, but SerialID is compared
            // case-sensitively.
            Assert.Equal(new License { SerialID = "S1", Feature = "F" }, new License { SerialID = "S1", Feature = "F", MeterCount = 3 });
            Assert.NotEqual(new License { SerialID = "S1", Feature = "F" }, new License { SerialID = "s1", Feature = "F" });
        }
    }
}
