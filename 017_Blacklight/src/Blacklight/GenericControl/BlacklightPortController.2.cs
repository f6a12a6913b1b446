/*
 * Base controller for one blacklight port, holding the port's driver, a function-ID builder made
 * for that driver and, on broadcast-family targets only, an error-state reporter. The constructor
 * sets these three fields. InitControl, called after construction, registers name and is-fitted
 * assigner functions, adds signal-lock and redundancy assigner functions on broadcast-family
 * targets, and adds a redundancy reporter, each bound to the same driver. The derived controllers
 * shown call base.InitControl first and then finish their own setup.
 */
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal abstract class BlacklightPortController : Controller
    {
        private readonly BlacklightPortDriver blacklightPortDriver;
        private readonly BlacklightPortErrorStateReporter errorStateReporter;
        private readonly BlacklightPortFunctionIdBuilder functionIdBuilder;

        protected BlacklightPortController(BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);

            this.blacklightPortDriver = blacklightPortDriver;
            // The builder is given this port's driver, so every function ID built below for this
            // controller is formed for this port from a fixed name.
            functionIdBuilder = new BlacklightPortFunctionIdBuilder(blacklightPortDriver);

            // The same option is tested again in InitControl, where it also decides whether the
            // signal-lock and redundancy assigner functions are created.
            if (Options.Options.IsBroadcastFamily)
            {
                errorStateReporter = new BlacklightPortErrorStateReporter(this.blacklightPortDriver);
            }
        }

        public BlacklightPortDriver BlacklightPortDriver
        {
            get
            {
                PriroraAssert.Assert(blacklightPortDriver != null);
                return blacklightPortDriver;
            }
        }

        // this is null if BlacklightPortErrorStateReporter is not defined for 
        // the current target
        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return errorStateReporter; }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
        {
            get { return functionIdBuilder; }
        }

        public override void InitControl()
        {
            // Base setup runs before any of this port's own functions are created.
            base.InitControl();

            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), BlacklightPortDriver);
            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), BlacklightPortDriver);

            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), BlacklightPortDriver);
                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), BlacklightPortDriver);
            }

            // Created on every target, unlike the redundancy assigner function inside the option
            // check above.
            new RedundancyReporter(BlacklightPortDriver);
        }
    }
}
