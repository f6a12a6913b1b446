/*
 * Device driver factory for the base ZenleLin model, mirroring BookmarkStream except for the
 * driver type: it reports the classification it was given and builds a new SelectionResolver for
 * each host slot.
 */
using System;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace ZenleLin.Driver
{
  internal class DeploymentResolver : DeviceDriverFactory
  {
    private readonly DanteDeviceClassification _classification;
    internal DeploymentResolver(ZenleLinDeviceClassification classification)
    {
      _classification = classification;
    }
    public override DanteDeviceClassification DeviceClassification { get { return _classification; } }
    public override Type DeviceType { get { return typeof(SelectionResolver); } }

    /// <summary>
    /// A new driver is created per call, tied to the given host and index.
    /// </summary>
    protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
    {
      return new SelectionResolver(host, indexOnHost);
    }
  }
}
