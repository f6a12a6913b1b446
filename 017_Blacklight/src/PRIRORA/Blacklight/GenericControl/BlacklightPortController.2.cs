/*
 * Sets up control for a primary Blacklight port. The constructor builds a
 * MadiOnBlacklightController from the driver's MadiOnBlacklight. When bridge devices are
 * supported, it also builds a BridgeSetup that shares that controller. InitControl adds port modes
 * and the detected and configured device type outputs to the base functions. It keeps the MADI
 * controller in step with the detected device type by reapplying it at startup and on every
 * DetectedDeviceTypeChanged event.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using BulkIO;
    using BulkIO.GenericControl;
    using UtilsLib;

    using OptionsLib = Options.Options;

    internal sealed class BlacklightPortController : BlacklightPortControllerBase
    {
        private readonly MadiOnBlacklightController _madiOnBlacklightController;

        public BlacklightPortController(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager)
            : base(blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);
            PriroraAssert.Assert(deviceManager != null);

            // Built before BridgeSetup, which is handed this instance and walks its MADI port
            // controllers when the configured device type changes.
            _madiOnBlacklightController = new MadiOnBlacklightController(blacklightPortDriver.MadiOnBlacklight, deviceManager);
            if (OptionsLib.SupportsBridgeDevices)
            {
                // Not stored here; it stays reachable through its handler on the driver's
                // ConfiguredDeviceTypeChanged event.
                new BridgeSetup(blacklightPortDriver, deviceManager, _madiOnBlacklightController);
            }
        }

        public MadiOnBlacklightController MadiOnBlacklightController
        {
            get {
                PriroraAssert.Assert(_madiOnBlacklightController != null);
                return _madiOnBlacklightController; }
        }

        public override void InitControl()
        {
            base.InitControl();

            // The cast holds because the constructor only accepts a PrimaryBlacklightPortDriver
            // and passes that same driver to the base.
            PrimaryBlacklightPortDriver primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)BlacklightPortDriver;

            if (OptionsLib.SupportsBridgeDevices)
            {
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(new BlacklightPortFunctionsBuilder(FunctionIdBuilder, primaryBlacklightPortDriver));
            }

            // Called after the port modes provider is set, so the provider is already in place
            // when the driver is told initialization is complete.
            BlacklightPortDriver.HandleInitControlComplete();

            new BlacklightDeviceTypeOutputOnlyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);
            new ConfiguredBlacklightDeviceTypeOutputOnlyAssignerFunction(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);
            // Subscribing before the initial SelectMadiOnBlacklightSlot call below leaves no gap
            // in which a detected-type change could be missed.
            primaryBlacklightPortDriver.DetectedDeviceTypeChanged += EventHandlerForDetectedDeviceTypeChanged;
            //Resolve initial values.
            SelectMadiOnBlacklightSlot();
        }

        private void EventHandlerForDetectedDeviceTypeChanged(object sender, System.EventArgs eventArgs)
        {
            SelectMadiOnBlacklightSlot();
        }

        private void SelectMadiOnBlacklightSlot()
        {
            _madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver)BlacklightPortDriver).DetectedDeviceType);
        }
    }
}
