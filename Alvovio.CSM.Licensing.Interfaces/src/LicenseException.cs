/*
 * Defines five licensing failure exceptions: expired, license file already installed, not
 * installed, invalid, and usage limit overflow. Each one follows the standard exception pattern,
 * with parameterless, message and message-plus-inner constructors. Each also has the protected
 * serialization constructor. Together with the Serializable attribute, that lets instances be
 * serialized and rebuilt by the runtime.
 */
namespace Alvovio.CSM.Licensing
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public class LicenseExpiredException : Exception
  {
    public LicenseExpiredException()
    {
    }

    public LicenseExpiredException(string message)
      : base(message)
    {
    }

    public LicenseExpiredException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// The runtime calls this constructor when deserializing. Removing it would break
    /// round-tripping of this Serializable exception.
    /// </summary>
    protected LicenseExpiredException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    { }
  }
  [Serializable]
  public class LicenseFileAlreadyExistsException : Exception
  {
    public LicenseFileAlreadyExistsException()
    {
    }

    public LicenseFileAlreadyExistsException(string message)
      : base(message)
    {
    }

    public LicenseFileAlreadyExistsException(string message, Exception inner)
      : base(message, inner)
    {
    }

    protected LicenseFileAlreadyExistsException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    { }
  }
  [Serializable]
  public class LicenseNotInstalledException : Exception
  {
    public LicenseNotInstalledException()
    {
    }

    public LicenseNotInstalledException(string message)
      : base(message)
    {
    }

    public LicenseNotInstalledException(string message, Exception inner)
      : base(message, inner)
    {
    }

    protected LicenseNotInstalledException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    { }
  }

  [Serializable]
  public class LicenseInvalidException : Exception
  {
    public LicenseInvalidException() { }

    public LicenseInvalidException(string message)
      : base(message) { }

    public LicenseInvalidException(string message, Exception inner)
      : base(message, inner) { }

    protected LicenseInvalidException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context) { }

  }

  /// <summary>
  /// It has the same shape as the other four. Of these five types, it is the only one not named in
  /// a FaultContract on ILicenseService.
  /// </summary>
  [Serializable]
  public class LicenseUsageLimitOverflowException : Exception
  {
    public LicenseUsageLimitOverflowException() { }

    public LicenseUsageLimitOverflowException(string message)
      : base(message) { }

    public LicenseUsageLimitOverflowException(string message, Exception inner)
      : base(message, inner) { }

    protected LicenseUsageLimitOverflowException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context) { }
  }
}
