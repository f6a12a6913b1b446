/*
 * Base port controller: the constructor stores the driver, builds a per-port function id builder
 * and, for the broadcast family only, an error-state reporter. InitControl then creates the
 * assignable functions, each named through that builder and bound to the same driver, and adds the
 * signal lock and redundancy functions under the same family check.
 */
namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.Blacklight.GenericControl.Reporting;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice.GenericControl.Reporting;

    /// <summary>
    /// Base controller registering the assignable functions of a Blacklight port
    /// </summary>
    internal abstract class ConfigOptions : Controller
    {
        #region Fields

        /// <summary>
        /// The BlacklightPortDriver providing general access to the underlying hardware
        /// </summary>
        private readonly BlacklightPortDriver _blacklightPortDriver;

        /// <summary>
        /// Port Id builder private field to back FunctionIdBuilder property
        /// </summary>
        private BlacklightPortFunctionIdBuilder _portFunctionIdBuilder;

        /// <summary>
        /// A reporter that will send back the port ErrorState whenever it is requested
        /// </summary>
        private BlacklightPortErrorStateReporter _blacklightPortErrorReporter;

        #endregion Fields

        #region Constructors and Destructors

        protected ConfigOptions(BlacklightPortDriver blacklightPortDriver)
        {
            _blacklightPortDriver = blacklightPortDriver;

            // The property read here returns the field set just above, so that assignment must
            // stay first or the builder would be given null.
            FunctionIdBuilder = new BlacklightPortFunctionIdBuilder(BlacklightPortDriver);

            if (Options.Options.IsBroadcastFamily)
            {
                BlacklightPortErrorStateReporter = new BlacklightPortErrorStateReporter(_blacklightPortDriver);
            }
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Exposed so derived controllers and the functions created in InitControl all act on the
        /// one driver given to the constructor.
        /// </summary>
        public BlacklightPortDriver BlacklightPortDriver
        {
            get
            {
                return _blacklightPortDriver;
            }
        }

        /// <summary>
        /// Stays null outside the broadcast family, since the constructor only sets it there;
        /// callers must allow for that.
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get
            {
                return _blacklightPortErrorReporter;
            }
            private set
            {
                _blacklightPortErrorReporter = value;
            }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get
            {
                return _portFunctionIdBuilder;
            }
            private set
            {
                _portFunctionIdBuilder = value;
            }
        }

        #endregion Properties

        #region Methods

        public override void InitControl()
        {
            base.InitControl();

            // Assignable functions
            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), BlacklightPortDriver);
            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), BlacklightPortDriver);

            // Same check as in the constructor, so the two broadcast-only functions and the error
            // reporter exist together or not at all.
            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), BlacklightPortDriver);
                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), BlacklightPortDriver);
            }

            // Created for every family, outside the check; like the functions above, the object is
            // not kept by this class.
            new RedundancyReporter(BlacklightPortDriver);
        }

        #endregion Methods
    }
}
