/*
 * Base controller for one Blacklight port driver. The constructor stores the driver, creates a
 * function-id builder keyed to it and, in broadcast-family builds only, an error-state reporter.
 * InitControl then creates the assigner functions and a redundancy reporter. Subclasses must call
 * base.InitControl before using FunctionIdBuilder-based functions of their own.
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
    /// <summary>
    /// Implements a controller for each blacklight card device.
    /// </summary>
    abstract class ControlManager : Controller
    {
        protected ControlManager(BlacklightPortDriver driver)
            : base()
        {
            // The Device property asserts the same condition, so a null driver is caught here at
            // construction.
            PriroraAssert.Assert(driver != null);

            device = driver;

            // All function ids this controller and its subclasses create come from this builder,
            // so they are scoped to this one port.
            FunctionIdBuilder = new BlacklightPortFunctionIdBuilder(Device);

            // Outside the broadcast family the reporter is never created, and the
            // BlacklightPortErrorStateReporter property returns null.
            if (Options.Options.IsBroadcastFamily)
            {
                blacklightErrorStateFunctions =
                    new BlacklightPortErrorStateReporter(device);
            }
        }

        public BlacklightPortDriver Device
        {
            get
            {
                PriroraAssert.Assert(device != null);
                return device;
            }
        }

        public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
        {
            get { return blacklightErrorStateFunctions; }
        }

        protected BlacklightPortFunctionIdBuilder FunctionIdBuilder { get; private set; }

        public override void InitControl()
        {
            // The base controller initialises first, so its setup precedes the port-specific
            // functions.
            base.InitControl();

            // These function objects are created for their side effects. No reference is kept to
            // them.
            new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), device);
            new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), device);

            // Signal lock and redundancy assigners exist only in broadcast-family builds. This
            // matches the condition used for the error reporter.
            if (Options.Options.IsBroadcastFamily)
            {
                new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), device);
                new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), device);
            }

            // The redundancy reporter is created in every build, whatever the family.
            new RedundancyReporter(device);
        }

        readonly BlacklightPortDriver device;
        readonly BlacklightPortErrorStateReporter blacklightErrorStateFunctions;
    }
}
