/*
 * Describes a bridge device's terminals on both domains. Before the base constructor runs, it
 * derives the host terminal from the driver's network host, using the host ID and a fixed stream
 * index. A missing driver or host ends construction with ArgumentException.
 */
using System;

using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Defines the sources and destinations present on a BlacklightIIBridge device on each domain.
	/// </summary>
	internal sealed class BridgeTerminalStreamsBuilder 
        : DeviceTerminalStreamsBuilder
	{
        /// <summary>
        /// Every bridge host terminal uses stream index 1.
        /// </summary>
        const short     directStreamIndex = 1;


        /// <summary>
        /// The assertion in the body runs only after the base constructor has already received the
        /// configuration.
        /// </summary>
        public BridgeTerminalStreamsBuilder (DanteDeviceDriver driver, ISpecifiesDualDomainDevice driverConfiguration)
            : base (driver, BuildHostTerminal (driver), driverConfiguration) =>
            PriroraAssert.Assert (driverConfiguration is object);


        /// <summary>
        /// Static because it is evaluated as a base-constructor argument, before the instance
        /// exists.
        /// </summary>
        static Terminal BuildHostTerminal (DanteDeviceDriver danteDeviceDriver)
        {
            // The null-conditional sends a null driver into the same no-host error as a driver
            // without a host.
            var host    = danteDeviceDriver?.NetHost;

            if (host is null)
                throw new ArgumentException ("Device has no Host domain", nameof (danteDeviceDriver));
            // For example, host ID 7 yields Terminal (7, 1).
            return new Terminal (host.Address.HostID, directStreamIndex);
        }
    }
}
