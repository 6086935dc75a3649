using System;
using System.Collections.Generic;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// Interface that declares the methods required to implement the functionality
  /// for the license management system.
  /// </summary>
  public interface ILicenseManager
  {
    /// <summary>
    /// Installs and persists a license in the CSM deployment.
    /// </summary>
    void InstallLicense(string slf);

    /// <summary>
    /// This method is the one that changes a file into a series of License Objects
    /// on which the rest of this class operates.
    ///
    /// This method allows you to split the file into parts before you install the license.
    /// This is done because for the SLF case, we need to find out what license type the license is for.
    /// For this specific information, we need to know if the sections in the License can be defined by
    /// a single integer which represents the feature or not. (See discussion of the LicenseVersionRange class
    /// and how it works.
    /// </summary>
    ///
    /// <param name="slf">A string containing the text of the license or half of the split license</param>
    /// <returns>The list of License Objects that are represented by the input license file.</returns>
    List<License> CreateLicenseObjects(string slf);

    /// <summary>
    /// This method can be used to validate existing licenses against some changed parameters.
    /// For example: If new assets are removed, the licensed LUs may be one too many for the
    /// allowed license count. 
    /// </summary>
    void ValidateExisting(String feature);

    /// <summary>
    /// This method gets all the licenses that exist in the system.
    /// </summary>
    /// <returns>List of license objects</returns>
    List<License> GetAllLicenses();

    /// <summary>
    /// This method gets all the licenses for a particular feature.
    /// </summary>
    /// <param name="feature">The feature for which you need the licenses</param>
    /// <returns>List of licenses</returns>
    List<License> GetAllLicenses(String feature);

    /// <summary>
    /// This method gets the latest license available for a feature.
    /// This is the license that will be in the Expired/Future Start/Current state.
    /// There can be at most only one license in this state. Licenses in other states
    /// can be gotten by using the GetAllLicenses method.
    /// </summary>
    /// <param name="feature">Name of the feature for which you want the latest license.</param>
    /// <returns>List<License> with 0 or 1 elements.</returns>
    List<License> GetLatestLicense(String feature);

    /// <summary>
    /// Method to check if a feature is licensed
    /// </summary>
    /// <param name="featureName">the feature name</param>
    /// <returns></returns>
    bool IsLicensed(String featureName);

    /// <summary>
    /// Method to check if a feature is metered
    /// </summary>
    /// <param name="featureName">the feature name</param>
    /// <returns></returns>
    bool IsLicenseMetered(String featureName);

    /// <summary>
    /// This method returns all the feature names that are metered by default.
    /// This is used when the caller does not care about a feature in particular
    /// </summary>
    /// <returns></returns>
    List<String> GetAllMeteredLicenseFeatureNames();

    /// <summary>
    /// Purge all expired licenses from memory.
    /// </summary>
    void PurgeExpiredLicensesFromCache();

    /// <summary>
    /// This method returns the aggregate details about usage for a particular license
    /// </summary>
    /// <param name="featureName">the feature name</param>
    /// <returns>The aggregate usage details</returns>
    LicenseUsageDetails GetLicenseUsage(String featureName, bool checkIfLicenseIsInstalled = true);

    /// <summary>
    /// Get license usage details for a given set of (black box) licenses.
    /// </summary>
    /// <param name="licenses">Set of licenses to compute aggregate usage.</param>
    /// <returns>Aggregate usage details.</returns>
    LicenseUsageDetails GetLicenseUsage(IEnumerable<License> licenses);

    /// <summary>
    /// This method provides a quick way to check if a self-metered license is in violation.
    /// 
    /// In addition to just returning a single bit of information, this function also supplies
    /// you with the count of licenses that are currently filled (percent usage) and the ones
    /// that are currently installed.
    /// </summary>
    /// <param name="feature">the feature name</param>
    /// <param name="licenseUsageDetails">required by self-meter manager for generating warning notifications in the log.</param>
    /// <returns>true if over limit, false otherwise</returns>
    bool HasLicenseCountExceeded(String feature, out LicenseUsageDetails licenseUsageDetails, bool checkIfLicenseIsInstalled = true);

    /// <summary>
    /// Method to get the product names(Attribute text1) based on license
    /// </summary>
    /// <param name="licence">license object</param>
    /// <returns></returns>
    List<String> GetProductNames(License licence);
  }
}
