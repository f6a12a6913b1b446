using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using Options;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// An abstract base class for controllers governing a function collection's control over a Blacklight port.
    /// </summary>
    internal abstract class DialogStream : Controller
    {
        #region Fields

        private readonly BlacklightPortDriver parentLine;

        private BlacklightPortErrorStateReporter errorStateReporter;
        private BlacklightPortFunctionIdBuilder functionIdBuilder;

        #endregion

        #region Inspecctors/Mutators

        /// <summary>
        /// reference to the parent line associated to the current stream.
        /// </summary>
        /// <value>
        /// The parent line.
        /// </value>
        public BlacklightPortDriver DeleteFileAndTestStream { get { return parentLine; } }

        /// <summary>
        /// A reporter of the Blacklight connector's error state.
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return errorStateReporter; }
            private set { errorStateReporter = value; }
        }

        /// <summary>
        /// Gets the function identifier builder for these controller's functions.
        /// </summary>
        /// <value>
        /// The function identifier builder.
        /// </value>
        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return functionIdBuilder; }
            private set { functionIdBuilder = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogStream"/> class.
        /// </summary>
        /// <param name="parentLine">The parent line.</param>
        protected DialogStream(BlacklightPortDriver parentLine)
        {
            // The parent line must be stored before the id builder is created, since the builder
            // is given it through the DeleteFileAndTestStream property.
            this.parentLine = parentLine;

            FunctionIdBuilder = new BlacklightPortFunctionIdBuilder(DeleteFileAndTestStream);

            // Outside the broadcast family the error state reporter is never created and its
            // property stays null, so callers must not assume it exists.
            if (Options.Options.IsBroadcastFamily)
            {
                BlacklightPortErrorStateReporter = new BlacklightPortErrorStateReporter(this.parentLine);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the control.
        /// </summary>
        public override void InitControl()
        {
            // The base controller is initialized first, before any functions are registered under
            // this controller.
            base.InitControl();

            // Each function is created for its side effects and not kept; the id builder qualifies
            // each name by this port, so the same names can be reused on every port.
            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"),
                                                      DeleteFileAndTestStream);

            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"),
                                                 DeleteFileAndTestStream);

            // Signal lock and redundancy functions are published only for the broadcast family,
            // matching the reporter created in the constructor.
            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"),
                                               DeleteFileAndTestStream);

                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"),
                                               DeleteFileAndTestStream);
            }
        }

        #endregion
    }
}
