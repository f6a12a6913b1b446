/*
 * Controller for a primary port driver that also owns a MADI-on-Blacklight controller. InitControl
 * runs the base setup and, when bridging is supported, installs the mode-settings provider. It
 * then signals completion to the driver and creates the detected and configured device-type
 * displays. Finally it subscribes to detected-type changes so the MADI controller is told the
 * current detected type at start and after each change.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using System;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    sealed class SymbolStream : ControlManager
    {
        readonly MadiOnBlacklightController madiOnBlacklightController;

        public SymbolStream(PrimaryBlacklightPortDriver driver, DeviceManager deviceManager)
            : base(driver)
        {
            PriroraAssert.Assert(driver != null);
            PriroraAssert.Assert(deviceManager != null);
            // The MADI controller is created at construction, so MadiController is available
            // before InitControl runs.
            madiOnBlacklightController = new MadiOnBlacklightController(driver.MadiOnBlacklight, deviceManager);
        }

        public MadiOnBlacklightController MadiController
        {
            get
            {
                PriroraAssert.Assert(madiOnBlacklightController != null);
                return madiOnBlacklightController;
            }
        }

        public override void InitControl()
        {
            base.InitControl();

            // The base constructor only accepted a BlacklightPortDriver. This cast relies on this
            // class's constructor having taken a primary driver.
            var device = (PrimaryBlacklightPortDriver)Device;

            if (Options.Options.SupportsBlacklightBridge)
            {
                // Without bridge support no mode provider is installed, and DirectorySettings'
                // mode functions are never created.
                device.SetBlacklightPortModesProvider(new DirectorySettings(FunctionIdBuilder, device));
            }

            // The mode provider, when used, is installed before completion is signalled. The
            // device-type displays and the change subscription are created afterwards.
            Device.HandleInitControlComplete();

            new ConfigManager(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), device);

            new StreamSettings(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), device);

            device.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            // The initial call applies the type detected so far, because the event handler only
            // covers later changes.
            UpdateMadiControllerDeviceType();
        }

        void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateMadiControllerDeviceType();
        }

        private void UpdateMadiControllerDeviceType()
        {
            madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver)Device).DetectedDeviceType);
        }
    }
}
