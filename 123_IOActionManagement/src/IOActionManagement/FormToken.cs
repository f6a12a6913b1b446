namespace IOActionManagement
{
    using PRIRORA.GpiIO;

    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Represents GPI/O input action manager
    /// </summary>
    internal sealed class FormToken : ImageEventArgs
    {
        #region Constants

        /// <summary>
        ///     Message count
        /// </summary>
        public const int MessageCount = 12;

        #endregion

        #region Fields

        /// <summary>
        ///     <see cref="ImageCollection" /> GPI/O input
        /// </summary>
        private ImageCollection gpiSignalDest;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="FormToken" /> class
        /// </summary>
        /// <param name="startNumber">
        ///     start number for the GPI inputs
        /// </param>
        /// <param name="fireHandler">
        ///     callback
        /// </param>
        public FormToken(int startNumber, InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
            // The pin range starts one above startNumber, so a startNumber of 0 gives pins
            // numbered from 1, with MessageCount (12) messages.
            this.GpiSignalDest = new ImageCollection(startNumber + 1, MessageCount);
            // Subscribed here and removed in FindDockingPane, so the input collection does not
            // keep this manager alive after disposal.
            this.GpiSignalDest.addressList += this.OnInputReceived;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the <see cref="ImageCollection" /> GPI/O input
        /// </summary>
        private ImageCollection GpiSignalDest
        {
            get { return this.gpiSignalDest; }

            set { this.gpiSignalDest = value; }
        }

        /// <summary>
        ///     Gets the source of the GPI inputs
        /// </summary>
        internal override PathFactoryPaneSite CleanTextFile
        {
            get { return this.GpiSignalDest; }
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
            // Only GPI settings are accepted; CloseConfig throws ArgumentException for anything
            // else.
            return args is GpioInputActionEventArgs;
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
        private void OnInputReceived(object sender, BuilderScope e)
        {
            // Matching and firing happen under the base class lock, against whatever action is
            // current at that moment.
            this.IncreasePane(e);
        }

        /// <summary>
        ///     Dispose GPI/O inputs and unsubscribe from events
        /// </summary>
        /// <param name="disposing">
        ///     managed objects should be disposed
        /// </param>
        protected override void FindDockingPane(bool disposing)
        {
            // The finally block makes sure the base cleanup runs even if unsubscribing or
            // disposing the input throws.
            try
            {
                // The finalizer path does nothing here, because the input collection is a managed
                // object that may already be finalized.
                if (!disposing)
                {
                    return;
                }

                ImageCollection signalDest = this.GpiSignalDest;
                if (signalDest != null)
                {
                    // Unsubscribe before disposing so that no event reaches a handler whose source
                    // is being torn down.
                    signalDest.addressList -= this.OnInputReceived;
                    signalDest.Dispose();
                    // Clearing the field makes a second dispose call skip this block.
                    this.GpiSignalDest = null;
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
