/*
 * Builds the terminal streams for a bridge device around a host terminal made from the Dante
 * driver's network host ID and a fixed stream selector of 1. The host terminal is produced by a
 * static helper because it must exist before the base constructor runs.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using System;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    sealed class BridgeTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        const short streamSelector = 1;
        public BridgeTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDevice)
            : base(danteDeviceDriver, BuildHostTerminal(danteDeviceDriver), dualDomainDevice)
        {
            // This check runs only after the base constructor has already received the
            // configuration.
            PriroraAssert.Assert(dualDomainDevice != null);
        }

        /// <summary>
        /// A null driver and a driver with a null NetHost both throw ArgumentException, before the
        /// base constructor is reached.
        /// </summary>
        private static Terminal BuildHostTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var danteHost = danteDeviceDriver?.NetHost;
            if (danteHost == null)
            {
                throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver));
            }

            return new Terminal(danteHost.Address.HostID, streamSelector);
        }
    }
}
