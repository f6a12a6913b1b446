using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// BlacklightPort Library Control class responsible for sending
    /// Value Change Notifications when its BlacklightPort
    /// Clock State or Input Data has changed.
    /// </summary>
    ///
    internal abstract class TemplateToken : Controller
    {
        #region Private Fields

        /// <summary>
        /// The BlacklightPort Driver for this controller.
        /// </summary>
        readonly BlacklightPortDriver portDriver;

        /// <summary>
        /// Manages the ErrorState for this controller.
        /// </summary>
        readonly BlacklightPortErrorStateReporter errorStateReporter;

        /// <summary>
        /// Builder of BlacklightPort Controller Function Ids.
        /// </summary>
        readonly BlacklightPortFunctionIdBuilder functionIdBuilder;

        #endregion // Private Fields

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="blacklightPortDriver">
        /// The BlacklightPort Driver for this controller.
        /// Must not be null.
        /// </param>
        protected TemplateToken(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);

            portDriver = blacklightPortDriver;
            // The builder takes the driver through the asserting accessor, so it is built only
            // after the driver field is set.
            functionIdBuilder = new BlacklightPortFunctionIdBuilder(SelectQueueAndPublishLine);

            //only create ErrorReporter when DeviceFamily is Broadcast
            if (Options.Options.IsBroadcastFamily)
            {
                errorStateReporter = new BlacklightPortErrorStateReporter(portDriver);
            }
        }

        #endregion // Constructor

        #region Internal Accessors

        /// <summary>
        /// Gets the BlacklightPort Driver for this controller.
        /// </summary>
        public BlacklightPortDriver SelectQueueAndPublishLine
        {
            get
            {
                PriroraAssert.Assert(portDriver != null);
                return portDriver;
            }
        }

        /// <summary>
        /// Gets the BlacklightPort Error State Reporter for this controller.
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return errorStateReporter; }
        }

        /// <summary>
        /// Gets our Function Id Builder.
        /// </summary>
        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return functionIdBuilder; }
        }

        #endregion // Internal Accessors

        #region Controller Overrides

        /// <summary>
        /// Publishes the port name and fitted state for every family; signal lock and redundancy
        /// functions are published only for the broadcast family.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // The functions are discarded with "_" because each one is given the driver in its
            // constructor; nothing here keeps a reference to them.
            _ = new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), portDriver);
            _ = new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), portDriver);

            if (Options.Options.IsBroadcastFamily)
            {
                _ = new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), portDriver);

                _ = new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), portDriver);
            }

            // The redundancy reporter is created for every family, unlike the redundancy assigner
            // above it.
            _ = new RedundancyReporter(portDriver);
        }

        #endregion // Controller Overrides
    }
}
