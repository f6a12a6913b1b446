/*
 * Base for stage-box device drivers. It keeps the Dante channel ranges given at construction and a
 * local ownership enforcer that backs the ownership context and is released on dispose.
 */
using PRIRORA.Severity;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class StageBoxDeviceDriver<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable
        where TParameterId : struct
    {
        readonly LocalOwnershipEnforcer ownershipEnforcer;

        internal StageBoxDeviceDriver(DeviceDriverConstructionArgs args, DanteChannelRanges ranges)
            : base(args.DevicesHost, args.IndexOnHost, args.Resources)
        {
            channelRanges = ranges;
            // Built for the driver's parameter-id type, and IOwnable's context is read from it.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer<TParameterId>();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override SeverityTraceSource Trace => LineTree.parentName;


        public override DanteChannelRanges DanteChannelRanges => channelRanges;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                // Runs in finally, so base disposal still happens when releasing the enforcer
                // throws. The enforcer itself is released only when disposing is true.
                base.Dispose(disposing);
            }
        }
        readonly DanteChannelRanges channelRanges;
    }
}
