/*
 * Device driver factory for the SRC model: it reports the classification passed to its constructor
 * and builds a new NetworkList driver for each host slot it is asked to fill.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace ZenleLin.Driver
{
  internal class BookmarkStream : DeviceDriverFactory
  {
    private readonly DanteDeviceClassification _classification;
    internal BookmarkStream(ZenleLinSrcDeviceClassification classification)
    {
      _classification = classification;
    }
    public override DanteDeviceClassification DeviceClassification { get { return _classification; } }
    public override System.Type DeviceType { get { return typeof(NetworkList); } }

    /// <summary>
    /// Each call returns a fresh driver bound to the given host and index; no instance is reused.
    /// </summary>
    protected override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
    {
      return new NetworkList(host, indexOnHost);
    }
  }
}
