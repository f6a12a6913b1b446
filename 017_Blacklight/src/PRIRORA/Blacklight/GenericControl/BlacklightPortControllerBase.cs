/*
 * Holds the control setup shared by primary and secondary Blacklight port controllers. The
 * constructor keeps the driver and builds a function id builder for it. It builds an error state
 * reporter only for the broadcast family. InitControl creates the port name and fitted functions,
 * adds the signal lock and redundancy functions for the broadcast family, and creates a
 * RedundancyReporter in every case. Both derived controllers call base.InitControl before adding
 * their own steps.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using BulkIO.GenericControl;
    using BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice.GenericControl.Reporting;
    using UtilsLib;

    using OptionsLib = Options.Options;

    internal abstract class BlacklightPortControllerBase : Controller
    {
        private readonly BlacklightPortDriver _blacklightPortDriver;
        private readonly Reporting.BlacklightPortErrorStateReporter _blacklightPortErrorStateReporter;
        private readonly BlacklightPortFunctionIdBuilder _blacklightPortFunctionIdBuilder;

        protected BlacklightPortControllerBase(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);
            _blacklightPortDriver = blacklightPortDriver;
            // Goes through the BlacklightPortDriver property, so the field must already be
            // assigned on the line above or the property's assertion fails.
            _blacklightPortFunctionIdBuilder = new BlacklightPortFunctionIdBuilder(BlacklightPortDriver);
            if (OptionsLib.IsBroadcastFamily)
            {
                _blacklightPortErrorStateReporter = new Reporting.BlacklightPortErrorStateReporter(_blacklightPortDriver);
            }
        }

        public BlacklightPortDriver BlacklightPortDriver
        {
            get
            {
                PriroraAssert.Assert(_blacklightPortDriver != null);
                return _blacklightPortDriver;
            }
        }

        /// <summary>
        /// Returns null outside the broadcast family, since the reporter is only created there.
        /// </summary>
        public Reporting.BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return _blacklightPortErrorStateReporter; }
        }

        /// <summary>
        /// Derived classes use this same builder, so all function ids for this port are built
        /// against the same driver.
        /// </summary>
        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return _blacklightPortFunctionIdBuilder; }
        }

        public override void InitControl()
        {
            base.InitControl();

            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), _blacklightPortDriver);
            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), _blacklightPortDriver);
            if (OptionsLib.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), _blacklightPortDriver);
                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), _blacklightPortDriver);
            }

            // Created for every family, unlike the redundancy assigner function, which exists only
            // for the broadcast family.
            new RedundancyReporter(_blacklightPortDriver);
        }
    }
}
