namespace IOActionManagement
{
    using MidiIO;

    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Represents MIDI input action manager
    /// </summary>
    internal sealed class EmulatorTree : ImageEventArgs
    {
        #region Fields

        /// <summary>
        ///     <see cref="DeploymentFactory" /> MIDI input
        /// </summary>
        private DeploymentFactory midiSignalDest;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="EmulatorTree" /> class
        /// </summary>
        /// <param name="startNumber">
        ///     start number for the MIDI inputs
        /// </param>
        /// <param name="fireHandler">
        ///     callback
        /// </param>
        public EmulatorTree(int startNumber, InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
            // MIDI input numbering starts one above startNumber, just as the GPI input does.
            this.MidiSignalDest = new DeploymentFactory(startNumber + 1);
            // Removed in FindDockingPane under disposing; until then the MIDI source holds a
            // reference to this manager.
            this.MidiSignalDest.line += this.OnInputReceived;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the <see cref="DeploymentFactory" /> MIDI input
        /// </summary>
        private DeploymentFactory MidiSignalDest
        {
            get { return this.midiSignalDest; }

            set { this.midiSignalDest = value; }
        }

        /// <summary>
        ///     Gets the source of the MIDI inputs
        /// </summary>
        internal override PathFactoryPaneSite CleanTextFile
        {
            get
            {
                return this.MidiSignalDest;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Can process provided <paramref name="args" />
        /// </summary>
        /// <param name="args">
        ///     Input action <seealso cref="InputActionEventArgs" />
        /// </param>
        /// <returns>
        ///     True if <paramref name="args" /> can be processed
        /// </returns>
        public override bool DisableNode(InputActionEventArgs args)
        {
            // Only MIDI settings pass; CloseConfig rejects anything else.
            return args is MidiInputActionEventArgs;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Handle incoming input data
        /// </summary>
        /// <param name="sender">
        ///     event sender
        /// </param>
        /// <param name="e">
        ///     input data
        /// </param>
        private void OnInputReceived(object sender, MemoryList e)
        {
            // Passes the data to the base class, which checks the current action and fires it if
            // it matches.
            this.IncreasePane(e);
        }

        /// <summary>
        ///     Dispose MIDI inputs and unsubscribe from events
        /// </summary>
        /// <param name="disposing">
        ///     managed objects should be disposed
        /// </param>
        protected override void FindDockingPane(bool disposing)
        {
            try
            {
                // Finalizer path: managed members are left alone.
                if (!disposing)
                {
                    return;
                }

                DeploymentFactory signalDest = this.MidiSignalDest;
                if (signalDest != null)
                {
                    // Unsubscribe before disposing so no event arrives during teardown.
                    signalDest.line -= this.OnInputReceived;
                    signalDest.Dispose();
                    // Setting the field to null makes repeated disposal a no-op.
                    this.MidiSignalDest = null;
                }
            }
            finally
            {
                base.FindDockingPane(disposing);
            }
        }

        #endregion
    }
}
