/*
 * Builds a host terminal from the driver's NetHost address and passes it to the base
 * terminal-streams builder, rejecting drivers without a host before the base constructor runs.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.TempestDante.IODevice;

    internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        public LdeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainChannelsConfiguration channelsConfiguration)
            : base(danteDeviceDriver, BuildHostTerminal(danteDeviceDriver), channelsConfiguration)
        {
        }

        /// <summary>
        /// Static because it runs in the base-constructor argument list, before any instance
        /// exists.
        /// </summary>
        private static Terminal BuildHostTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var host = danteDeviceDriver.NetHost;
            // The object cast makes this a reference null check, skipping any overloaded equality
            // operator.
            if ((object)host == null)
            {
                throw new ArgumentException(@"Device has no Host domain", nameof(danteDeviceDriver));
            }

            return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
