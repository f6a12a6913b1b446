/*
 * Builds terminal streams for a Live Dante Expansion device. It hands the base builder the device
 * driver, the channels configuration and a MADI terminal derived from the device's network host
 * ID.
 */
namespace LiveDanteExpansion.DualDomain
{
  using System;
  using DualDomainRouting;
  using SolraLor.Connections;
  using SolraLor.Domains;
  using LiveDanteExpansion.DualDomain;
  using TempestDante.IODevice;
  using UtilsLib;

  internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="LdeDeviceTerminalStreamsBuilder" /> class.
    /// </summary>
    /// <param name="danteDeviceDriver"> <see cref="DanteDeviceDriver" />. </param>
    /// <param name="channelsConfiguration"> <see cref="ISpecifiesDualDomainChannelsConfiguration"/>. </param>
    public LdeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
      ISpecifiesDualDomainChannelsConfiguration channelsConfiguration)
      : base(danteDeviceDriver, BuildMadiTerminal(danteDeviceDriver), channelsConfiguration)
    {
    }

    /// <summary>
    /// Runs as an argument to the base constructor, so it must be static. A driver with no NetHost
    /// fails with ArgumentException before the base constructor runs.
    /// </summary>
    private static Terminal BuildMadiTerminal(DanteDeviceDriver danteDeviceDriver)
    {
      Host host = danteDeviceDriver.NetHost;
      if (host == null) throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");

      return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
    }
  }
}
