/*
 * Controller for a primary port driver. Besides the shared MemoryOptions setup, it owns a
 * MadiOnBlacklightController and keeps that controller matched to the detected device type. The
 * constructor builds the MADI controller and, when bridge devices are supported, a RegistryScope
 * that listens to the driver. InitControl runs the base setup and installs the mode provider when
 * bridge devices are supported. It then signals completion to the driver, creates the two
 * device-type display functions and subscribes UpdateDeviceType to detection changes.
 */
using Blacklight.Options;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    internal sealed class EditorDesigner : MemoryOptions
    {
        private readonly MadiOnBlacklightController _madiOnBlacklghtController;

        public EditorDesigner(PrimaryBlacklightPortDriver pmaBlacklightPortDriver, DeviceManager deviceManager)
            : base(pmaBlacklightPortDriver)
        {
            PriroraAssert.Assert(pmaBlacklightPortDriver != null);
            PriroraAssert.Assert(deviceManager != null);

            _madiOnBlacklghtController = new MadiOnBlacklightController(pmaBlacklightPortDriver.MadiOnBlacklight,
                                                                        deviceManager);

            if (Options.Options.SupportsBridgeDevices)
            {
                // The object is not stored; its event subscription on the driver keeps it
                // reachable.
                new RegistryScope(pmaBlacklightPortDriver, deviceManager, _madiOnBlacklghtController);
            }
        }

        public MadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                PriroraAssert.Assert(_madiOnBlacklghtController != null);
                return _madiOnBlacklghtController;
            }
        }

        public override void InitControl()
        {
            // This is important!
            base.InitControl();

            var primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)MatrixController;

            if (Options.Options.SupportsBridgeDevices)
            {
                // Installed before HandleInitControlComplete is called, so the driver already
                // holds its mode functions when told setup is done.
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(new ProjectManager(FunctionIdBuilder, primaryBlacklightPortDriver));
            }

            MatrixController.HandleInitControlComplete();

            // Like RegistryScope, these are kept reachable by the driver events they subscribe to
            // in their constructors.
            new ServerHelper(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);
            new ViewList(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);

            primaryBlacklightPortDriver.DetectedDeviceTypeChanged += UpdateDeviceType;
            // Applies the current detected type at once, since the handler only runs on later
            // changes.
            UpdateDeviceType();
        }

        private void UpdateDeviceType(object sender, System.EventArgs e)
        {
            UpdateDeviceType();
        }

        private void UpdateDeviceType()
        {
            _madiOnBlacklghtController.ApplyDeviceType(((PrimaryBlacklightPortDriver)MatrixController).DetectedDeviceType);
        }
    }
}
