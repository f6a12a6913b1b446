/*
 * Specialises DeviceTerminalStreamsBuilder for one Dante device driver and configuration pair. The
 * local TDM terminal is derived from the driver's network host ID as the MADI terminal at this
 * expansion device, and this happens before the base constructor runs. The static streams provider
 * creates one of these for each pair.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LiveDanteExpansionDualDomainDeviceTerminalStreamsBuilder :
        DeviceTerminalStreamsBuilder
    {
        public LiveDanteExpansionDualDomainDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration) :
            base(danteDeviceDriver,
                GetLocalTdmTerminal(danteDeviceDriver),
                dualDomainDeviceConfiguration)
        {
        }

        private static Terminal GetLocalTdmTerminal(
            DanteDeviceDriver danteDeviceDriver)
        {
            Host host = danteDeviceDriver.NetHost;
            // A driver without a NetHost throws here, so no builder is created for it.
            if (host == null)
                throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver));
            return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
