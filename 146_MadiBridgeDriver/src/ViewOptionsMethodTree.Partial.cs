/*
 * Represents an ownable GPI output channel, with its domains built using the Output style and
 * GpioOwnership1 reported as its ownership domain. A local ownership enforcer is built in the
 * constructor, and its context is exposed through the explicit IOwnable member. The enforcer is
 * disposed together with the channel.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace MadiBridge.Driver
{
    internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");

        public override SeverityTraceSource Trace => TraceSource;

        public override DomainId? OwnershipDomainId => DomainId.GpioOwnership1;

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public GpiOutput(Slot slot, int index) : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output))
        {
            // This must stay in the constructor, because the field is readonly and Dispose uses it
            // without a null check.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        protected override void Dispose(bool disposing)
        {
            // The finally makes base disposal run even if disposing the enforcer throws.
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
    }
}
