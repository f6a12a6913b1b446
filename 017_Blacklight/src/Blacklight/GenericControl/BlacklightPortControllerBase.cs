/*
 * Base controller for one Blacklight port. The constructor stores the driver and prepares a
 * function-id builder for it. InitControl then creates the port's assigner functions and
 * reporters, gated by product options. When the bridge option is on, the controller passes itself
 * to the driver as an IBuildsBlacklightPortDriverFunctions. The three explicit interface methods
 * build the requested mode, configured mode and conflict functions under fixed function-id names.
 * The driver's HandleInitControlComplete is called only after every function in InitControl has
 * been created.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    abstract class BlacklightPortControllerBase : Controller, IBuildsBlacklightPortDriverFunctions
    {
        private readonly BlacklightPortDriver portDriver;
        /// <summary>
        /// Stays null until BuildModeIsInConflictFunction has run through the interface.
        /// </summary>
        private ModeIsInConflictFunction modeIsInConflictFunction;

        /// <summary>
        /// Stays null unless the product is in the broadcast family, so callers must allow for a
        /// null reporter.
        /// </summary>
        private BlacklightPortErrorStateReporter portErrorStateReporter;
        private BlacklightPortFunctionIdBuilder functionIdBuilder;

        protected BlacklightPortControllerBase(BlacklightPortDriver portDriver)
        {
            PriroraAssert.Assert(portDriver != null);

            this.portDriver = portDriver;
            // All function ids for this port derive from this builder, so every function name
            // below is scoped to this driver.
            FunctionIdBuilder = new BlacklightPortFunctionIdBuilder(BlacklightPortDriver);

            if (Options.Options.IsBroadcastFamily)
                BlacklightPortErrorStateReporter = new BlacklightPortErrorStateReporter(this.portDriver);
        }

        public ModeIsInConflictFunction ModeIsInConflictFunction {
            get { return modeIsInConflictFunction; }
            private set { modeIsInConflictFunction = value; }
        }

        public BlacklightPortDriver BlacklightPortDriver {
            get {
                PriroraAssert.Assert(portDriver != null);
                return portDriver;
            }
        }

        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter {
            get { return portErrorStateReporter; }
            private set { portErrorStateReporter = value; }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder {
            get { return functionIdBuilder; }
            private set { functionIdBuilder = value; }
        }

        public override void InitControl()
        {
            base.InitControl();

            // The created functions and reporters are not kept in fields here. Only the driver and
            // ids are passed to them.
            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"),
                portDriver);

            new HardwareIsFittedAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("PortIsFitted"),
                portDriver);

            if (Options.Options.IsBroadcastFamily) {
                new SignalLockAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"),
                    portDriver);

                new RedundancyAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"),
                    portDriver);
            }

            new RedundancyReporter(portDriver);

            if (Options.Options.SupportsBlacklightBridge) {
                // ReSharper disable once UnusedVariable
                new SampleRateAssignerFunction(
                    FunctionIdBuilder.BuildFunctionId("BlacklightPortPeripheralSampleRate"),
                    portDriver.PeripheralSampleRateProvider);

                // The explicit interface builders below are reachable only through
                // IBuildsBlacklightPortDriverFunctions. Passing this is how they become available
                // to the driver.
                portDriver.InitialiseBlacklightPortModeFunctions(this);
            }


            // Called last so the driver acts only after every function above exists.
            portDriver.HandleInitControlComplete();
        }

        IProvidesBlacklightPortMode IBuildsBlacklightPortDriverFunctions.BuildRequestedBlacklightPortModeFunction()
        {
            // The requested and configured builders differ only in id name, legends, initial
            // value, valid-mode set and the final flag.
            return new BlacklightPortModeFunction(
                FunctionIdBuilder.BuildFunctionId("RequestedBlacklightPortMode"),
                BlacklightPortModeFunction.RequestedLegends,
                BlacklightPortModeFunction.InitRequestedValue,
                BlacklightPortModeFunction.ValidRequestedModes, false);
        }

        IProvidesBlacklightPortMode IBuildsBlacklightPortDriverFunctions.BuildConfiguredBlacklightPortModeFunction()
        {
            return new BlacklightPortModeFunction(
                FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightPortMode"),
                BlacklightPortModeFunction.ConfiguredLegends,
                BlacklightPortModeFunction.InitConfiguredValue,
                BlacklightPortModeFunction.ValidConfiguredModes, true);
        }

        /// <summary>
        /// The instance is stored in the ModeIsInConflictFunction property.
        /// </summary>
        void IBuildsBlacklightPortDriverFunctions.BuildModeIsInConflictFunction()
        {
            ModeIsInConflictFunction = new ModeIsInConflictFunction(
                FunctionIdBuilder.BuildFunctionId("ModeIsInConflict"),
                BlacklightPortDriver);
        }
    }
}
