/*
 * Builds the terminal streams for one Dante device driver. Before the base builder runs, it works
 * out the device's terminal: the host ID from the driver's host domain address, paired with the
 * fixed terminal number 1.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    internal sealed class ActivatorEventArgs : DeviceTerminalStreamsBuilder
    {
        private const short DANTE_TERMINAL = 1;

        public ActivatorEventArgs(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
           : base(danteDeviceDriver, SearchNodeAndSaveStream(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
            // This check runs only after the base constructor has already received the
            // configuration.
            PriroraAssert.Assert(dualDomainDeviceConfiguration != null);
        }

        /// <summary>
        /// This must be static because it runs inside the base-constructor call. A null driver also
        /// reaches the throw, because the null-conditional access gives a null host.
        /// </summary>
        private static Terminal SearchNodeAndSaveStream(DanteDeviceDriver danteDeviceDriver)
        {
            // Get the Host domain used by this DanteDeviceDriver
            var hostNode = ((IODevice.DeviceDriverBase)danteDeviceDriver)?.NetHost;

            if (hostNode == null)
            {
                throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver));
            }

            return new Terminal(((Domain)hostNode).Address.HostID, DANTE_TERMINAL);
        }
    }
}
