/*
 * Creates licensing manager implementations by late binding. Each Make method names a concrete
 * type in the Alvovio.CSM.Licensing assembly and passes it to BuildType. BuildType resolves the
 * type at run time and calls the constructor that matches the supplied arguments. Callers
 * therefore depend only on the IAssetLicenseManager and ILicenseManager interfaces, not on the
 * implementing assembly at compile time. The result is cast to the interface, so a type that does
 * not implement it fails with InvalidCastException.
 */
namespace Alvovio.CSM.Licensing
{
  using System;

  public class LicenseFactory
  {
    /// <summary>
    /// These are joined with the assembly name only at run time, so renaming an implementation type
    /// silently requires updating these strings.
    /// </summary>
    const string _userLicenseManagerTypeName = "Alvovio.CSM.Licensing.UserLicenseManager";
    const string _licenseManagerTypeName = "Alvovio.CSM.Licensing.LicenseManager";
    const string _assetLicenseManagerTypeName = "Alvovio.CSM.Licensing.AssetLicenseManager";
    
    const string _licensingImplementationAssemblyName = "Alvovio.CSM.Licensing";
    
    public static IAssetLicenseManager MakeAssetLicenseManager()
    {
      // A null argument array selects the parameterless constructor.
      return (IAssetLicenseManager)BuildType(_assetLicenseManagerTypeName, _licensingImplementationAssemblyName, null);
    }

    public static IAssetLicenseManager MakeAssetLicenseManager(
        String serverName,
        String userName,
        String password,
        DatabaseConnection databaseConnection
        )
    {
      return (IAssetLicenseManager)BuildType(_assetLicenseManagerTypeName, 
        _licensingImplementationAssemblyName, 
        new object[] { serverName, userName, password, databaseConnection });
    }

    public static ILicenseManager MakeLicenseManager()
    {
      return (ILicenseManager)BuildType(_licenseManagerTypeName, _licensingImplementationAssemblyName, null);
    }

    public static ILicenseManager MakeLicenseManager(
        String ADAMServerName,
        String userName,
        String password
        )
    {
      return (ILicenseManager)BuildType(_licenseManagerTypeName,
        _licensingImplementationAssemblyName,
        new object[] { ADAMServerName ,userName, password});
    }

    public static ILicenseManager MakeLicenseManager(
        String ADAMServerName,
        String userName,
        String password,
        DatabaseConnection databaseConnection
        )
    {
      return (ILicenseManager)BuildType(_licenseManagerTypeName,
        _licensingImplementationAssemblyName,
        new object[] { ADAMServerName, userName, password, databaseConnection });
    }

    #region Helper Methods To Build Various Classes

    /// <summary>
    /// Builds a name such as "Alvovio.CSM.Licensing.LicenseManager, Alvovio.CSM.Licensing" and
    /// constructs an instance. The overload is chosen by the runtime types of args, and NonPublic
    /// lets a non-public constructor be picked. Exceptions thrown inside the constructor arrive
    /// wrapped in TargetInvocationException.
    /// </summary>
    private static object BuildType(String typeName, String asmName, object[] args)
    {
      // Passing true makes GetType throw when the type or assembly cannot be found, rather than
      // returning null.
      var type = Type.GetType(string.Format("{0}, {1}", typeName, asmName), true);

      // If not found, we just fail.
      return type.InvokeMember(null,
        System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                                null, null, args);
    }

    private static object InvokeMethod(String methodName, String typeName, String asmName, object[] args, object targetObject)
    {
      var type = Type.GetType(string.Format("{0}, {1}", typeName, asmName));

      var constructor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                                  null, Type.EmptyTypes, null);

      return constructor.Invoke(targetObject, args);
    }
    #endregion
  }
}
