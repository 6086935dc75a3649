/*
 * Serializable holder pairing a database connection string with a command timeout.
 */
namespace Alvovio.CSM.Licensing
{
  using System;

  [Serializable]
  public class DatabaseConnection
  {
    public String ConnectionString
    {
      get; set;
    }
    public int CommandTimeOut
    {
      get; set;
    }
  }
}
