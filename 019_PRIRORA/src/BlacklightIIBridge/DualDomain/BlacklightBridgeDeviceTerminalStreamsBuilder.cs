/*
 * Builds the terminal streams for one bridge device. Its Terminal is made from the host id of the
 * driver's Host domain and a fixed port of 1, and is then handed with the driver and configuration
 * to the base builder. CreateTerminal runs as part of the base constructor call. As a result, a
 * null driver or a driver without a Host throws ArgumentException before the configuration assert
 * is reached.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using System;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        /// <summary>
        /// Every bridge device uses terminal port 1 on its own host, so terminals differ only by
        /// host id.
        /// </summary>
        private const short BLACKLIGHT_BRIDGE_PORT_NUMBER = 1;

        public BlacklightBridgeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice playoutDeviceConfiguration)
            : base(danteDeviceDriver, CreateTerminal(danteDeviceDriver), playoutDeviceConfiguration)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(playoutDeviceConfiguration != null);
        }

        private static Terminal CreateTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            PRIRORA.SolraLor.Domains.Host t_Host = danteDeviceDriver?.NetHost;

            if (t_Host == null)
                throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");

            return new Terminal(t_Host.Address.HostID, BLACKLIGHT_BRIDGE_PORT_NUMBER);
        }
    }
}
