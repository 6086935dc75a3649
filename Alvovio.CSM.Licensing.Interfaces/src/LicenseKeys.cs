using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// This class is the collection of all constants for known license keys to Enzo.
  /// This will be useful when we move away from checking licenses just by seeing what features
  /// they contain to checking by using these constants as keys.
  /// </summary>
  public class LicenseKeys
  {
    /// <summary>
    /// Key for license file contains the products shipped by LU 11.0 Windows Team
    /// </summary>
    public static readonly string Core = "CCS Core";
    /// <summary>
    /// These are key names as they appear in the new license file. Changing a string breaks
    /// matching against installed licenses.
    /// </summary>
    public static readonly string Databases = "CCS Database";
    public static readonly string Server = "CCS Server";
    public static readonly string PolicyManager = "CCS Policy Manager";
    public static readonly string RiskManager = "CCS Risk Manager";
    public static readonly string Entitlements = "CCS Entitlement";
    public static readonly string RAMISOQuestionaire = "RAM ISO Questionnaire";
    public static readonly string PMISOServerAddON = "BV PM ISO Server add-on";
    public static readonly string ESMProduct = "ESMProduct";
    public static readonly string StandardsISOContent = "CCS Standard Manager ISO Server Add-on";
    public static readonly string CCSMaintainence = "CCS Maintenance";
    public static readonly string RAMQuestionnnaire = "CCS Assessment Manager";
    public static readonly string HealthcareSecurityContent = "CCS Healthcare Security Content";
    public static readonly string CCSUser = "CCS User";
    public static readonly string CCSNetworkDevices = "CCS Network Devices";

    /// <summary>
    /// This dictionary is the mapping between a key in a CLN (old) license file
    /// to new key in the ENZO license file.
    /// </summary>
    private static Dictionary<String, String> _mapC1ToEnzoLicenseKeys = new Dictionary<String, String>(StringComparer.InvariantCultureIgnoreCase)
               {
                   {C1LicenseKeys.Core, Core},
                   {C1LicenseKeys.Entitlements, Entitlements},
                   {C1LicenseKeys.PolicyManager, PolicyManager},
                   {C1LicenseKeys.RAMISOQuestionaire, RAMISOQuestionaire},
                   {C1LicenseKeys.PMISOServerAddON, PMISOServerAddON},
               };

    /// <summary>
    /// Method that returns for you the corresponding key for an existing key in a CLN license file. Currently only a few
    /// license keys are known to change and we know of the corresponding key for the same in the Enzo License File.
    /// </summary>
    /// <param name="licenseKey">Existing CLN license key</param>
    /// <returns>New Enzo license key</returns>
    public static String MapToEnzoLicenseKey(String licenseKey)
    {
      // The lookup ignores case, so "ccs_core" maps to "CCS Core".
      if (_mapC1ToEnzoLicenseKeys.Keys.Contains(licenseKey, StringComparer.InvariantCultureIgnoreCase))
      {
        return _mapC1ToEnzoLicenseKeys[licenseKey];
      }
      // Keys with no mapping come back unchanged, so the method can be applied to keys already in
      // the new form. For example, "CCS Core" returns "CCS Core".
      return licenseKey;
    }

    /// <summary>
    /// Method that does string comparison between two license keys. 
    /// We have a Method to unify this type of comparison. Current implementation is ignoring the case. 
    /// If we want to change to case sensitive comparison we can do so in this method.
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <returns></returns>
    public static bool AreLicenseKeysEqual(string first,string second)
    {
      // Compares with invariant culture and ignores case. A null first argument throws. A null
      // second argument gives false.
      return first.Equals(second, StringComparison.InvariantCultureIgnoreCase);
    }
  }

  /// <summary>
  /// Key names from the older license file format. RAMISOQuestionaire and PMISOServerAddON are the
  /// same strings as their new keys, so mapping leaves them as they are.
  /// </summary>
  public class C1LicenseKeys
  {
        public static readonly string Core = "CCS_Core";
        public static readonly string PolicyManager = "BV PM Managed User license";
        public static readonly string Entitlements = "CCS_Entitlements";
        public static readonly string RAMISOQuestionaire = "RAM ISO Questionnaire";
        public static readonly string PMISOServerAddON = "BV PM ISO Server add-on";
    }
}
