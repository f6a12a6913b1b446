namespace RehearseMode
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The recorder number.
    /// </summary>
    public class WindowOptionsAspectToken : OutlineTree
    {

        #region Constants

        /// <summary>
        /// FC category.
        /// </summary>
        private static readonly string[] categoryLength = { "RecN", "Recorder num", "Recorder number" };

        /// <summary>
        /// The default value.
        /// </summary>
        private const int nodeSet = 0;

        /// <summary>
        /// The minimum value.
        /// </summary>
        private const int firstFont = 0;

        #endregion

        #region Fields

        /// <summary>
        /// The maximum value.
        /// </summary>
        private const int colorCache = 8;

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
        /// Initializes a new instance of the <see cref="WindowOptionsAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">
        /// The function id.
        /// </param>
        public WindowOptionsAspectToken(FunctionId queryID)
            : base(new RealValueEventArgs(WindowOptionsAspectToken.nodeSet), WindowOptionsAspectToken.firstFont, WindowOptionsAspectToken.colorCache, double.NaN, double.NaN)
        {
            // Range runs from firstFont 0 to colorCache 8 with default 0; the two NaN arguments
            // are passed through unchanged.
            this.HidePlugin(new Emulator(queryID, DisplayAs.IntegerScaled, WindowOptionsAspectToken.categoryLength, this, false), new ControlStream(this), new ControlScope(this));
            // Starts disconnected until a recorder is assigned through RegisterEmulator.
            this.GenericAssignerFunction.SetInputValidity(InputValidity.OutputDisconnected, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the recorder number.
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
                    // Assigning the same recorder again is a no-op, which avoids unsubscribing and
                    // resubscribing the handler.
                    if (this.cancelHeader == value)
                    {
                        return;
                    }

                    if (this.cancelHeader != null)
                    {
                        // Unsubscribes before dropping the reference so the old recorder stops
                        // driving this control.
                        this.cancelHeader.uriCache -= this.TestConfig;
                        this.cancelHeader = null;
                        // The display is reset to the minimum 0 while no recorder is linked.
                        this.SortDatabase(new RealValueEventArgs(WindowOptionsAspectToken.firstFont));
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.OutputDisconnected, true);
                    }

                    if (value != null)
                    {
                        this.cancelHeader = value;
                        // Subscribes before pushing the current number, so later changes are not
                        // missed after the initial value is shown.
                        this.cancelHeader.uriCache += this.TestConfig;
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.InputOutputConnected, true);
                        // Pushes the recorder's current number immediately instead of waiting for
                        // its next change event.
                        this.SortDatabase(new RealValueEventArgs(this.cancelHeader.SaveStub));
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The recorder number changed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void TestConfig(object queryID, IntValueEventArgs activeFont)
        {
            var e = queryID as ConfigSerializerAspectToken;
            // Reads the number from the sender rather than the event args, so the sender must be a
            // ConfigSerializerAspectToken.
            this.SortDatabase(new RealValueEventArgs(e.SaveStub));
        }

        /// <summary>
        /// Update the recorder number from the value of <see cref="ResolveView"/>.
        /// </summary>
        protected override void UpdateHardware()
        {
            ConfigSerializerAspectToken e = this.RegisterEmulator;
            if (e != null)
            {
                // Writes back to the recorder only while one is linked; with none, the control's
                // value goes nowhere.
                e.SaveStub = this.ResolveView;
            }
        }

        #endregion

    }
}
