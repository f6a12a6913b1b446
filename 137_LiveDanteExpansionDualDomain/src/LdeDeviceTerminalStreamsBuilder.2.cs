/*
 * Builds terminal streams for a Dante device driver and a dual-domain configuration, and passes
 * the base builder a MADI terminal built from the driver's network host ID. Construction throws
 * ArgumentException when the driver has no network host.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DualDomainRouting;
using System;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain {
  sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder {
    public LdeDeviceTerminalStreamsBuilder(
        DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
      : base(danteDeviceDriver, BuildRemoteMadiTerminal(danteDeviceDriver), dualDomainDeviceConfiguration) { }

    /// <summary>
    /// Must be static because it runs inside the base constructor call, before the instance exists.
    /// </summary>
    static Terminal BuildRemoteMadiTerminal(DanteDeviceDriver danteDeviceDriver) {
      var host = danteDeviceDriver.NetHost;
      if (host == null) {
        throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver));
      }
      return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
    }
  }
}
