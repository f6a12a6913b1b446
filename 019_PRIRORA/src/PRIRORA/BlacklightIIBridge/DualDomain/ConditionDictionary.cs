/*
 * Builds the Blacklight II Bridge terminal streams builder for dual-domain routing. Its terminal
 * pairs the host ID from the driver's NetHost address with the lock-set value 1. A static helper
 * builds the terminal because the base constructor needs it first.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

#pragma warning disable 1591 // "missing XML doc..."

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    internal sealed class ConditionDictionary : DeviceTerminalStreamsBuilder
    {
        // Blacklight II Bridge uses the lock-set control mechanism
        private const short lockSet = 1;

        public ConditionDictionary(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDevice)
            : base(danteDeviceDriver, BuildTerminal(danteDeviceDriver), dualDomainDevice)
        {
            // This check runs only after the base constructor has already received the device.
            PriroraAssert.Assert(dualDomainDevice != null);
        }

        private static Terminal BuildTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var hostDomain = danteDeviceDriver?.NetHost;

            // A null driver also ends here, because ?. yields a null host.
            if (hostDomain == null)
                throw new System.ArgumentException("Device has no Host domain", "danteDeviceDriver");
            return new Terminal(hostDomain.Address.HostID, lockSet);
        }
    }
}
