using System;
using System.Collections.Generic;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// Interface that declares the methods required to implement the functionality
  /// for the Lifetime scoped license.
  /// </summary>
  public interface IAssetLicenseManager
  {
    /// <summary>
    /// Increment the counter for a feature license
    /// </summary>
    void Increment(AssetMeteringData assetMeteringData);

    /// <summary>
    /// Decrement the counter for a feature license
    /// </summary>
    void Decrement(AssetMeteringData assetMeteringData);

    /// <summary>
    /// Method to get the list of all the assets that are currently
    /// current licensed against a feature.
    /// </summary>
    /// <param name="feature">Feature for which to get licenses for.</param>
    /// <returns>List of AssetIDs of the assets</returns>
    List<Guid> GetAllMeteredAssets(string feature);

    /// <summary>
    /// Gets the type of the license that is licensing all these assets.
    /// </summary>
    /// <param name="assetMeteringData"></param>
    /// <returns>List of License Types</returns>
    List<String> GetAllLicenseTypeFromScope(AssetMeteringData assetMeteringData);
  }
}
