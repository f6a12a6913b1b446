/*
 * Creates the mode and sample-rate functions of one primary Blacklight port and keeps the three
 * mode functions for callers. The physical-port-mode function starts from a value derived from the
 * current system capability model and the port's regular. The configured port mode is derived from
 * that same value, while the requested port mode always starts at None. The sample-rate and
 * mode-conflict functions are created with ids from the same builder but are not kept. All ids
 * come from the supplied BlacklightPortFunctionIdBuilder, so they share its prefix, regular and
 * index.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using BulkIO.GenericControl.Functions;
    using BulkIO.GenericControl.Reporting;
    using Functions;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using NetworkTypes;
    using NetworkTypes.IODevice;

    using static UtilsLib.PriroraAssert;

    public class BlacklightPortFunctionsBuilder : IProvidesBlacklightPortFunctions
    {
        /// <summary>
        /// Function-name suffixes that the id builder appends to the port's prefix; changing one
        /// changes that function's id.
        /// </summary>
        private const string blacklightPortPeripheralSampleRate = "BlacklightPortPeripheralSampleRate";
        private const string physicalPortMode = "PhysicalPortMode";
        private const string requestedBlacklightPortMode = "RequestedBlacklightPortMode";
        private const string configuredBlacklightPortMode = "ConfiguredBlacklightPortMode";
        private const string modeIsInConflict = "ModeIsInConflict";
        private const bool useDspUserUnitsWithRequestedBlacklightModeFunction = false;
        private const bool useDspUserUnitsWithConfiguredBlacklightModeFunction = true;
        private readonly IProvidesPhysicalPortMode physicalPortModeFunction;
        private readonly IProvidesBlacklightPortMode requestedBlacklightPortModeFunction;
        private readonly IProvidesBlacklightPortMode configuredBlacklightPortModeFunction;


        internal BlacklightPortFunctionsBuilder(BlacklightPortFunctionIdBuilder functionIdBuilder,
                                                PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Reads the driver's PeripheralSampleRateProvider at construction, so that provider
            // must already be set; GlobalBlacklightController assigns it before creating the port
            // controller.
            new SampleRateAssignerFunction(
                functionIdBuilder.BuildFunctionId(BlacklightPortFunctionsBuilder.blacklightPortPeripheralSampleRate),
                blacklightPortDriver.PeripheralSampleRateProvider);

            // The model is read once here, so later model changes do not alter these initial
            // values.
            var initialModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            var initialValue = PhysicalPortModeFunction.GetInitValue(functionIdBuilder.Regular, initialModel);

            this.physicalPortModeFunction =
                    new PhysicalPortModeFunction(
                        functionIdBuilder.BuildFunctionId(BlacklightPortFunctionsBuilder.physicalPortMode),
                        PhysicalPortModeFunction.Legends, EnumValueEventArgs<PhysicalPortMode>.GetEnumValueEventArgs(initialValue),
                        PhysicalPortModeFunction.ValidModes);
            // The requested mode starts at None and does not use DSP user units, unlike the
            // configured mode built below.
            this.requestedBlacklightPortModeFunction = 
                BlacklightPortFunctionsBuilder.BuildBlacklightPortModeFunction(functionIdBuilder, BlacklightPortFunctionsBuilder.requestedBlacklightPortMode, BlacklightPortModeFunction.RequestedLegends, EnumValueEventArgs<BlacklightPortMode>.GetEnumValueEventArgs(BlacklightPortMode.None), BlacklightPortModeFunction.ValidRequestedModes, false);

            // Example: an initial physical mode of XLight gives a configured mode of XLightBridge,
            // and any other physical mode gives Concentrator.
            var configuredPortModeInitialValue = initialValue == NetworkTypes.IODevice.PhysicalPortMode.XLight
                                                     ? BlacklightPortMode.XLightBridge
                                                     : BlacklightPortMode.Concentrator;
            this.configuredBlacklightPortModeFunction =
                BlacklightPortFunctionsBuilder.BuildBlacklightPortModeFunction(functionIdBuilder, BlacklightPortFunctionsBuilder.configuredBlacklightPortMode, BlacklightPortModeFunction.ConfiguredLegends, EnumValueEventArgs<BlacklightPortMode>.GetEnumValueEventArgs(configuredPortModeInitialValue), BlacklightPortModeFunction.ValidConfiguredModes, true);

            new ModeIsInConflictFunction(functionIdBuilder.BuildFunctionId(BlacklightPortFunctionsBuilder.modeIsInConflict), blacklightPortDriver);
        }

        public IProvidesPhysicalPortMode PhysicalPortMode
        {
            get { return this.physicalPortModeFunction; }
        }

        public IProvidesBlacklightPortMode RequestedBlacklightPortMode
        {
            get { return this.requestedBlacklightPortModeFunction; }
        }

        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode
        {
            get { return this.configuredBlacklightPortModeFunction; }
        }


        /// <summary>
        /// Shared by the requested and configured mode functions, which differ only in name suffix,
        /// legends, default, valid modes and DSP-user-units flag.
        /// </summary>
        private static IProvidesBlacklightPortMode BuildBlacklightPortModeFunction(BlacklightPortFunctionIdBuilder functionIdBuilder,
                                                  string functionIdSuffix,
                                                  string[] legends,
                                                  EnumValueEventArgs<BlacklightPortMode> defaultValue,
                                                  BlacklightPortMode[] validModes, 
                                                  bool useDspUserUnits)
        {
            return new BlacklightPortModeFunction(
                functionIdBuilder.BuildFunctionId(functionIdSuffix), legends, defaultValue, validModes, useDspUserUnits);
        }

    }
}
