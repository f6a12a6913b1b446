/*
 * Controller for a primary Blacklight port driver. The constructor builds a
 * MadiOnBlacklightController over the driver's MadiOnBlacklight and, in the live family only, a
 * BlacklightPortMadiPortsManager. InitControl runs the base setup, then installs a port-modes
 * provider if the options support it, and tells the driver that init is complete. It then creates
 * the detected and configured device-type functions. Last, it subscribes to detection changes, so
 * the MADI controller gets the detected device type now and on every later change.
 */
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;

namespace Blacklight.GenericControl
{
    internal sealed class PrimaryBlacklightPortDriverController : BlacklightPortDriverController
    {
        public PrimaryBlacklightPortDriverController(PrimaryBlacklightPortDriver primaryBlacklightPortDriver, DeviceManager bulkIODeviceManager)
            : base(primaryBlacklightPortDriver)
        {
            // These checks run after the base constructor, which has already asserted that the
            // driver is non-null.
            PriroraAssert.Assert(primaryBlacklightPortDriver != null, "primaryBlacklightPortDriver is null");
            PriroraAssert.Assert(bulkIODeviceManager != null, "bulkIODeviceManager is null");
            m_madiOnBlacklightController = new MadiOnBlacklightController(primaryBlacklightPortDriver.MadiOnBlacklight, bulkIODeviceManager);

            // The manager is not stored. Its constructor subscribes it to the driver's
            // ConfiguredDeviceTypeChanged event, which keeps it reachable.
            if (Options.Options.IsLiveFamily)
            {
                // ReSharper disable once ObjectCreationAsStatement
                new BlacklightPortMadiPortsManager(primaryBlacklightPortDriver, bulkIODeviceManager, m_madiOnBlacklightController);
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
        /// Initialized this device controller.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // The cast holds because the constructor accepts only a PrimaryBlacklightPortDriver
            // and passes it to the base.
            var primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)BlacklightPortDriver;

            if (Options.Options.SupportsBlacklightPortModes)
            {
                primaryBlacklightPortDriver.SetBlacklightPortModesProvider(new BlacklightPortFunctionsBuilder(FunctionIdBuilder, primaryBlacklightPortDriver));
            }

            // Runs after the modes provider is set and before the device-type functions and the
            // detection handler are created.
            BlacklightPortDriver.HandleInitControlComplete();

            // ReSharper disable once ObjectCreationAsStatement
            new DetectedBlacklightDeviceTypeFunction(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);

            // ReSharper disable once ObjectCreationAsStatement
            new BlacklightControllerConfigurationFunction(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);

            // The explicit UpdateAllValues call below applies the current type once, so the MADI
            // controller does not wait for the first change event.
            primaryBlacklightPortDriver.DetectedDeviceTypeChanged += EhDetectedDeviceTypeChanged;

            UpdateAllValues();
        }

        private void EhDetectedDeviceTypeChanged(object sender, System.EventArgs e)
        {
            UpdateAllValues();
        }

        private void UpdateAllValues()
        {
            m_madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver) BlacklightPortDriver).DetectedDeviceType);
        }

        private readonly MadiOnBlacklightController m_madiOnBlacklightController;
    }
}
