/*
 * Represents a GPI output channel of a slot as a Dante device I/O object that also takes part in
 * ownership. A local ownership enforcer is built in the constructor and exposed through the
 * explicit IOwnable context, and the ownership domain is fixed to Gpo. Disposal releases the
 * enforcer before the base class is disposed.
 */
using PRIRORA.WelveZo.AudioRouting;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class FunctionOptions : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput", true);

        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        public FunctionOptions(Slot slot, int channel, ParameterRangeBuilder rangeBuilder) : base(new GpiChannelDomainsBuilder(slot, channel, IoStyle.Output), rangeBuilder)
        {
            // Runs after the base constructor, so the enforcer is created from an object whose
            // base state is already set up.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer<GpiOutputParameterId>();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return new DomainId?(DomainId.Gpo);
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }

        /// <summary>
        /// The try/finally ensures base disposal still runs if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
