namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// The GPI output.
    /// </summary>
    internal sealed class OptionsContextDatabaseEditor : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        /// <summary>
        /// The ownership enforcer.
        /// </summary>
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsContextDatabaseEditor"/> class. 
        /// Builds GpiOutput from the specified arguments.
        /// </summary>
        /// <param name="slot">
        /// The slot.
        /// </param>
        /// <param name="channelNumber">
        /// The channel number.
        /// </param>
        public OptionsContextDatabaseEditor(Slot slot, int channelNumber)
            : base(new GpiChannelDomainsBuilder(slot, channelNumber, IoStyle.FixedOutput))
        {
            // The enforcer is built after the base constructor, so it sees the domains set up by
            // GpiChannelDomainsBuilder.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <summary>
        /// The trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        /// <summary>
        /// Gets trace.
        /// </summary>
        public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// The ownership domain id.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.GpiDomain;

        /// <summary>
        /// The ownership context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base dispose still runs even if disposing the
            // enforcer throws.
            try
            {
                if (disposing)
                {
                    // The enforcer is released only on explicit disposal, not when called from a
                    // finalizer.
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
