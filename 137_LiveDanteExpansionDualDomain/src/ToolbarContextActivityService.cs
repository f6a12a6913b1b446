/*
 * Builds terminal streams for a Dante device used as an LDE dual-domain device, giving the base
 * builder a MADI terminal derived from the host ID of the device's network host.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;

    using PRIRORA.DualDomainRouting;

    using PRIRORA.TempestDante.IODevice;

    using PRIRORA.LiveDanteExpansion.DualDomain;

    internal sealed class ToolbarContextActivityService : DeviceTerminalStreamsBuilder
    {
        public ToolbarContextActivityService(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDevice)
            : base(danteDeviceDriver, BuildMadiTerminal(danteDeviceDriver), dualDomainDevice)
        {
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// </summary>
        private static Terminal BuildMadiTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            Host host = danteDeviceDriver.NetHost;
            // A device without a host fails construction with ArgumentException before the base
            // builder is created.
            if (host == null)
            {
                throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }

            HostID hostId = host.Address.HostID;
            return hostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
