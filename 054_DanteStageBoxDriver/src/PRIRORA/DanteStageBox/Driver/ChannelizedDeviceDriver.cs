/*
 * Generic base for device drivers that carry Dante channel ranges. The constructor passes the
 * host, index and resources from the construction args to the base driver and stores the given
 * channel ranges. It then builds a local ownership enforcer whose context is exposed through
 * IOwnable. Disposal releases that enforcer before the base driver is disposed.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Construction;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class ChannelizedDeviceDriver<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable
        where TParameterId : struct
    {
        #region Driver Tracing

        /// <summary>
        /// Every derived driver shares the one driver-wide trace source unless it overrides this.
        /// </summary>
        public override SeverityTraceSource Trace => DeviceDriverTracing.Source;

        private readonly DanteChannelRanges danteChannelRanges;
        public override DanteChannelRanges DanteChannelRanges => danteChannelRanges;
        #endregion
        internal ChannelizedDeviceDriver(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges) : base(args.DevicesHost,
            args.IndexOnHost, args.Resources)
        {
            danteChannelRanges = channelRanges;
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        private readonly LocalOwnershipEnforcer ownershipEnforcer;

        #region Implementation of IOwnable

        /// <summary>
        /// The ownership context is owned by the enforcer and becomes invalid once Dispose has
        /// released it.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override void Dispose(bool disposing)
        {
            // The try/finally ensures base.Dispose still runs if disposing the enforcer throws.
            try
            {
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
