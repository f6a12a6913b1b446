/*
 * Builds device terminal streams for an LDE device, giving the base builder the remote MADI
 * terminal derived from the driver's network host ID.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        public LdeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(danteDeviceDriver, BuildRemoteMadiTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
        }

        private static Terminal BuildRemoteMadiTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var netHost = danteDeviceDriver.NetHost;

            // The remote terminal needs the host ID, so a missing network host throws
            // ArgumentException from the constructor before the base constructor runs.
            if (netHost == null)
            {
                throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }

            return netHost.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
