/*
 * Plain pair of float bounds for a span of license versions. The constructor stores them without
 * checking their order.
 */
namespace Alvovio.CSM.Licensing
{
  public class LicenseVersionRange
  {
    public float LowerLimit
    {
      get; set;
    }

    public float UpperLimit
    {
      get; set;
    }

    public LicenseVersionRange(float lowerLimit, float upperLimit)
    {
      LowerLimit = lowerLimit;
      UpperLimit = upperLimit;
    }
  }
}
