namespace PRIRORA.Blacklight.GenericControl
{
    using System;

    using Blacklight;
    using BulkIO;
    using UtilsLib;

    #region PrimaryBlacklightPortController

    /// <summary>
    ///     Controls and monitors states and settings for a Primary
    ///     Blacklight port.
    /// </summary>
    internal sealed class PrimaryBlacklightPortController : BlacklightPortController
    {
        #region private fields

        /// <summary>
        ///     MADI on Bl controller. Manages subordinate MADI port
        ///     controllers inside the Blacklight and Bl Madi Card
        ///     (if fitted)
        /// </summary>
        private readonly MadiOnBlacklightController m_MadiOnBlacklightController;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="PrimaryBlacklightPortController"/>
        ///     class.
        /// </summary>
        /// <param name="primaryBlacklightPortDriver">
        ///     reference to Blacklight port driver
        /// </param>
        /// <param name="deviceManager">
        ///     reference to global device manager
        /// </param>
        public PrimaryBlacklightPortController(
            PrimaryBlacklightPortDriver primaryBlacklightPortDriver,
            DeviceManager deviceManager)
            : base(primaryBlacklightPortDriver)
        {
            // The device manager is required because both the MADI controller and the bridge
            // helper use it.
            PriroraAssert.Assert(primaryBlacklightPortDriver != null, "primaryBlacklightPortDriver is null");
            PriroraAssert.Assert(deviceManager != null, "bulkIODeviceManager is null");

            // instantiate MADI On Blacklight Controller
            // let the Port Driver pick the MADI on Blacklight module

            m_MadiOnBlacklightController =
                new MadiOnBlacklightController(
                    primaryBlacklightPortDriver.MadiOnBlacklight,
                    deviceManager);

            // The bridge mode helper exists only in live builds. It is not stored, so the driver's
            // event subscription keeps it alive.
            if (Options.Options.IsLiveFamily)
            {
                // instantiate bridge mode MADI helper
                new BridgeModeMadiHelper(
                    primaryBlacklightPortDriver,
                    deviceManager,
                    m_MadiOnBlacklightController);
            }
        }

        #endregion construction

        #region public properties

        /// <summary>
        ///     Gets Madi on Bl controller.
        /// </summary>
        public MadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                PriroraAssert.Assert(
                    m_MadiOnBlacklightController != null, "m_madiOnBlacklightController is null");
                return m_MadiOnBlacklightController;
            }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        ///     initializes this control
        /// </summary>
        public override void InitControl()
        {
            // Base initialization creates the generic assigners before the port mode provider is
            // installed.
            base.InitControl();

            var primaryBlacklightPortDriver =
                (PrimaryBlacklightPortDriver)BlacklightPortDriver;

            // The port mode provider must be set before HandleInitControlComplete, so the driver
            // completes with its modes available.
            if (Options.Options.SupportsBlacklightPortModes)
            {
                // instantiate provider of port functions: BL Port Mode
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(
                    new BlacklightPortFunctionsBuilder(
                        FunctionIdBuilder,
                        primaryBlacklightPortDriver));
            }

            // This is called after the provider is set and before the device type assigners
            // subscribe to the driver.
            BlacklightPortDriver.HandleInitControlComplete();

            // blacklight device type
            new DetectedDeviceTypeAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"),
                primaryBlacklightPortDriver);
            new ConfiguredDeviceTypeAssignerFunction(
                FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"),
                primaryBlacklightPortDriver);
            // This subscribes to driver events alongside the assigner subscriptions. The call that
            // follows applies the current type once, so the MADI state is right before any change
            // event.
            primaryBlacklightPortDriver.DetectedDeviceTypeChanged +=
                PortDriver_DetectedDeviceTypeChanged;

            // madi
            ActivateMadiOnBlacklightController();
        }

        #endregion public methods

        #region event handling

        /// <summary>
        ///     applies the detected device type to the MADI on Bl
        ///     controller when the Blacklight port changes it
        /// </summary>
        /// <param name="sender">
        ///     reference to object sending the event
        /// </param>
        /// <param name="e">
        ///     reference to EventArgs
        /// </param>
        private void PortDriver_DetectedDeviceTypeChanged(
            object sender,
            EventArgs e)
        {
            ActivateMadiOnBlacklightController();
        }

        /// <summary>
        /// The MADI controller always follows the detected device type, never the configured one.
        /// </summary>
        private void ActivateMadiOnBlacklightController()
        {
            m_MadiOnBlacklightController.ApplyDeviceType(
                ((PrimaryBlacklightPortDriver)BlacklightPortDriver).DetectedDeviceType);
        }

        #endregion event handling
    }

    #endregion PrimaryBlacklightPortController
}
