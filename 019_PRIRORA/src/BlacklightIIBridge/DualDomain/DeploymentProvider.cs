/*
 * Builds device terminal streams for a Dante device driver, with a host terminal made from the
 * driver's network host address and the fixed DDP host id 1. A null driver or a driver without a
 * network host makes construction throw ArgumentException.
 */
namespace BlacklightIIBridge.DualDomain
{
    using System;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.TempestDante.IODevice.Routing;
    using PRIRORA.UtilsLib;
    using PRIRORA.TempestDante.IODevice;

    internal sealed class DeploymentProvider : DeviceTerminalStreamsBuilder
    {
        private const short DdpHostId = 1;

        public DeploymentProvider(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice configuration)
            : base(danteDeviceDriver, CreateHostTerminal(danteDeviceDriver), configuration)
        {
            // This runs only after the base constructor has already received the configuration.
            PriroraAssert.Assert(configuration != null);
        }

        private static Terminal CreateHostTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var host = danteDeviceDriver?.NetHost;
            if (host == null)
            {
                throw new ArgumentException(@"Device has no Host domain", nameof(danteDeviceDriver));
            }

            return new Terminal(host.Address.HostID, DdpHostId);
        }
    }
}
