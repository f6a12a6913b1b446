/*
 * Lists the bridge's known contract versions, and History yields only version 2.0.
 */
namespace PRIRORA.XLightBridge
{
  using PRIRORA.WelveZo;
  using System.Collections.Generic;
  public static class ContractVersions
  {
    public static readonly Version VersionTwoPointZero = new Version(2, 0);

    /// <summary>
    /// An iterator, so each enumeration starts over and yields the same shared Version object.
    /// </summary>
    public static IEnumerable<Version> History
    {
      get
      {
        yield return VersionTwoPointZero;
      }
    }
  }
}
