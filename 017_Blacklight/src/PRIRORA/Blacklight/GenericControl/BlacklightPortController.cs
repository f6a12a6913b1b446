namespace PRIRORA.Blacklight.GenericControl
{
    using AssignerLib;
    using Blacklight.GenericControl.Reporting;
    using BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl.Reporting;
    using UtilsLib;

    #region BlacklightPortController

    /// <summary>
    ///     base class for both primary and secondary nodes
    /// </summary>
    internal abstract class BlacklightPortController : BulkIO.GenericControl.Controller
    {
        #region private fields

        /// <summary>
        ///     associated blacklight
        /// </summary>
        private readonly BlacklightPortDriver m_BlacklightPortDriver;

        /// <summary>
        ///     error state reporter for primary in broadcast, null in live
        /// </summary>
        private readonly BlacklightPortErrorStateReporter m_BlacklightPortErrorStateReporter;

        /// <summary>
        ///     function id builder
        /// </summary>
        private readonly BlacklightPortFunctionIdBuilder m_FunctionIdBuilder;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="BlacklightPortController"/>
        ///     class.
        /// </summary>
        /// <param name="blacklightPortDriver">
        ///     reference to blacklight
        /// </param>
        protected BlacklightPortController(BlacklightPortDriver blacklightPortDriver)
        {
            // The driver is required; every assigner created in InitControl binds to it.
            PriroraAssert.Assert(blacklightPortDriver != null);
            m_BlacklightPortDriver = blacklightPortDriver;

            // Built from the BlacklightPortDriver property, so it runs after the field is set and
            // the property's assertion holds.
            m_FunctionIdBuilder = new BlacklightPortFunctionIdBuilder(
                BlacklightPortDriver);

            // Only broadcast builds get an error state reporter; in live builds the field stays
            // null and callers must check for that.
            if (Options.Options.IsBroadcastFamily)
            {
                m_BlacklightPortErrorStateReporter =
                    new BlacklightPortErrorStateReporter(
                        m_BlacklightPortDriver);
            }
        }

        #endregion construction

        #region public properties

        /// <summary>
        ///     gets the Port Driver
        /// </summary>
        public BlacklightPortDriver BlacklightPortDriver
        {
            get
            {
                PriroraAssert.Assert(m_BlacklightPortDriver != null);
                return m_BlacklightPortDriver;
            }
        }

        /// <summary>
        ///     gets blacklight port error state reporter
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get
            {
                return m_BlacklightPortErrorStateReporter;
            }
        }

        #endregion public properties

        #region protected properties

        /// <summary>
        ///     Gets a function id builder for this blacklight port controller.
        /// </summary>
        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get
            {
                return m_FunctionIdBuilder;
            }
        }

        #endregion protected properties

        #region public methods

        /// <summary>
        ///     initializes this control
        /// </summary>
        public override void InitControl()
        {
            // Base initialization runs first so the controller is ready before any assigner is
            // created.
            base.InitControl();

            // instantiate generic assigners

            new HardwareComponentNameAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("PortName"),

                // hardware name assigner uses Card
                hardwareObject: m_BlacklightPortDriver);
            // Name and fitted state are published in every product family.
            new HardwareIsFittedAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("PortIsFitted"),
                m_BlacklightPortDriver);

            // Signal lock and redundancy assigners exist only in broadcast builds, the same rule
            // the constructor uses for the error state reporter.
            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"),
                    signalLockComponent: m_BlacklightPortDriver);

                new RedundancyAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"),
                    redundantComponent: m_BlacklightPortDriver);
            }

            // The redundancy reporter is created in every family, even though the redundancy
            // assigner is broadcast only.
            new RedundancyReporter(m_BlacklightPortDriver);
        }

        #endregion public methods
    }

    #endregion BlacklightPortController
}
