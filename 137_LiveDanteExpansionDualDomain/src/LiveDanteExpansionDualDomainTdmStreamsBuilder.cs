/*
 * Builds terminal streams for the expansion device from its Dante driver and a dual-domain
 * channels configuration. It gives DeviceTerminalStreamsBuilder a MADI terminal derived from the
 * device's host domain address, and it is created directly rather than exported.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DualDomainRouting;

namespace LiveDanteExpansion.DualDomain;

internal sealed class LiveDanteExpansionDualDomainTdmStreamsBuilder : DeviceTerminalStreamsBuilder
{
    public LiveDanteExpansionDualDomainTdmStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
        ISpecifiesDualDomainChannelsConfiguration channelsConfiguration)
        : base(danteDeviceDriver, BuildMadiTerminal(danteDeviceDriver), channelsConfiguration) {}

    /// <summary>
    /// Static because it runs inside the base constructor call; a driver with no host domain fails
    /// construction with an ArgumentException naming the driver parameter.
    /// </summary>
    private static Terminal BuildMadiTerminal(DanteDeviceDriver danteDeviceDriver)
    {
        var host = danteDeviceDriver.TestComponentAndTestStream;

        if (host == null)
            throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver));

        return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
    }
}
