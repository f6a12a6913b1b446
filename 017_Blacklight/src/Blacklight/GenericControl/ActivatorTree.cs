/*
 * Builds the mode functions for one primary blacklight port, each with an id made by the shared
 * function id builder from a fixed name. Five functions are built: a peripheral sample rate
 * reporter, a physical port mode, a requested and a configured blacklight port mode, and a mode
 * conflict function. Only the three mode functions are stored, and they are exposed through the
 * IProvidesBlacklightPortFunctions properties. The sample rate and conflict functions are built
 * but no reference to them is kept here. NetworkSite builds one instance during InitControl and
 * hands it to the driver through SetBlacklightPortModesProvider.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight.GenericControl;

namespace Blacklight.GenericControl
{
    internal class ActivatorTree : IProvidesBlacklightPortFunctions
    {
        #region Constants

        /// <summary>
        /// Name suffixes passed to BuildFunctionId; each function's id is derived from one of these
        /// strings, so renaming one changes that function's id.
        /// </summary>
        private const string PeripheralSampleRate = "BlacklightPortPeripheralSampleRate";

        private const string PhysicalPortModeName = "PhysicalPortMode";
        private const string RequestedBlacklightPortModeName = "RequestedBlacklightPortMode";
        private const string ConfiguredBlacklightPortModeName = "ConfiguredBlacklightPortMode";
        private const string ModeIsInConflictName = "ModeIsInConflict";

        /// <summary>
        /// Passed as the last constructor argument of BlacklightPortModeFunction; false marks the
        /// requested instance and true the configured one, so the two must not be swapped.
        /// </summary>
        private const bool RequestedModeOption = false;
        private const bool ConfiguredModeOption = true;

        #endregion

        #region Private Member Data

        /// <summary>
        /// Each field is assigned exactly once, in the constructor, and never replaced afterwards.
        /// </summary>
        private readonly IProvidesPhysicalPortMode _physicalPortMode;
        private readonly IProvidesBlacklightPortMode _requestedBlacklightPortMode;
        private readonly IProvidesBlacklightPortMode _configuredBlacklightPortMode;

        #endregion

        #region Public Properties

        public IProvidesPhysicalPortMode PhysicalPortMode { get { return _physicalPortMode; } }

        public IProvidesBlacklightPortMode RequestedBlacklightPortMode { get { return _requestedBlacklightPortMode; } }

        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode { get { return _configuredBlacklightPortMode; } }

        #endregion

        #region Construction

        internal ActivatorTree(
            BlacklightPortFunctionIdBuilder functionIdBuilder,
            PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // ReSharper disable once ObjectCreationAsStatement
            new SampleRateAssignerFunction(
                functionIdBuilder.BuildFunctionId(PeripheralSampleRate),
                blacklightPortDriver.PeripheralSampleRateProvider);

            // The physical mode function is built directly, with the static legends, initial value
            // and valid modes from PhysicalPortModeFunction; it does not use the helper below.
            _physicalPortMode = new PhysicalPortModeFunction(
                functionIdBuilder.BuildFunctionId(PhysicalPortModeName),
                PhysicalPortModeFunction.Legends,
                PhysicalPortModeFunction.InitPhysicalPortModeValue,
                PhysicalPortModeFunction.ValidModes);
            // The requested and configured modes share one helper and differ only in name,
            // legends, initial value, valid set and the mode option flag.
            _requestedBlacklightPortMode = CreateBlacklightPortModeFunction(
                functionIdBuilder,
                RequestedBlacklightPortModeName,
                BlacklightPortModeFunction.RequestedLegends,
                BlacklightPortModeFunction.InitRequestedValue,
                BlacklightPortModeFunction.ValidRequestedModes,
                RequestedModeOption);
            _configuredBlacklightPortMode = CreateBlacklightPortModeFunction(
                functionIdBuilder,
                ConfiguredBlacklightPortModeName,
                BlacklightPortModeFunction.ConfiguredLegends,
                BlacklightPortModeFunction.InitConfiguredValue,
                BlacklightPortModeFunction.ValidConfiguredModes,
                ConfiguredModeOption);

            // ReSharper disable once ObjectCreationAsStatement
            new ModeIsInConflictFunction(
                functionIdBuilder.BuildFunctionId(ModeIsInConflictName),
                blacklightPortDriver);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the function id from the name, then passes every other argument through unchanged
        /// to a new BlacklightPortModeFunction.
        /// </summary>
        private static IProvidesBlacklightPortMode CreateBlacklightPortModeFunction(
            BlacklightPortFunctionIdBuilder functionIdBuilder,
            string functionName,
            string[] legends,
            EnumValueEventArgs<BlacklightPortMode> initValue,
            BlacklightPortMode[]  validModes,
            bool modeOption)
        {
            return new BlacklightPortModeFunction(
                functionIdBuilder.BuildFunctionId(functionName),
                legends,
                initValue,
                validModes,
                modeOption);
        }

        #endregion
    }
}
