namespace IOActionManagement
{
    using PRIRORA.GpiIO;

    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes.OutputActionLib;

    /// <summary>
    ///     Represents GPI/O output action manager
    /// </summary>
    internal sealed class ActionType : SelectionLayout
    {
        /// <summary>
        ///     Message count
        /// </summary>
        public const int MessageCount = 12;

        #region Fields

        /// <summary>
        ///     GPI/O outputs
        /// </summary>
        private ActivatorEditor gpiSelriFen;
        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActionType" /> class
        /// </summary>
        /// <param name="startNumber">
        ///     start number for the GPI outputs
        /// </param>
        public ActionType(int startNumber)
        {
            // Output pins start one above startNumber, with MessageCount (12) messages, matching
            // the GPI input layout.
            this.GpiSelriFen = new ActivatorEditor(startNumber + 1, MessageCount);
        }

        #endregion

        #region Properties

        private ActivatorEditor GpiSelriFen

        {
            get
            {
                return this.gpiSelriFen;
            }

            set { this.gpiSelriFen = value; }
        }

        /// <summary>
        ///     Gets the target of the GPI outputs
        /// </summary>
        internal override ProcessDesignerPaneSite UnregisterProcess
        {
            get
            {
                return this.GpiSelriFen;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Sends provided value to target
        /// </summary>
        /// <param name="action">
        ///     Value to send
        /// </param>
        protected override void Exit(OutputActionEventArgs action)
        {
            // DisableNode accepts only GPIO settings for opening, so the cast is expected to
            // succeed for actions opened here.
            GpioOutputActionEventArgs args = action as GpioOutputActionEventArgs;
            ActivatorEditor sigSource = this.GpiSelriFen;
            // After disposal the source is null and sends are dropped.
            if (sigSource != null)
            {
                sigSource.UpdateDockingPane(args.Message);
            }
        }

        public override bool DisableNode(OutputActionEventArgs args)
        {
            // Only GPIO output settings are accepted.
            return args is GpioOutputActionEventArgs;
        }

        /// <summary>
        ///     Dispose GPI/O outputs
        /// </summary>
        /// <param name="disposing">
        ///     managed objects should be disposed
        /// </param>
        protected override void FindDockingPane(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                ActivatorEditor sigSource = this.GpiSelriFen;
                if (sigSource != null)
                {
                    // Disposed while disposing is true; the finally block then runs the base
                    // class, which releases the current action.
                    sigSource.Dispose();
                    // Clearing the field makes later sends and repeated disposal do nothing.
                    this.GpiSelriFen = null;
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
