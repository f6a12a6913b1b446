/*
 * Builds the stream builder for one dual-domain device by deriving a host terminal from the
 * driver's NetHost. It then passes the driver, that terminal and the configuration to the base
 * builder.
 */
#region Using Directives

using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;

#endregion

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    sealed class ActionConverter : DeviceTerminalStreamsBuilder
    {
        /// <summary>
        /// Every host terminal built here uses index 1, paired with the host's HostID.
        /// </summary>
        const
        short
        hostTerminalIndex = 1;

        public
        ActionConverter(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(
                  danteDeviceDriver,
                  BuildHostTerminal(danteDeviceDriver),
                  dualDomainDeviceConfiguration)
        {
            PriroraAssert.Assert(dualDomainDeviceConfiguration is not null);
        }

        /// <summary>
        /// This is static because it runs while the base constructor arguments are evaluated,
        /// before the instance exists. The null-conditional means a null driver gets the same
        /// ArgumentException as a missing NetHost.
        /// </summary>
        static
        Terminal
        BuildHostTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            var
            host =
            danteDeviceDriver?.NetHost;

            if (host is null)
            {
                throw new
                ArgumentException(
                    "Device has no Host domain",
                    nameof(danteDeviceDriver));
            }

            return
            new(
                host.Address.HostID,
                hostTerminalIndex);
        }
    }
}
