namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.DanteStageBox;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class GpiOutput.
    /// </summary>
    internal sealed class StoreFactoryConditionSet : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        /// <summary>
        /// The trace.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Set in constructor")]
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        /// <summary>
        /// The ownable members.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "ownableMembers", Justification = "Already disposed")]
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownableMembers;

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreFactoryConditionSet"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="channel">The channel.</param>
        public StoreFactoryConditionSet(Slot slot, int channel)
            : base(new GpiChannelDomainsBuilder(slot, channel, IoStyle.AnalogueBalanced))
        {
            // Built in the constructor so the ownership context is ready before the interface is
            // ever read; released in Dispose.
            this.ownableMembers = this.BuildLocalOwnershipEnforcer();
        }

        /// <summary>
        /// Gets the trace.
        /// </summary>
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        /// <summary>
        /// Gets the ownership domain id.
        /// </summary>
        /// <value>The ownership domain id.</value>
        public override DomainId? OwnershipDomainId
        {
            // The getter reads no instance state, yet it overrides a virtual member, so it cannot
            // be made static.
            [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "False positive.")]
            get
            {
                // Puts logic outputs in their own ownership domain, apart from mic inputs.
                return DomainId.GpiOutput;
            }
        }

        /// <summary>
        /// Gets the ownership context.
        /// </summary>
        /// <value>The ownership context.</value>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "This is complex method and should be kept public")]
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                // Passes the context through from the enforcer, so ownership checks follow the
                // enforcer built in the constructor.
                return this.ownableMembers.OwnershipContext;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally makes sure the base class is disposed even if disposing the enforcer
            // throws.
            try
            {
                if (disposing)
                {
                    // Only on an explicit Dispose; managed objects are not touched from a
                    // finalizer.
                    this.ownableMembers.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
