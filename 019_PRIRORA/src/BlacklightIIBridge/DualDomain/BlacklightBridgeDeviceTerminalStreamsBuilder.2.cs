/*
 * Creates the per-device terminal streams builder for a bridge device, giving its base class a
 * host terminal built from the driver's host address and a fixed program number. The terminal is
 * built before the base constructor runs, so a null driver or a driver without a host fails with
 * ArgumentException before anything else.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;


namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        // Fictional program number with no corresponding program found in controller at run time, 
        // but with nonzero bit rate within the hardware capacity
        private const short ProgramNumber = 1;

        public BlacklightBridgeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(danteDeviceDriver, BuildHostTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
            // The configuration is checked only after the base constructor has already received
            // it.
            PriroraAssert.Assert(dualDomainDeviceConfiguration != null);
        }


        private static Terminal BuildHostTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var device = danteDeviceDriver?.NetHost;
            if (device == null)
            {
                throw new System.ArgumentException("Device has no Host domain",
                    nameof(danteDeviceDriver));
            }
            // The host ID names the terminal's device and the constant program number is paired
            // with it.
            return new Terminal(device.Address.HostID, ProgramNumber);
        }

    }
}
