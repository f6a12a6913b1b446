using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// BlacklightPort Library Control class responsible for sending
    /// Value Change Notifications when its BlacklightPort
    /// Clock State or Input Data has changed.
    /// </summary>
    internal sealed class DirectoryProvider : TemplateToken
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="blacklightPortDriver">
        /// The Blacklight Port Driver.
        /// Must not be null.
        /// </param>
        /// <param name="deviceManager">
        /// The Device Manager.
        /// Must not be null.
        /// </param>
        public DirectoryProvider(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager)
            : base(blacklightPortDriver)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);
            PriroraAssert.Assert(deviceManager != null);

            // The MADI controller is built in the constructor so the bridge policy below can be
            // given it.
            madiOnBlacklightController = new MadiOnBlacklightController(blacklightPortDriver.MadiOnBlacklight, deviceManager);

            if (Options.Options.SupportsBridgeDevices)
            {
                //setup policy for removing resources for bridge mode ports
                new StubType(blacklightPortDriver, deviceManager, madiOnBlacklightController);
            }
        }

        #endregion

        #region Internal Accessors

        /// <summary>
        /// Gets the MADI Controller.
        /// Must not be null.
        /// </summary>
        public MadiOnBlacklightController ToggleTextFileAndPublishLine
        {
            get
            {
                PriroraAssert.Assert(madiOnBlacklightController != null);
                return madiOnBlacklightController;
            }
        }

        #endregion

        #region Controller Overrides

        /// <summary>
        /// Method called when the Blacklight Port Controller
        /// is initializing.
        /// </summary>
        public override void InitControl()
        {
            // The base functions are published before this port's own functions.
            base.InitControl();
            PrimaryBlacklightPortDriver blacklightPort = (PrimaryBlacklightPortDriver)SelectQueueAndPublishLine;

            if (Options.Options.SupportsBridgeDevices)
            {
                // The mode provider is set before HandleInitControlComplete is called, so the
                // driver has its modes when it completes.
                blacklightPort.SetBlacklightPortModesProvider(new DomainCollection(FunctionIdBuilder, blacklightPort));
            }

            blacklightPort.HandleInitControlComplete();

            _ = new BitmapSite(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), blacklightPort);
            _ = new NodeTable(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), blacklightPort);

            // Subscribes before applying the current type, so a change between the two is not
            // lost.
            blacklightPort.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            ApplyDetectedDeviceType();

        }

        #endregion // Controller Overrides

        #region Event Handling

        /// <summary>
        /// Method fired when the BlacklightPort Driver
        /// DetectedDeviceType changes.
        /// </summary>
        /// <param name="sender">
        /// Object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event arguments
        /// </param>
        private void OnDetectedDeviceTypeChanged(object sender, System.EventArgs e)
        {
            ApplyDetectedDeviceType();
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// Called when the Blacklight Port Device Type Changes
        /// to update the valid state of our Functions.
        /// </summary>
        private void ApplyDetectedDeviceType()
        {
            // The cast holds because the constructor takes only a PrimaryBlacklightPortDriver.
            madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver)SelectQueueAndPublishLine).DetectedDeviceType);
        }

        #endregion // Private Utility Methods

        #region Private Fields

        private readonly MadiOnBlacklightController madiOnBlacklightController;

        #endregion // Private Fields
    }
}
