/*
 * Builds device terminal streams for an LDE. It hands the base builder a local terminal that the
 * Dante driver's host ID builds as the MADI terminal at the LiveDanteExpansion device.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    ///     Decorates a <see cref="DeviceTerminalStreamsBuilder" /> to build LiveDanteExpansion specific streams.
    /// </summary>
    internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        public LdeDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(danteDeviceDriver, BuildLocalTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
        }

        private static Terminal BuildLocalTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var host = danteDeviceDriver.NetHost;
            // This runs inside the base-constructor argument list, so a driver without a NetHost
            // fails construction with ArgumentException before the base constructor runs.
            if (host == null)
            {
                throw new System.ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }

            return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
