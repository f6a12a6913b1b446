using System;
using System.Collections.Generic;

namespace MeterDataManager
{
  /// <summary>
  /// Contains the JSON object returned by a request for the MDM meter data endpoints.
  /// </summary>
  sealed class ConditionFactorySymbolSite : EventArgs
  {
    /// <summary>
    /// Stored as given, not copied, so the caller's later changes are visible.
    /// </summary>
    readonly HashSet<string> _meterDataEndpoints;

    public ConditionFactorySymbolSite( HashSet<string> meterDataEndpoints )
    {
      this._meterDataEndpoints = meterDataEndpoints;
    }

    public HashSet<string> MeterDataEndpoints => _meterDataEndpoints;
  }
}
