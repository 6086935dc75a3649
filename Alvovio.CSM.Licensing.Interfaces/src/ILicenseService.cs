using System;
using System.Collections.Generic;
using System.ServiceModel;
using Alvovio.CSM.Business.Shared;
using Alvovio.CSM.IntegrationServices.Support;
using Alvovio.CSM.Business.Shared.Validation;
using System.Xml.Serialization;

namespace Alvovio.CSM.Licensing
{
  /// <summary>
  /// The XmlEnum attributes serialize each member as its number string. Renaming a member keeps the
  /// wire form, while renumbering breaks exchanged or stored values.
  /// </summary>
  public enum LicensedFeature
  {
    [XmlEnum("0")]
    DataCollectionOnOperatingSystems = 0,
    
    [XmlEnum("1")]
    DataCollectionOnDatabases,

    [XmlEnum("2")]
    AS400,

    [XmlEnum("3")]
    DataCollectionOnWindowsDesktops,

    /// <summary>
    /// The enum value and the XmlEnum string must agree. A new member needs the next free number in
    /// both places.
    /// </summary>
    [XmlEnum("4")]
    DataCollectionOnNetworkDevices
  }

  /// <summary>
  /// Hosts the service under the relative URI "Licensing" with the TCP binding customizer, and not
  /// as a public endpoint.
  /// </summary>
  [IntegrationBridgeAttribute(ServiceConstants.RelativeURI, ServiceConstants.ServiceImplementation, IsPublic = false,
      BaseTargetNamespace = ServiceConstants.BaseTargetNamespace, Customizer = ServiceConstants.TcpChannnelCustomizer)]
  [ServiceContract(Namespace = ServiceConstants.LicenseServiceNamespace)]
  public interface ILicenseService
  {
    /// <summary>
    /// The fault contracts list the exceptions clients receive as typed faults. Any other exception
    /// reaches the client as a generic fault.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseNotInstalledException))]
    void ValidateLicensesForFeature(string feature);

    /// <summary>
    /// Checks the license count quickly and in one call. This is
    /// to be used by self-metered manager. It uses the output
    /// parameter to pass up the license usage details and warning 
    /// messages should arise out of the license count usage being
    /// exceeded.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseNotInstalledException))]
    bool HasLicenseCountExceeded(string feature, out LicenseUsageDetails licenseUsageDetails);

    /// <summary>
    /// Obtains license usage details. Not to be used for any other purpose except
    /// the warning generation from out of compliance scenarios.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseNotInstalledException))]
    LicenseUsageDetails GetLicenseUsage(string featureName);

    /// <summary>
    /// Obtains license usage details for a given set of (black box) licenses.
    /// </summary>
    [OperationContract]
    LicenseUsageDetails GetLicenseUsageByGivenLicenses(IEnumerable<License> licenses);

    /// <summary>
    /// This method installs a license that you supply.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseFileAlreadyExistsException))]
    [FaultContract(typeof(LicenseInvalidException))]
    void InstallLicense(String slf);

    /// <summary>
    /// Called by UI to determine all licenses
    /// </summary>
    [OperationContract]
    List<License> GetAllLicenses();

    /// <summary>
    /// Determines if a feature is licensed.
    /// </summary>
    /// <param name="featureName">name of feature, which might be a valid Steward tag or a license text-string.</param>
    /// <returns>True if feature is currently licensed.</returns>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    bool IsLicensed(String featureName);

    /// <summary> 
    /// Determines if a feature can be metered.
    /// </summary>
    /// <param name="featureName">name of feature, which might be a valid Steward tag or a license text-string.</param>
    /// <returns>True if we can meter the feature.</returns>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    bool IsLicenseMetered(String featureName);

    /// <summary>
    /// This method takes an slf file and breaks down it's information into a fully inspectable object.
    /// This is implemented because of a problem where the client couldn't get back the details of the
    /// license except within the installLicense method, and only that bool value.
    /// </summary>
    /// <param name="slf">File and it's entire content (as a string) that we obtained from the ELU.</param>
    /// <returns>A licenses object.</returns>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseInvalidException))]
    [FaultContract(typeof(LicenseFileAlreadyExistsException))]
    List<License> CreateLicenseObjects(String slf);

    /// <summary>
    /// Gets the latest license available for a feature.
    /// </summary>
    /// <param name="feature">Feature name for the license</param>
    /// <returns>Latest License record</returns>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseNotInstalledException))]
    List<License> GetLatestLicense(string feature);

    /// <summary>
    /// Service call to get all the licenses.
    /// </summary>
    /// <param name="feature"></param>
    /// <returns></returns>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    [FaultContract(typeof(LicenseExpiredException))]
    [FaultContract(typeof(LicenseNotInstalledException))]
    List<License> GetAllLicensesByFeature(String feature);

    /// <summary>
    /// Service call to get all product names from licenses
    /// </summary>
    /// <param name="licence"></param>
    /// <returns></returns>
    [OperationContract]
    [FaultContract(typeof(InvalidArgumentError))]
    [FaultContract(typeof(LicenseInvalidException))]
    List<string> GetProductNames(License licence);
        
      /// <summary>
      /// Unlike GetProductNames, this takes raw license text and a feature name and returns a
      /// single name.
      /// </summary>
      [OperationContract]
      [FaultContract(typeof(InvalidArgumentError))]
      [FaultContract(typeof(LicenseInvalidException))]
      string GetProductName(string licenseText, string featureName);
  }
}
