/*
 * Adds device-type handling to the base port controller for primary ports. Construction also
 * builds a MADI-on-Blacklight controller from the driver's MadiOnBlacklight part and the device
 * manager. After the base initialisation, InitControl creates the detected and configured
 * device-type functions. It then subscribes to the driver's detected-type change event, and each
 * change re-applies the driver's detected type to the MADI controller.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace Blacklight.GenericControl
{ 
    internal sealed class BlacklightPortControllerPrimary: BlacklightPortControllerBase
    {
        private readonly MadiOnBlacklightController madiOnBlacklightController;

        public BlacklightPortControllerPrimary(PrimaryBlacklightPortDriver portDriver, DeviceManager comsController)
            : base(portDriver)
        {
            madiOnBlacklightController = new MadiOnBlacklightController(portDriver.MadiOnBlacklight, comsController);
        }

        public MadiOnBlacklightController MadiOnBlacklightController {
            get {
                return madiOnBlacklightController;
            }
        }

        public override void InitControl()
        {
            // Runs first so that the base functions and the driver's init-complete handling happen
            // before the device-type functions are added.
            base.InitControl();

            // ReSharper disable once UnusedVariable
            new DetectedBlacklightDeviceType(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), BlacklightPortDriver);

            // ReSharper disable once UnusedVariable
            new ConfiguredBlacklightDeviceType(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), BlacklightPortDriver);
            BlacklightPortDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            // Applies the current type immediately, because the event only reports later changes.
            UpdateMadiOnBlacklightDeviceTypes();
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateMadiOnBlacklightDeviceTypes();
        }

        private void UpdateMadiOnBlacklightDeviceTypes()
        {
            madiOnBlacklightController.ApplyDeviceType(BlacklightPortDriver.DetectedDeviceType);
        }
    }
}
