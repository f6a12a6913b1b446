namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Ownership;

    /// <summary>
    /// The base class for device drivers with local ownership.
    /// </summary>
    internal abstract class PathLayoutDatabaseEditor<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
    {
        /// <summary>
        /// The Dante channel ranges.
        /// </summary>
        private readonly DanteChannelRanges danteChannelRanges;

        /// <summary>
        /// The ownership enforcer.
        /// </summary>
        private readonly LocalOwnershipEnforcer ownershipEnforcer;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathLayoutDatabaseEditor{TParameterId}"/> class.
        /// </summary>
        /// <param name="args">
        /// The construction arguments.
        /// </param>
        /// <param name="danteChannelRanges">
        /// The Dante channel ranges.
        /// </param>
        internal PathLayoutDatabaseEditor(DeviceDriverConstructionArgs args, DanteChannelRanges danteChannelRanges)
            : base(args.DevicesHost, args.IndexOnHost)
        {
            // The ranges are stored before the enforcer is built, so an override of
            // DanteChannelRanges reached during that call already has a value.
            this.danteChannelRanges = danteChannelRanges;
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <summary>
        /// The ownership context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Gets the dante channel ranges.
        /// </summary>
        public override DanteChannelRanges DanteChannelRanges => this.danteChannelRanges;

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base disposal runs even when the enforcer's Dispose
            // throws.
            try
            {
                if (disposing)
                {
                    // The managed enforcer is disposed only when disposing is true, never from the
                    // finalizer path.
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
