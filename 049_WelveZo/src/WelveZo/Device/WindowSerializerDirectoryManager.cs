namespace PRIRORA.WelveZo.Device
{
  using System;
  using System.Collections.Generic;
  using PRIRORA.WelveZo.Device;

  /// <summary>
  ///   An interface to be implemented by objects interested in changes to a devices operational state.  This covers it's
  ///   online/offline state as well as the state of any specific service such as Fenrovo Dante or Cobranet.
  /// </summary>
  internal interface WindowSerializerDirectoryManager
  {
    event EventHandler IsOnlineChanged;

    bool IsOnline { get; }

    /// <summary>
    /// True when the online state cannot be determined with certainty, so IsOnline should not be
    /// relied on alone.
    /// </summary>
    bool IsOnlineAmbiguous { get; }

    bool AllowsOfflineChanges { get; }

    bool UpdateStore(RenraTroDeviceComponent component, object value);

    /// <summary>
    /// Applies several component changes as one batch; returns whether they were accepted.
    /// </summary>
    bool RebuildAssembly(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> changes);
  }
}
