/*
 * Builds the MADI controller for one primary Blacklight port and, in live-family builds, attaches
 * a ClientConverter to it. InitControl first runs the base initialisation and, when port modes are
 * supported, installs the port-mode functions. It then tells the driver that control
 * initialisation is complete and creates the detected and configured device type functions. Last,
 * it subscribes to detected device type changes and applies the current type once, so the MADI
 * controller matches the hardware before any change event arrives.
 */
using System;
using Options;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    using PRIRORA.BulkIO;

    /// <summary>
    /// Controller for a primary Blacklight port and its MADI ports
    /// </summary>
    internal sealed class DeviceService : ContextSet
    {
        private readonly MadiOnBlacklightController m_madiOnBlacklightController;

        public DeviceService(PrimaryBlacklightPortDriver primaryBlacklightPortDriver, DeviceManager bulkIODeviceManager) : base(primaryBlacklightPortDriver)
        {
            PriroraAssert.Assert(primaryBlacklightPortDriver != null, "primaryBlacklightPortDriver is null");
            PriroraAssert.Assert(bulkIODeviceManager != null, "bulkIODeviceManager is null");

            // The MADI controller is created in the constructor rather than in InitControl, so the
            // property below can be read before initialisation.
            m_madiOnBlacklightController = new MadiOnBlacklightController(primaryBlacklightPortDriver.MadiOnBlacklight, bulkIODeviceManager);
            if (Options.Options.IsLiveFamily)
            {
                // The instance is not stored. It stays alive through its own subscription to the
                // driver's ConfiguredDeviceTypeChanged event.
                new ClientConverter(primaryBlacklightPortDriver, bulkIODeviceManager, m_madiOnBlacklightController);
            }
        }

        public MadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                PriroraAssert.Assert(m_madiOnBlacklightController != null, "m_madiOnBlacklightController is null");
                return m_madiOnBlacklightController;
            }
        }

        /// <summary>
        ///     Initialises the port modes, the device type functions and the device type tracking.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // The cast relies on BlacklightPortDriver being the primary driver that the
            // constructor passed to the base class.
            var primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)BlacklightPortDriver;
            if (Options.Options.SupportsBlacklightPortModes)
            {
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(new BlacklightPortFunctionsBuilder(FunctionIdBuilder, primaryBlacklightPortDriver));
            }
            
            // Completion is signalled after the optional mode provider is set, so the driver
            // already has it when it handles completion.
            BlacklightPortDriver.HandleInitControlComplete();

            // Create Blacklight Device Type functionality
            new DeviceTypeService(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);
            new ConfiguredDeviceTypeService(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);

            primaryBlacklightPortDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            // This initial call covers a type that was detected before the subscription existed.
            UpdateDeviceType();
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateDeviceType();
        }

        /// <summary>
        /// The detected type is read fresh on every call, so the initial call and each later event
        /// apply the driver's current value.
        /// </summary>
        private void UpdateDeviceType()
        {
            m_madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver) BlacklightPortDriver).DetectedDeviceType);
        }
    }
}
