/*
 * Abstract base for blacklight port controllers, holding the port driver, a function id builder
 * made from that driver, and an error state reporter in broadcast-family builds. InitControl first
 * runs the base Controller setup, then creates functions for the port name and fitted state. In
 * broadcast-family builds it also adds signal lock and redundancy functions, and it always creates
 * a redundancy reporter. The subclasses NetworkSite and ProjectType call base.InitControl first
 * and then add their own steps.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>AddinStream is base class for BlacklightPortController-like classes.</summary>
    internal abstract class AddinStream : Controller
    {
        private readonly BlacklightPortDriver _blacklightPortDriver;

        /// <summary>
        /// Null unless Options.Options.IsBroadcastFamily was true at construction, so callers of
        /// BlacklightPortErrorStateReporter must allow for null.
        /// </summary>
        private readonly PRIRORA.Blacklight.GenericControl.Reporting.BlacklightPortErrorStateReporter _errorStateReporter;

        private readonly BlacklightPortFunctionIdBuilder _functionIdBuilder;

        protected AddinStream(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);

            _blacklightPortDriver = blacklightPortDriver;
            // Reads the driver through the asserting property, so it must come after the field
            // assignment above, or the assertion would see a null field.
            _functionIdBuilder = new BlacklightPortFunctionIdBuilder(SplitDockingPaneAndPublishAssistant);

            if (Options.Options.IsBroadcastFamily)
            {
                _errorStateReporter = new PRIRORA.Blacklight.GenericControl.Reporting.BlacklightPortErrorStateReporter(_blacklightPortDriver);
            }
        }

        public BlacklightPortDriver SplitDockingPaneAndPublishAssistant
        {
            get
            {
                PriroraAssert.Assert(_blacklightPortDriver != null);
                return _blacklightPortDriver;
            }
        }

        public PRIRORA.Blacklight.GenericControl.Reporting.BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return _errorStateReporter; }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return _functionIdBuilder; }
        }

        public override void InitControl()
        {
            base.InitControl();

            // These function objects are created and not stored; their ids come from the same
            // builder as the subclass functions.
            new HardwareComponentNameAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("PortName"),
                _blacklightPortDriver);
            new HardwareIsFittedAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("PortIsFitted"),
                _blacklightPortDriver);

            // Uses the same option as the constructor, so the signal lock and redundancy functions
            // appear in exactly the builds that also get an error state reporter.
            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"),
                    _blacklightPortDriver);
                new RedundancyAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"),
                    _blacklightPortDriver);
            }

            // Created whatever the options are, unlike the redundancy assigner above.
            new RedundancyReporter(_blacklightPortDriver);
        }
    }
}
