/*
 * Base for the port controllers. It holds one port driver and a function id builder tied to that
 * driver, and InitControl creates the generic functions every port exposes. The broadcast-family
 * option decides whether an error state reporter is created in the constructor. It also decides
 * whether signal-lock and redundancy functions are added in InitControl. Both subclasses shown
 * call base.InitControl before their own setup.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    abstract class MemoryOptions : Controller
    {
        private readonly BlacklightPortDriver _blacklightPortDriver;
        private readonly BlacklightPortErrorStateReporter _blacklightPortErrorStateReporter;
        private readonly BlacklightPortFunctionIdBuilder _functionIdBuilder;

        protected MemoryOptions(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);

            _blacklightPortDriver = blacklightPortDriver;
            // Must follow the field assignment, because MatrixController asserts that the field is
            // already set.
            _functionIdBuilder = new BlacklightPortFunctionIdBuilder(MatrixController);

            if (Options.Options.IsBroadcastFamily)
            {
                _blacklightPortErrorStateReporter = new BlacklightPortErrorStateReporter(_blacklightPortDriver);
            }
        }

        public BlacklightPortDriver MatrixController
        {
            get
            {
                PriroraAssert.Assert(_blacklightPortDriver != null);
                return _blacklightPortDriver;
            }
        }

        /// <summary>
        /// Null unless the broadcast-family option was on when the constructor ran.
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get
            {
                return _blacklightPortErrorStateReporter;
            }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get
            {
                return _functionIdBuilder;
            }
        }

        public override void InitControl()
        {
            // This is important!
            base.InitControl();

            // Each function gets an id built from a fixed name through the shared builder and is
            // kept alive by whatever it registers with, not by this class.
            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), _blacklightPortDriver);
            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), _blacklightPortDriver);

            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), _blacklightPortDriver);

                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), _blacklightPortDriver);
            }

            // Created for every port whatever the broadcast option, and not stored here.
            new RedundancyReporter(_blacklightPortDriver);
        }
    }
}
