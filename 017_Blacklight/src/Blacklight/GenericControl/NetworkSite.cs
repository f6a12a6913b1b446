/*
 * Controller for a primary blacklight port. Construction builds a MADI controller for the driver's
 * MadiOnBlacklight, and when bridge devices are supported it also builds a DialogHelper to handle
 * bridge mode. InitControl runs the shared base setup and, with bridge support, gives the driver
 * an ActivatorTree as its mode provider. It then signals init complete and adds the detected and
 * configured device type functions. Finally it applies the detected device type to the MADI
 * controller, now and again on every detected type change.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using AudioEngine = PRIRORA.AudioEngineLib.AudioEngine;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight.GenericControl;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// This class configures and handles interactions with the PrimaryBlacklightPortDriver.
    /// </summary>
    internal sealed class NetworkSite : AddinStream
    {
        /// <summary>
        /// Built once in the constructor and read by the asserting property and the device type
        /// refresh.
        /// </summary>
        private readonly MadiOnBlacklightController _audioBlacklightPortController;

        public NetworkSite(
            PrimaryBlacklightPortDriver blacklightPortDriver,
            DeviceManager deviceManager)
            : base(blacklightPortDriver)
        {
            // The base constructor already asserts the driver; this adds the check on
            // deviceManager.
            PriroraAssert.Assert(blacklightPortDriver != null);
            PriroraAssert.Assert(deviceManager != null);

            _audioBlacklightPortController = new MadiOnBlacklightController(
                            blacklightPortDriver.MadiOnBlacklight,
                            deviceManager);
            if (Options.Options.SupportsBridgeDevices)
            {
                // The local is never read, but the DialogHelper's subscription to the driver's
                // event keeps it reachable.
                var audioBridge = new DialogHelper(blacklightPortDriver,deviceManager,_audioBlacklightPortController );
            }
        }

        public MadiOnBlacklightController ResolveActionAndPublishAssistant
        {
            get
            {
                PriroraAssert.Assert(_audioBlacklightPortController != null);
                return _audioBlacklightPortController;
            }
        }

        public override void InitControl()
        {
            base.InitControl();
            
            // The constructor only accepts a PrimaryBlacklightPortDriver, so this cast holds.
            var blacklightPortDriver = (PrimaryBlacklightPortDriver) SplitDockingPaneAndPublishAssistant;  // cast to what we know it is.
            if (Options.Options.SupportsBridgeDevices)
            {
                // The mode functions share this controller's function id builder.
                blacklightPortDriver.SetBlacklightPortModesProvider(
                    new ActivatorTree(FunctionIdBuilder, blacklightPortDriver));
            }
            // Called after the modes provider has been set and before the device type functions
            // and the event subscription are added.
            SplitDockingPaneAndPublishAssistant.HandleInitControlComplete();

            // ReSharper disable once ObjectCreationAsStatement
            new TreeNodeCollection(
                FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"),
                blacklightPortDriver);

            // ReSharper disable once ObjectCreationAsStatement
            new DeploymentConverter(
                FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"),
                blacklightPortDriver);
            
            // Subscribes first and then refreshes once, so the MADI controller matches the current
            // detected type from the start.
            blacklightPortDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            
            RefreshConfiguredAudioBlacklightPortController();
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs eventArgs)
        {
            RefreshConfiguredAudioBlacklightPortController();
        }

        private void RefreshConfiguredAudioBlacklightPortController()
        {
            // Reads the detected type fresh from the driver on every call and passes it straight
            // to ApplyDeviceType.
            BlacklightDeviceType detectedDeviceType = ((PrimaryBlacklightPortDriver)SplitDockingPaneAndPublishAssistant).DetectedDeviceType;
            _audioBlacklightPortController.ApplyDeviceType(detectedDeviceType);
        }
    }
}
