namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class GenericChannel.
    /// </summary>
    internal abstract class ServerQueueConditionSet<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
    {
        /// <summary>
        /// The dante channel range.
        /// </summary>
        private readonly DanteChannelRanges danteChannelRanges;

        /// <summary>
        /// The ownable members.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "ownableMembers", Justification = "Already disposed")]
        private readonly LocalOwnershipEnforcer ownableMembers;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerQueueConditionSet{TParameterId}"/> class.
        /// </summary>
        /// <param name="constructionArgs">The construction args.</param>
        /// <param name="danteChannelRanges">The dante channel ranges.</param>
        internal ServerQueueConditionSet(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges danteChannelRanges)
            : base(constructionArgs.DevicesHost, constructionArgs.IndexOnHost)
        {
            // Kept exactly as passed in, with no null check, and returned as it stands by the
            // DanteChannelRanges property.
            this.danteChannelRanges = danteChannelRanges;
            // Built after the base constructor has run, so the enforcer is created against a fully
            // built base driver.
            this.ownableMembers = this.BuildLocalOwnershipEnforcer();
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
                // Passes the context through from the enforcer built in the constructor.
                return this.ownableMembers.OwnershipContext;
            }
        }

        /// <summary>
        /// Gets the dante channel ranges.
        /// </summary>
        /// <value>The dante channel ranges.</value>
        public override DanteChannelRanges DanteChannelRanges
        {
            get
            {
                // May be null if the constructor was given null; nothing here checks it.
                return this.danteChannelRanges;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally makes sure base disposal runs even if disposing the enforcer throws.
            try
            {
                if (disposing)
                {
                    // Managed cleanup happens only when disposing is true, so a finalizer call
                    // touches only the base class.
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
