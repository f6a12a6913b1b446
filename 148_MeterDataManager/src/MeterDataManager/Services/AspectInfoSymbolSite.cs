using System;
using PRIRORA.MeterDataManager.Services;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;


namespace MeterDataManager.Services
{
  /// <summary>
  /// MeterDataManager implementation of the IMeterEndpointService service.
  /// </summary>
  internal class AspectInfoSymbolSite : MeterDataEndpointService, IMeterDataDistributorService, IMeterEndpointService, IKeepAlive
  {
    // Version number of interface last time it was changed.
    const int cInterfaceVersion = 1;

    public AspectInfoSymbolSite()
    {
    }

    /// <summary>
    /// Return version number.
    /// Name of the method must not change (and thus IMeterDataDistributorService) without changing constant in Utils.
    /// </summary>
    public int MeterDataDistributorServiceVersion()
    {
      return cInterfaceVersion;
    }
  }
}
