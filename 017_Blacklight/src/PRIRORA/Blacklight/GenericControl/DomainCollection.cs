using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Publishes the sample rate, physical port mode, requested and configured port modes, and the
    /// mode conflict flag for one primary port.
    /// </summary>
    internal class DomainCollection : IProvidesBlacklightPortFunctions
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="builder">
        /// The Function Id Builder.
        /// Must not be null.
        /// </param>
        /// <param name="blacklightPortDriver">
        /// The Blacklight Port Driver.
        /// Must not be null.
        /// </param>
        internal DomainCollection(BlacklightPortFunctionIdBuilder builder, PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Each function gets its id from the same builder, so these ids are namespaced per
            // port.
            _ = new SampleRateAssignerFunction(builder.BuildFunctionId(PeripheralSampleRateId),
                     blacklightPortDriver.PeripheralSampleRateProvider);

            //sets a Physical PortMode and publishes it on NetworkSetup in order to initialize consumers of this setting.
            physicalPortMode = new PhysicalPortModeFunction(builder.BuildFunctionId(PhysicalPortModeId),
                PhysicalPortModeFunction.Legends, PhysicalPortModeFunction.InitPhysicalPortModeValue, PhysicalPortModeFunction.ValidModes);

            //sets a Requested Blacklight Port Mode and publishes it on NetworkSetup in order to initialize consumers of this setting.
            requestedBlacklightPortMode = CreateBlacklightPortModeFunction(builder, RequestedBlacklightPortModeId, BlacklightPortModeFunction.RequestedLegends,
                BlacklightPortModeFunction.InitRequestedValue, BlacklightPortModeFunction.ValidRequestedModes, isConfigured: RequestedIsConfigured);

            //sets a Configured Blacklight Port Mode and publishes it on NetworkSetup in order to initialize consumers of this setting.
            configuredBlacklightPortMode = CreateBlacklightPortModeFunction(builder, ConfiguredBlacklightPortModeId, BlacklightPortModeFunction.ConfiguredLegends,
                BlacklightPortModeFunction.InitConfiguredValue, BlacklightPortModeFunction.ValidConfiguredModes, isConfigured: ConfiguredIsConfigured);

            // The conflict function is handed the driver, so it is created after the mode
            // functions that the driver will expose.
            _ = new ModeIsInConflictFunction(builder.BuildFunctionId(ModeIsInConflictId), blacklightPortDriver);
        }

        #endregion // Constructors

        #region Public IProvidesBlacklightPortFunctions Properties

        /// <summary>
        /// Gets the Physical PortMode.
        /// Must not be null.
        /// </summary>
        public IProvidesPhysicalPortMode PhysicalPortMode
        {
            get { return physicalPortMode; }
        }

        /// <summary>
        /// Gets the Requested Blacklight Port Mode.
        /// Must not be null.
        /// </summary>
        public IProvidesBlacklightPortMode RequestedBlacklightPortMode
        {
            get { return requestedBlacklightPortMode; }
        }

        /// <summary>
        /// Gets the Current Blacklight Port Mode.
        /// Must not be null.
        /// </summary>
        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode
        {
            get { return configuredBlacklightPortMode; }
        }

        #endregion // Public IProvidesBlacklightPortFunctions Properties


        #region Private Utility Methods

        /// <summary>
        /// Wraps construction of a port mode function so that the two mode functions differ only by
        /// their arguments.
        /// </summary>
        private static IProvidesBlacklightPortMode CreateBlacklightPortModeFunction(BlacklightPortFunctionIdBuilder builder,
            string functionName,
            string[] legends,
            EnumValueEventArgs<BlacklightPortMode> initValue,
            BlacklightPortMode[] validModes,
            bool isConfigured)
        {
            return new BlacklightPortModeFunction(builder.BuildFunctionId(functionName), legends, initValue, validModes, isConfigured);
        }

        #endregion // Private Utility Methods

        #region constants

        private const string PeripheralSampleRateId = "BlacklightPortPeripheralSampleRate";
        private const string PhysicalPortModeId = "PhysicalPortMode";
        private const string RequestedBlacklightPortModeId = "RequestedBlacklightPortMode";
        private const string ConfiguredBlacklightPortModeId = "ConfiguredBlacklightPortMode";
        private const string ModeIsInConflictId = "ModeIsInConflict";

        /// <summary>
        /// Named constants keep the isConfigured arguments readable at the call sites: requested is
        /// false, configured is true.
        /// </summary>
        private const bool RequestedIsConfigured = false;
        private const bool ConfiguredIsConfigured = true;

        #endregion

        #region Private Fields

        private readonly IProvidesPhysicalPortMode physicalPortMode;
        private readonly IProvidesBlacklightPortMode requestedBlacklightPortMode;
        private readonly IProvidesBlacklightPortMode configuredBlacklightPortMode;

        #endregion // Private Fields
    }
}
