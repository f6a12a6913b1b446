/*
 * Builds the generic-control functions for one primary port's Blacklight mode settings. These are
 * a sample-rate assigner, a requested-mode function, a configured-mode function and a
 * mode-conflict function, each with an id from the port's builder. The requested and configured
 * mode functions are kept and exposed through IProvidesBlacklightPortModes. The other two are
 * created only for their effects.
 */
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    class DirectorySettings : IProvidesBlacklightPortModes
    {

        /// <summary>
        /// These suffixes are combined by the builder with the port's identity to form each
        /// function id.
        /// </summary>
        private const string sampleRateTail = "BlacklightPortPeripheralSampleRate";
        private const string requestedModeTail = "RequestedBlacklightPortMode";
        private const string configuredModeTail = "ConfiguredBlacklightPortMode";
        private const string modeInConflictTail = "ModeIsInConflict";

        /// <summary>
        /// The two flags feed the inputOnly parameter. The requested mode passes false and the
        /// configured mode passes true.
        /// </summary>
        const bool subrack = false;
        const bool inputOnly = true;

        readonly IProvidesBlacklightPortMode requestedMode;
        readonly IProvidesBlacklightPortMode configuredMode;

        internal DirectorySettings(BlacklightPortFunctionIdBuilder functionIdBuilder, PrimaryBlacklightPortDriver device)
        {
            // This assigner reads from the driver's peripheral sample-rate provider rather than
            // from the driver itself.
            new SampleRateAssignerFunction(functionIdBuilder.BuildFunctionId(sampleRateTail), device.PeripheralSampleRateProvider);

            // The requested and configured modes use separate legends, initial values and
            // valid-mode sets, all taken from BlacklightPortModeFunction.
            requestedMode =
                BuildBlacklightPortModeFunction(functionIdBuilder, requestedModeTail,
                    BlacklightPortModeFunction.RequestedLegends,
                    BlacklightPortModeFunction.InitRequestedValue,
                    BlacklightPortModeFunction.ValidRequestedModes,
                    subrack
            );

            configuredMode =
                BuildBlacklightPortModeFunction(functionIdBuilder, configuredModeTail,
                    BlacklightPortModeFunction.ConfiguredLegends,
                    BlacklightPortModeFunction.InitConfiguredValue,
                    BlacklightPortModeFunction.ValidConfiguredModes,
                    inputOnly);

            // The conflict function is given the whole driver, so it can compare the driver's mode
            // state itself.
            new ModeIsInConflictFunction(functionIdBuilder.BuildFunctionId(modeInConflictTail), device);
        }
        public IProvidesBlacklightPortMode RequestedBlacklightPortMode { get { return requestedMode; } }
        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode { get { return configuredMode; } }

        /// <summary>
        /// Both mode functions are built the same way and differ only in the suffix and the
        /// BlacklightPortModeFunction data passed in.
        /// </summary>
        private static IProvidesBlacklightPortMode BuildBlacklightPortModeFunction(
            BlacklightPortFunctionIdBuilder functionIdBuilder,
            string tail,
            string[] legends,
            EnumValueEventArgs<BlacklightPortMode> initArgs,
            BlacklightPortMode[] validValues,
            bool inputOnly)
        {
            return new BlacklightPortModeFunction(
                functionIdBuilder.BuildFunctionId(tail),
                legends,
                initArgs,
                validValues,
                inputOnly);
        }
    }
}
