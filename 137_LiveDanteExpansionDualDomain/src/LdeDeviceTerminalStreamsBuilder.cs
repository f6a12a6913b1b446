/*
 * Specialises DeviceTerminalStreamsBuilder for an LDE device by giving it the MADI terminal
 * derived from the driver's host address.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LdeDeviceTerminalStreamsBuilder
        : DeviceTerminalStreamsBuilder
    {
        public LdeDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(
                danteDeviceDriver,
                BuildMadiTerminal(danteDeviceDriver),
                dualDomainDeviceConfiguration)
        {
        }

        /// <summary>
        /// Runs inside the base-constructor argument list, so it must be static. A driver without
        /// NetHost throws ArgumentException before the base constructor runs.
        /// </summary>
        private static Terminal BuildMadiTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var host = danteDeviceDriver.NetHost;
            if (host == null)
            {
                throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }

            // The terminal is the host ID paired with the fixed TDM connection instance that
            // HostExtensions uses.
            return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
