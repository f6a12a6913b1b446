/*
 * Creates the mode-related control functions for a primary blacklight port and exposes three of
 * them through IProvidesBlacklightPortFunctions. All the work happens in the constructor. It
 * registers a sample-rate assigner over the driver's peripheral sample rate, builds the physical,
 * requested and configured port-mode functions with their legends, start values and valid mode
 * sets, and adds a mode-conflict function over the driver. The sample-rate and conflict functions
 * are not kept in fields. Only the three mode functions stay reachable afterwards, through the
 * read-only properties.
 */
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.GenericControl
{
    internal class BlacklightPortModeFunctionsProvider : IProvidesBlacklightPortFunctions
    {
        /// <summary>
        /// Each name is handed to the function-ID builder for exactly one of the functions created
        /// in the constructor.
        /// </summary>
        private const string OutputSampleRateName = "BlacklightPortPeripheralSampleRate";
        private const string PhysicalPortModeName = "PhysicalPortMode";
        private const string RequestedBlacklightPortModeName = "RequestedBlacklightPortMode";
        private const string ConfiguredBlacklightPortModeName = "ConfiguredBlacklightPortMode";
        private const string ModeIsInConflictName = "ModeIsInConflict";
        /// <summary>
        /// These are the final arguments of the requested and configured mode functions
        /// respectively; only their values, false and true, reach the BlacklightPortModeFunction
        /// constructor.
        /// </summary>
        private const bool IsWritable = false;
        private const bool IsReadable = true;

        private readonly IProvidesPhysicalPortMode physicalPortMode;
        private readonly IProvidesBlacklightPortMode requestedBlacklightPortMode;
        private readonly IProvidesBlacklightPortMode configuredBlacklightPortMode;

        internal BlacklightPortModeFunctionsProvider(BlacklightPortFunctionIdBuilder functionIdBuilder, PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            new SampleRateAssignerFunction(functionIdBuilder.BuildFunctionId(OutputSampleRateName), blacklightPortDriver.PeripheralSampleRateProvider);

            physicalPortMode = new PhysicalPortModeFunction(functionIdBuilder.BuildFunctionId(PhysicalPortModeName), PhysicalPortModeFunction.Legends, PhysicalPortModeFunction.InitPhysicalPortModeValue, PhysicalPortModeFunction.ValidModes);
            // The requested and configured functions differ only in legends, initial value, valid
            // modes and the final flag, so both are built through the helper below.
            requestedBlacklightPortMode = CreateBlacklightPortModeFunction(functionIdBuilder,RequestedBlacklightPortModeName, BlacklightPortModeFunction.RequestedLegends, BlacklightPortModeFunction.InitRequestedValue, BlacklightPortModeFunction.ValidRequestedModes, IsWritable);
            configuredBlacklightPortMode = CreateBlacklightPortModeFunction(functionIdBuilder,ConfiguredBlacklightPortModeName, BlacklightPortModeFunction.ConfiguredLegends, BlacklightPortModeFunction.InitConfiguredValue, BlacklightPortModeFunction.ValidConfiguredModes, IsReadable);

            new ModeIsInConflictFunction(functionIdBuilder.BuildFunctionId(ModeIsInConflictName), blacklightPortDriver);
        }

        public IProvidesPhysicalPortMode PhysicalPortMode { get { return physicalPortMode; } }
        public IProvidesBlacklightPortMode RequestedBlacklightPortMode { get { return requestedBlacklightPortMode; } }
        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode { get { return configuredBlacklightPortMode; } }
         
        /// <summary>
        /// Builds the ID from the given name and passes every other argument unchanged to a new
        /// BlacklightPortModeFunction.
        /// </summary>
        private static IProvidesBlacklightPortMode CreateBlacklightPortModeFunction(BlacklightPortFunctionIdBuilder functionIdBuilder, string functionName, string[] legends, EnumValueEventArgs<BlacklightPortMode> initialValue, BlacklightPortMode[] validModes, bool modeFlag)
        {
            return new BlacklightPortModeFunction(functionIdBuilder.BuildFunctionId(functionName), legends, initialValue, validModes, modeFlag);
        }
    }
}
