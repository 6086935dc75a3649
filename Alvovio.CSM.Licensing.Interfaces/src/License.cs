using System;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// This is a general class used to abstract away the details of the Serial License File data.
  /// This data is present in certain stored procedures and could potentially go under-tested.
  /// Please look at this class and do not add any license specific logic to this class. It is
  /// a mere container.
  /// </summary>
  public class License : IEquatable<License>
  {
    public License()
    { }

    public String SerialID { get; set; }

    public string Serial_Number { get; set; }

    public bool IsExpired { get; set; }

    public bool IsFutureStart { get; set; }

    /// <summary>
    /// Unsigned, so a meter count can never be negative.
    /// </summary>
    public UInt32 MeterCount { get; set; }

    public Boolean DoesExpire { get; set; }

    public String Feature { get; set; }

    public String Version { get; set; }

    public DateTime ExpirationDate { get; set; }

    public bool IsInWarningPeriod { get; set; }

    public bool IsInGrace { get; set; }

    public Int32 ExpiresInDays { get; set; }

    public bool HasUnlimitedLicenseCount { get; set; }

    #region Equality logic for License.
    public bool Equals(License other)
    {
      return EqualsImpl(other);
    }

    public override bool Equals(object obj)
    {
      var other = obj as License;
      if (other == null)
        return false;

      return EqualsImpl(other);
    }

    /// <summary>
    /// Hashes only SerialID, which is one of the fields Equals compares, so equal licenses always
    /// hash alike. Licenses that share a SerialID but differ in Feature land in the same bucket.
    /// </summary>
    public override int GetHashCode()
    {
      return SerialID.GetHashCode();
    }

    private bool EqualsImpl(License other)
    {
      // SerialID is compared ordinally, so case matters. Feature uses ordinary string equality.
      // Dates, counts and flags play no part in equality.
      return string.CompareOrdinal(SerialID, other.SerialID) == 0 &&
              Feature == other.Feature;
    }
    #endregion
  }
}
