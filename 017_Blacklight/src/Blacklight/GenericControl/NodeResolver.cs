namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.Blacklight.GenericControl.Reporting;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice.GenericControl.Reporting;
    using PRIRORA.UtilsLib;
    using Options;

    /// <summary>
    /// Base class for <see cref="OutlineLoader"/> and <see cref="FunctionStream"/>;
    /// deals with hooking up blacklight port driver functions under the controller's node in
    /// the tree hierarchy.
    /// </summary>
    internal abstract class NodeResolver : Controller
    {
        /// <summary>
        /// Stores the supplied <see cref="BlacklightPortDriver"/>.
        /// </summary>
        private readonly BlacklightPortDriver blacklightPortDriver;

        /// <summary>
        /// Stores the <see cref="BlacklightPortErrorStateReporter"/> for the associated controller.
        /// </summary>
        private readonly BlacklightPortErrorStateReporter blacklightPortErrorStateReporter;

        /// <summary>
        /// Stores the <see cref="BlacklightPortFunctionIdBuilder"/> used to generate unique function ids for the driver.
        /// </summary>
        private readonly BlacklightPortFunctionIdBuilder functionIdBuilder;

        /// <summary>
        /// Initializes a new instance of a blacklight <see cref="NodeResolver"/>.
        /// </summary>
        /// <param name="blacklightPortDriver">
        /// The <see cref="BlacklightPortDriver"/> which the generic controller is attached to.
        /// </param>
        protected NodeResolver(BlacklightPortDriver blacklightPortDriver)
        {
            // Construction stops here on a null driver; every accessor below relies on the driver
            // being set.
            PriroraAssert.Assert(blacklightPortDriver != null);

            this.blacklightPortDriver = blacklightPortDriver;
            // The id builder is created from the driver before any function is built, because
            // every function id under this node is derived from it.
            this.functionIdBuilder = new BlacklightPortFunctionIdBuilder(this.BlacklightPortDriver);
            // Outside the broadcast family the constructor returns early, so the error state
            // reporter stays null.
            if (!Options.IsBroadcastFamily)
            {
                return;
            }

            // Reached only for the broadcast family, so callers of
            // BlacklightPortErrorStateReporter must allow for null otherwise.
            this.blacklightPortErrorStateReporter = new BlacklightPortErrorStateReporter(this.blacklightPortDriver);
        }

        /// <summary>
        /// Gets the <see cref="BlacklightPortDriver"/> that was supplied on construction.
        /// </summary>
        public BlacklightPortDriver BlacklightPortDriver
        {
            get
            {
                PriroraAssert.Assert(this.blacklightPortDriver != null);
                return this.blacklightPortDriver;
            }
        }

        /// <summary>
        /// Gets this controller's <see cref="BlacklightPortErrorStateReporter"/>.
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get
            {
                // Null unless Options.IsBroadcastFamily held at construction.
                return this.blacklightPortErrorStateReporter;
            }
        }

        /// <summary>
        /// Gets this controller's <see cref="BlacklightPortFunctionIdBuilder"/>.
        /// </summary>
        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get
            {
                return this.functionIdBuilder;
            }
        }

        /// <summary>
        /// Initializes all common functions that are attached to this node.
        /// </summary>
        public override void InitControl()
        {
            // Base class init must be called first, as it initializes things like the Enabled functions.
            base.InitControl();

            // The functions created here are not stored; each one is built with an id and the
            // driver and is not referenced again by this class.
            new HardwareComponentNameAssignerFunction(this.FunctionIdBuilder.BuildFunctionId("PortName"), this.BlacklightPortDriver);
            new HardwareIsFittedAssignerFunction(this.FunctionIdBuilder.BuildFunctionId("PortIsFitted"), this.BlacklightPortDriver);

            // Signal lock and redundancy functions exist only in the broadcast family, matching
            // the reporter created in the constructor.
            if (Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(
                    this.FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"),
                    this.BlacklightPortDriver);

                new RedundancyAssignerFunction(
                    this.FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"),
                    this.BlacklightPortDriver);
            }

            // The redundancy reporter is created for every port, whatever the product family.
            new RedundancyReporter(this.BlacklightPortDriver);
        }
    }
}
