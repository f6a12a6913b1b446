/*
 * Base for appliers of offline device settings: applying a single settings object throws
 * NotSupportedException, while applying a whole collection does nothing.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;
using PRIRORA.NetworkTypes.IODevice;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  internal abstract class WindowOptionsMethodTree : IAppliesOfflineDevicesSettings
  {
    protected WindowOptionsMethodTree() { }

    ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings outputCollection)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The empty body accepts any collection, null included, and returns without error or effect.
    /// </summary>
    void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection outputCollection)
    {
    }
  }
}
