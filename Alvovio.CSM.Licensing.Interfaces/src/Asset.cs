/*
 * Describes assets to be metered against licenses. AssetData holds one asset's identity, kind and
 * OS type. AssetMeteringData bundles a list of them with the user running the job and exposes
 * their IDs.
 */
namespace Alvovio.CSM.Licensing
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class AssetData
  {
    public Guid AssetID
    { get; set; }

    public String AssetType
    { get; set; }

    public String DisplayName
    { get; set; }

    public String Path
    { get; set; }

		public String DN
		{ get; set; }

    /// <summary>
    /// Returns true only when type, display name and path are non-empty, the ID is not Guid.Empty
    /// and the OS type has been set; DN is not checked.
    /// </summary>
    public bool IsPopulated()
    {
      if (string.IsNullOrEmpty(AssetType) == false
        && string.IsNullOrEmpty(DisplayName) == false
        && string.IsNullOrEmpty(Path) == false
        && AssetID != Guid.Empty // This is synonymous with string.IsNullOrEmpty(AssetID)
				&& OStype != OSType.Uninitialized)
        return true;
      return false;
    }

	public enum OSType : byte
	{ 
		Uninitialized = 0,
		WindowsServer = 1,
		WinDesktop = 2,
		Other = 3
	}

	public OSType OStype
	{ 
		get; set;
	}

    /// <summary>
    /// Equality rests on AssetID alone, so two records with different names but the same ID compare
    /// equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (((AssetData)obj).AssetID.Equals(this.AssetID))
        return true;
      return false;
    }
  }

  public class AssetMeteringData
  {
    public List<AssetData> Assets
    {
      get; set;
    }

    /// <summary>
    /// The projection is deferred, so enumerating it reflects the contents of Assets at that
    /// moment.
    /// </summary>
    public IEnumerable<Guid> AssetIDs
    {
      get
      {
        return Assets.Select(assetData => assetData.AssetID);
      }
    }

    public string JobUser
    {
      get; set;
    }
  }
}
