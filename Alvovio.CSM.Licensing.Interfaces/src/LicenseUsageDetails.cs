using System;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// This class holds the details about usage details about licenses
  /// </summary>
  public class LicenseUsageDetails
  {
    /// <summary>
    /// Maximum usage of self metered licensed that are 'IN' for the user.
    /// </summary>
    public UInt32 MaximumAllowableCount { get; set; }

    /// <summary>
    /// Currently consumed meters by the user.
    /// </summary>
    public UInt32 ConsumedCount { get; set; }
  }
}
