/*
 * Turns offline device settings into offline Dante devices and is exported through MEF as one
 * shared instance. For each settings entry it takes the linked device settings and has the
 * extractor build a Dante device from them. It then passes that device, with the entry's
 * ever-browsed flag, to the adder. An entry with no linked settings, or one the extractor cannot
 * turn into a device, yields null.
 */
using System.ComponentModel.Composition.Hosting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
  /// <summary>
  /// Creates Offlines Dante Devices.
  /// </summary>
  [Export(typeof(IAppliesOfflineDevicesSettings))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class
    OfflineDevicesSettingsApplier
    : IAppliesOfflineDevicesSettings
  {
    [ImportingConstructor]
    private OfflineDevicesSettingsApplier(
      ActivatorSiteDatabaseEditor deviceExtractor,
      DiskHelperDatabaseEditor offlineDeviceAdder)
    {
      this.deviceExtractor = deviceExtractor;
      this.offlineDeviceAdder = offlineDeviceAdder;
    }

    #region Fields

    private readonly ActivatorSiteDatabaseEditor deviceExtractor;

    private readonly DiskHelperDatabaseEditor offlineDeviceAdder;

    #endregion

    #region IAppliesOfflineDevicesSettings Members

    /// <summary>
    /// Applies each entry in collection order and discards the per-entry results, so skipped
    /// entries go unnoticed here.
    /// </summary>
    public void ApplySettings(
      OfflineDeviceSettingsCollection settings)
    {
      foreach (OfflineDeviceSettings current in settings)
      {
        this.ApplySettings(current);
      }
    }

    public ISpecifiesOfflineDevice ApplySettings(
      OfflineDeviceSettings offlineDeviceSettings)
    {
      DeviceSettings dev =
        offlineDeviceSettings.LinkedDeviceSettings;
      // Without linked settings there is nothing to extract from.
      if (dev == null)
      {
        return null;
      }

      var danteDevice = this.deviceExtractor.ExtractControl(dev);
      if (danteDevice == null)
      {
        return null;
      }

      // Returns the adder's result unchanged.
      return this.offlineDeviceAdder.AddDanteDevice(
        danteDevice,
        offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
    }

    #endregion
  }
}
