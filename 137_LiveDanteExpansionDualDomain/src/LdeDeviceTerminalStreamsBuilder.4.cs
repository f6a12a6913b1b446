/*
 * A per-device terminal streams builder whose MADI terminal is derived from the Dante driver's
 * network host ID before the base constructor runs.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        public LdeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(danteDeviceDriver, BuildMadiTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
        }

        /// <summary>
        /// Must be static because it runs inside the constructor initializer, before the instance
        /// exists.
        /// </summary>
        static Terminal BuildMadiTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var host = danteDeviceDriver.NetHost;

            // A driver with no network host makes construction fail with ArgumentException instead
            // of building a terminal.
            if (host == null)
                throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");

            return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice(); 
        }
    }
}
