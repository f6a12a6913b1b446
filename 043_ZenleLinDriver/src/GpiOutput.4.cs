/*
 * Represents one GPI output channel as a Dante device I/O that can be owned locally. The
 * constructor passes the slot and index to a GPI channel domains builder marked as output, then
 * builds a local ownership enforcer whose context the IOwnable interface exposes. Disposing
 * releases the enforcer before the base.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.ZenleLin;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.IODevice.Control;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership;

    internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        public GpiOutput(Slot slot, int index, ParameterRangeBuilder parameterRangeBuilder)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output), parameterRangeBuilder)
        {
            // Runs after the base constructor, so BuildLocalOwnershipEnforcer is called once the
            // base part is set up; the field is never reassigned.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        /// <summary>
        /// Every GPI output reports DomainId.Others as its ownership domain, whatever its slot or
        /// index.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.Others;
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return this.ownershipEnforcer.OwnershipContext;
            }
        }

        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
