/*
 * Supplies constants for the hosting attributes on ILicenseService: the relative URI, the
 * implementation type name, both namespaces and the TCP binding customizer. They must be const
 * because attribute arguments have to be compile-time constants.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// Constants used to expose and address the licensing service.
  /// </summary>
  internal class ServiceConstants
  {
    public const string RelativeURI = "Licensing";

    public const string ServiceImplementation = "Alvovio.CSM.Licensing.LicensingService, Alvovio.CSM.Licensing";

    public const string BaseTargetNamespace = "http://www.alvovio.com/CSM/Licensing";

    public const string TcpChannnelCustomizer = "Alvovio.CSM.Business.Shared.CustomiseTcpBinding, Alvovio.CSM.Business.Shared";

    public const string LicenseServiceNamespace = "http://www.alvovio.com/CSM/Licensing/LicenseService";
  }
}
