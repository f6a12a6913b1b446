/*
 * Builds LiveDanteExpansionDeviceDriver instances for hosts. It reports the classification it was
 * given and the driver type it produces. CreateDevice is the protected hook that constructs each
 * driver for a host and an index.
 */
#region

using System;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace LiveDanteExpansion.Driver
{
  /// <summary>
  ///   Manufactures instances of LiveDanteExpansionDeviceDriver
  /// </summary>
  internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
  {
    private readonly LiveDanteExpansionDeviceClassification deviceClassification;

    /// <summary>
    /// The classification is stored without checks, so a null would be handed back as is by
    /// DeviceClassification.
    /// </summary>
    internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification deviceClassification)
    {
      this.deviceClassification = deviceClassification;
    }

    /// <summary>
    /// Exposes the stored derived classification through its base type DanteDeviceClassification.
    /// </summary>
    public override DanteDeviceClassification DeviceClassification
    {
      get { return deviceClassification; }
    }

    public override Type DeviceType
    {
      get { return typeof(LiveDanteExpansionDeviceDriver); }
    }

    protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
    {
      // Each call returns a new driver, and no instance is cached or reused.
      return new LiveDanteExpansionDeviceDriver(host, indexOnHost);
    }
  }
}
