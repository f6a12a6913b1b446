/*
 * Sets up the generic-control functions for one Blacklight port driver. The constructor stores the
 * driver, derives a function-id builder from it and creates an error-state reporter in the
 * broadcast family only. InitControl then creates the port's name and fitted functions, plus the
 * signal-lock and redundancy functions in the broadcast family, and finally a redundancy reporter,
 * all keyed by ids from that builder.
 */
namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.Blacklight.GenericControl.Reporting;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl.Reporting;
    using PRIRORA.UtilsLib;

    internal abstract class ContextSet : Controller
    {
        private readonly BlacklightPortDriver portDriver;
        private readonly BlacklightPortFunctionIdBuilder functionIdBuilder;

        /// <summary>
        /// Left null outside the broadcast family, so any caller of the
        /// BlacklightPortErrorStateReporter property must allow for null.
        /// </summary>
        private readonly BlacklightPortErrorStateReporter errorStateReporter;

        protected ContextSet(BlacklightPortDriver portDriver)
        {
            PriroraAssert.Assert(portDriver != null);
            this.portDriver = portDriver;
            // Must follow the assignment above, because the property passed here asserts that the
            // driver is set and returns it.
            this.functionIdBuilder = new BlacklightPortFunctionIdBuilder(this.DisconnectServerAndAddCommand);
            if (Options.Options.IsBroadcastFamily)
            {
                this.errorStateReporter = new BlacklightPortErrorStateReporter(this.portDriver);
            }
        }

        public BlacklightPortDriver DisconnectServerAndAddCommand
        {
            get
            {
                PriroraAssert.Assert(this.portDriver != null);
                return this.portDriver;
            }
        }

        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return this.errorStateReporter; }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return this.functionIdBuilder; }
        }

        public override void InitControl()
        {
            base.InitControl();
            // Every function gets its id from the same builder, so the ids of different ports
            // differ only by the builder's prefix, regular and index; the created objects are not
            // kept here.
            new HardwareComponentNameAssignerFunction(this.FunctionIdBuilder.BuildFunctionId("PortName"),
                                                      this.portDriver);

            new HardwareIsFittedAssignerFunction(this.FunctionIdBuilder.BuildFunctionId("PortIsFitted"), this.portDriver);

            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(this.FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"),
                                               this.portDriver);

                new RedundancyAssignerFunction(this.FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"),
                                               this.portDriver);
            }

            new RedundancyReporter(this.portDriver);
        }
    }
}
