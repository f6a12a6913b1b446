namespace RehearseMode
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The rehearse on.
    /// </summary>
    public class DomainServiceAspectToken : DomainContext
    {

        #region Constants

        /// <summary>
        /// FC category.
        /// </summary>
        private static readonly string[] categoryLength = { "Rhrs", "Rehearse", "Rehearse mode engaged" };

        /// <summary>
        /// Default value.
        /// </summary>
        private const bool nodeSet = false;

        #endregion

        #region Fields

        /// <summary>
        /// The <see cref="RegisterEmulator"/>.
        /// </summary>
        private ConfigSerializerAspectToken cancelHeader;

        /// <summary>
        /// Synchronization of access to <see cref="RegisterEmulator"/>.
        /// </summary>
        private readonly object childWrapper = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainServiceAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">
        /// The function id.
        /// </param>
        public DomainServiceAspectToken(FunctionId queryID)
            : base(new BoolValueEventArgs(DomainServiceAspectToken.nodeSet))
        {
            // Starts in the disconnected state with default false until a recorder is linked.
            this.HidePlugin(new QueueScope(queryID, DomainServiceAspectToken.categoryLength, this), new ControlStream(this), new ControlScope(this));
            this.GenericAssignerFunction.SetInputValidity(InputValidity.OutputDisconnected, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the associated recorder id.
        /// </summary>
        public ConfigSerializerAspectToken RegisterEmulator
        {
            get
            {
                lock (this.childWrapper)
                {
                    return this.cancelHeader;
                }
            }

            set
            {
                lock (this.childWrapper)
                {
                    // Reassigning the same recorder returns early so the handler is never
                    // subscribed twice.
                    if (this.cancelHeader == value)
                    {
                        return;
                    }

                    if (this.cancelHeader != null)
                    {
                        // Detaching the old recorder first keeps its rehearse changes from
                        // reaching this control.
                        this.cancelHeader.previousHandler -= this.OpenConfig;
                        this.cancelHeader = null;
                        // The output falls back to false while unlinked.
                        this.SortDatabase(new BoolValueEventArgs(DomainServiceAspectToken.nodeSet));
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.OutputDisconnected, true);
                    }

                    if (value != null)
                    {
                        this.cancelHeader = value;
                        // Subscribes before sending the current state so a change in between is
                        // still reported.
                        this.cancelHeader.previousHandler += this.OpenConfig;
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.InputOutputConnected, true);
                        // Shows the linked recorder's present rehearse state immediately.
                        this.SortDatabase(new BoolValueEventArgs(this.cancelHeader.ReplaceToolbar));
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The rehearse on changed state.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void OpenConfig(object queryID, BoolValueEventArgs activeFont)
        {
            var e = queryID as ConfigSerializerAspectToken;
            // The state is read from the sender, so the sender is expected to be a
            // ConfigSerializerAspectToken.
            this.SortDatabase(new BoolValueEventArgs(e.ReplaceToolbar));
        }

        /// <summary>
        /// Update the recorder rehearse on state.
        /// </summary>
        protected override void UpdateHardware()
        {
            ConfigSerializerAspectToken e = this.RegisterEmulator;
            if (e != null)
            {
                // Control input sets rehearse mode only when a recorder is linked.
                e.ReplaceToolbar = this.CleanAspect.BoolValue;
            }
        }

        #endregion

    }
}
