/*
 * Abstract base for controllers that each wrap one Blacklight port driver. The constructor stores
 * the driver and builds a function-id builder from it; in the broadcast family only, it also
 * builds an error-state reporter. InitControl creates the port-name and is-fitted functions, adds
 * signal-lock and redundancy functions in the broadcast family, and always creates a redundancy
 * reporter. None of these objects is kept here. Both subclasses call base.InitControl before their
 * own setup.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal abstract class BlacklightPortDriverController : Controller
    {
        protected BlacklightPortDriverController(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);

            m_blacklightPortDriver = blacklightPortDriver;
            // Must follow the assignment above, because the BlacklightPortDriver property asserts
            // that the field is already set.
            m_functionIdBuilder = new BlacklightPortFunctionIdBuilder(BlacklightPortDriver);

            if (Options.Options.IsBroadcastFamily)
            {
                m_errorStateReporter = new BlacklightPortErrorStateReporter(m_blacklightPortDriver);
            }
        }

        public BlacklightPortDriver BlacklightPortDriver
        {
            get
            {
                PriroraAssert.Assert(m_blacklightPortDriver != null);
                return m_blacklightPortDriver;
            }
        }

        /// <summary>
        /// Returns null unless the broadcast family was active when this controller was
        /// constructed.
        /// </summary>
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return m_errorStateReporter; }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return m_functionIdBuilder; }
        }

        public override void InitControl()
        {
            base.InitControl();
            // ReSharper disable once ObjectCreationAsStatement
            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), BlacklightPortDriver);
            // ReSharper disable once ObjectCreationAsStatement
            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), m_blacklightPortDriver);

            // Uses the same family check as the constructor. The redundancy reporter below is
            // created in every family.
            if (Options.Options.IsBroadcastFamily)
            {
                // ReSharper disable once ObjectCreationAsStatement
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), m_blacklightPortDriver);
                // ReSharper disable once ObjectCreationAsStatement
                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), m_blacklightPortDriver);
            }

            // No need to hold on to a reference to the RedundancyReporter
            // ReSharper disable once ObjectCreationAsStatement
            new RedundancyReporter(m_blacklightPortDriver);
        }

        private readonly BlacklightPortDriver m_blacklightPortDriver;
        /// <summary>
        /// Null outside the broadcast family.
        /// </summary>
        private readonly BlacklightPortErrorStateReporter m_errorStateReporter;
        private readonly BlacklightPortFunctionIdBuilder m_functionIdBuilder;
    }
}
