/*
 * Builds the device-terminal streams builder for a bridge device from its Dante driver, placing
 * the terminal at the driver's host ID on interface port 1. The static terminal helper runs inside
 * the base-constructor call, so a driver with no host throws ArgumentException before the
 * configuration assert runs.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        private const short InterfacePortNumber = 1;

        public BlacklightBridgeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
                               PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
                : base(danteDeviceDriver,
                       GetDeviceTerminal(danteDeviceDriver),
                       dualDomainDeviceConfiguration)
        {
            // This check runs only after the base constructor, so the base receives the
            // configuration before a null is caught here.
            PriroraAssert.Assert(dualDomainDeviceConfiguration != null);
        }

        private static Terminal GetDeviceTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            // The null-conditional makes a null driver and a driver with no NetHost fail the same
            // way.
            var host = danteDeviceDriver?.NetHost;

            if (host == null)
            {
                throw new System.ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }

            return new Terminal(host.Address.HostID, InterfacePortNumber);
        }
    }
}
