/*
 * Builds the stream builder for one Live Dante Expansion device. Its remote terminal is made from
 * the host ID of the driver's network host, and that terminal goes to the base builder along with
 * the driver and the dual domain configuration.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using System;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    sealed class AddinInvokerMethodTree : DeviceTerminalStreamsBuilder
    {
        public AddinInvokerMethodTree( DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration )
            : base( danteDeviceDriver, BuildRemoteMadiTerminal( danteDeviceDriver ), dualDomainDeviceConfiguration )
        {
        }


        /// <summary>
        /// This runs as an argument to the base constructor. A driver with no network host throws
        /// ArgumentException before the base class is ever initialized.
        /// </summary>
        static Terminal BuildRemoteMadiTerminal( DanteDeviceDriver danteDeviceDriver )
        {
            var host = danteDeviceDriver.NetHost;

            if( host == null )
            {
                throw new ArgumentException( "Device has no Host domain", "danteDeviceDriver" );
            }

            return HostExtensions.BuildMadiTerminalAtLiveDanteExpansionDevice( host.Address.HostID );
        }
    }
}
