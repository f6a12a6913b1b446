namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO;
    using PRIRORA.UtilsLib;
    using Options;

    /// <summary>
    /// Creates and hooks controls for a instance <see cref="NodeResolver"/> related to
    /// a <see cref="PrimaryBlacklightPortDriver"/>.
    /// </summary>
    internal sealed class OutlineLoader : NodeResolver
    {
        /// <summary>
        /// Stores the <see cref="MadiOnBlacklightController"/> instance.
        /// </summary>
        private readonly MadiOnBlacklightController madiOnBlacklightController;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineLoader"/> class.
        /// </summary>
        public OutlineLoader(PrimaryBlacklightPortDriver primaryBlacklightPortDriver, DeviceManager deviceManager)
            : base(primaryBlacklightPortDriver)
        {
            // The base constructor has already used the driver by this point, so a null driver
            // fails there first.
            PriroraAssert.Assert(primaryBlacklightPortDriver != null);
            PriroraAssert.Assert(deviceManager != null);

            this.madiOnBlacklightController = new MadiOnBlacklightController(
                primaryBlacklightPortDriver.MadiOnBlacklight,
                deviceManager);

            // Without bridge device support no SolutionLoader is made, so mode changes never clear
            // remote devices.
            if (!Options.SupportsBridgeDevices)
            {
                return;
            }

            // Not stored; it stays alive through the driver event it subscribes to.
            new SolutionLoader(primaryBlacklightPortDriver, deviceManager, this.madiOnBlacklightController);
        }

        /// <summary>
        /// Gets the <see cref="MadiOnBlacklightController"/> instance.
        /// </summary>
        public MadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                PriroraAssert.Assert(this.madiOnBlacklightController != null);
                return this.madiOnBlacklightController;
            }
        }

        /// <summary>
        /// Initializes all functions that are attached to this node.
        /// </summary>
        public override void InitControl()
        {
            // Base class init must be called first, as it initializes things like the Enabled functions.
            base.InitControl();
            var primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)this.BlacklightPortDriver;
            if (Options.SupportsBridgeDevices)
            {
                // The modes provider must be set before HandleInitControlComplete below so the
                // driver sees it when completing initialisation.
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(
                    new BlacklightPortFunctionsBuilder(this.FunctionIdBuilder, primaryBlacklightPortDriver));
            }

            // Called after all base functions exist, and before the device type functions and
            // event hookup.
            this.BlacklightPortDriver.HandleInitControlComplete();

            new PartitionCollection(this.FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);
            new AspectTable(this.FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);

            // The handler is subscribed first and the current type is then applied once, so the
            // controller starts in step with the driver.
            primaryBlacklightPortDriver.DetectedDeviceTypeChanged += this.DetectedHardwareTypeStateChanged;
            this.ApplyDeviceType();
        }

        /// <summary>
        /// Called when <see cref="PrimaryBlacklightPortDriver.DetectedDeviceType"/>
        /// state changes.
        /// </summary>
        private void DetectedHardwareTypeStateChanged(object sender, System.EventArgs e)
        {
            this.ApplyDeviceType();
        }

        /// <summary>
        /// Sends the device type state from <see cref="PrimaryBlacklightPortDriver.DetectedDeviceType"/>
        /// to the <see cref="MadiOnBlacklightController"/>.
        /// </summary>
        private void ApplyDeviceType()
        {
            // The cast is valid because the constructor accepts only a
            // PrimaryBlacklightPortDriver.
            this.madiOnBlacklightController.ApplyDeviceType(
                ((PrimaryBlacklightPortDriver)this.BlacklightPortDriver).DetectedDeviceType);
        }
    }
}
