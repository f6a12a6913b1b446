/*
 * Builds terminal streams for one Dante device driver and its dual-domain configuration, giving
 * the base class the MADI terminal derived from the device's host ID.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        public LdeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(danteDeviceDriver, GetMadiTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
        }

        private static Terminal GetMadiTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            Host danteDeviceHost = danteDeviceDriver.NetHost;
            // This is done in a static method because its result is a base constructor argument. A
            // driver without a host domain fails with ArgumentException before the base
            // constructor runs.
            if (danteDeviceHost == null)
                throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver));

            return danteDeviceHost.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
