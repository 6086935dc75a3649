/*
 * Named float markers, one for each license generation.
 */
namespace Alvovio.CSM.Licensing
{
  public class LicenseVersion
  {
    public static readonly float CheckovLicenseVersion = 0.0f;
    public static readonly float EnzoLicenseVersion = 11.0f;
    public static readonly float ViperLicenseVersion = 12.0f;
  }
}
