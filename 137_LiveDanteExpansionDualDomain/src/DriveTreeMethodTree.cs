/*
 * Exported shared static streams provider for Live Dante Expansion devices. It passes the device
 * classification, the imported streams builder and TeltanexInvokerMethodTree as the device
 * provider to the base. It overrides the per-device factory so that each device gets an
 * AddinInvokerMethodTree.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IProvidesStaticStreams ) )]
    sealed class DriveTreeMethodTree : StaticStreamsProvider
    {
        [ImportingConstructor]
        DriveTreeMethodTree( CommandMethodTree streamsBuilder,
            TeltanexInvokerMethodTree devicesProvider )
            : base( LiveDanteExpansionDeviceClassification.Instance, streamsBuilder, devicesProvider )
        {
        }

        #region Overridable

        /// <summary>
        /// The returned builder's constructor throws ArgumentException when the driver has no
        /// network host.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration )
        {
            return new AddinInvokerMethodTree( danteDeviceDriver, dualDomainDeviceConfiguration );
        }

        #endregion
    }
}
