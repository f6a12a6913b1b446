/*
 * Abstract base for stage box device drivers. It passes the devices host and index from the
 * construction arguments to the base driver and keeps the Dante channel ranges for the
 * DanteChannelRanges override. It fixes the parameter name prefix and exposes ownership through a
 * local enforcer, which it disposes.
 */
using JetBrains.Annotations;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// </summary>
    abstract class DirectoryLoaderDriveConverter : PriroraDanteDeviceDriver, IOwnable
    {
        readonly DanteChannelRanges ChannelRanges;

        /// <summary>
        /// Not assigned here; subclasses set it, because both the ownership context and Dispose
        /// dereference it without a null check.
        /// </summary>
        protected LocalOwnershipEnforcer OwnershipEnforcer;

        internal DirectoryLoaderDriveConverter(DeviceDriverConstructionArgs deviceDriverConstructionArgs,
            DanteChannelRanges danteChannelRanges)
            : base(deviceDriverConstructionArgs.DevicesHost,
                deviceDriverConstructionArgs.IndexOnHost)
        {
            PriroraAssert.Assert(danteChannelRanges != null);

            ChannelRanges = danteChannelRanges;
        }

        public override string ParameterNamePrefix => "DanteStageBox.Device.";

        /// <summary>
        ///     Holds details of ownership of this device.
        /// </summary>
        [NotNull]
        IOwnershipContext IOwnable.OwnershipContext => OwnershipEnforcer.OwnershipContext;

        public override DanteChannelRanges DanteChannelRanges => ChannelRanges;

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is released only on explicit disposal, and the finally block still
                // runs the base cleanup if that release throws.
                if (disposing)
                {
                    OwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
