/*
 * Builds and holds the mode functions for one primary port. EditorDesigner installs it on the
 * driver as the mode provider when bridge devices are supported. The constructor creates five
 * functions, each named by an id from the given builder. These are a sample-rate function fed from
 * the driver, a physical port mode function, requested and configured BlacklightPortMode functions
 * made through BuildProperty, and a mode-conflict function over the driver. Only the three mode
 * functions are kept and exposed through the properties; the other two are created and not stored.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.GenericControl
{
    internal class ProjectManager : IProvidesBlacklightPortFunctions
    {
        /// <summary>
        /// These names become full ids through BuildFunctionId, so changing one changes the id
        /// given to that function.
        /// </summary>
        private const string peripheralSampleRate = "BlacklightPortPeripheralSampleRate";

        private const string physicalPortMode = "PhysicalPortMode";
        private const string requestedBlacklightPortMode = "RequestedBlacklightPortMode";
        private const string configuredBlacklightPortMode = "ConfiguredBlacklightPortMode";
        private const string modeIsInConflict = "ModeIsInConflict";

        /// <summary>
        /// Both flags feed the same last parameter of BuildProperty: the requested mode function
        /// gets false and the configured one gets true.
        /// </summary>
        private const bool extractAvailability = false;

        private const bool computeIsDistinct = true;

        private readonly IProvidesPhysicalPortMode _physicalPortMode;
        private readonly IProvidesBlacklightPortMode _requestedBlacklightPortMode;
        private readonly IProvidesBlacklightPortMode _configuredBlacklightPortMode;

        internal ProjectManager(BlacklightPortFunctionIdBuilder controlTree,
                                     PrimaryBlacklightPortDriver pmaBlacklightPortDriver)
        {
            // Its values come from the driver's PeripheralSampleRateProvider rather than from this
            // class.
            new SampleRateAssignerFunction(controlTree.BuildFunctionId(peripheralSampleRate),
                                                    pmaBlacklightPortDriver.PeripheralSampleRateProvider);
            // Legends, initial value and valid modes all come from static members of
            // PhysicalPortModeFunction.
            _physicalPortMode = new PhysicalPortModeFunction(controlTree.BuildFunctionId(physicalPortMode),
                                                                PhysicalPortModeFunction.Legends,
                                                                PhysicalPortModeFunction.InitPhysicalPortModeValue,
                                                                PhysicalPortModeFunction.ValidModes);

            // The requested and configured functions differ only in id, legends, initial value,
            // valid mode set and the final flag.
            _requestedBlacklightPortMode = BuildProperty(controlTree,
                                                         requestedBlacklightPortMode,
                                                         BlacklightPortModeFunction.RequestedLegends,
                                                         BlacklightPortModeFunction.InitRequestedValue,
                                                         BlacklightPortModeFunction.ValidRequestedModes,
                                                         extractAvailability);

            _configuredBlacklightPortMode = BuildProperty(controlTree,
                                                          configuredBlacklightPortMode,
                                                          BlacklightPortModeFunction.ConfiguredLegends,
                                                          BlacklightPortModeFunction.InitConfiguredValue,
                                                          BlacklightPortModeFunction.ValidConfiguredModes,
                                                          computeIsDistinct);

            // Takes the whole driver rather than one of the mode functions built above.
            new ModeIsInConflictFunction(controlTree.BuildFunctionId(modeIsInConflict),
                                               pmaBlacklightPortDriver);
        }

        public IProvidesPhysicalPortMode PhysicalPortMode
        {
            get
            {
                return _physicalPortMode;
            }
        }

        public IProvidesBlacklightPortMode RequestedBlacklightPortMode
        {
            get
            {
                return _requestedBlacklightPortMode;
            }
        }

        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode
        {
            get
            {
                return _configuredBlacklightPortMode;
            }
        }

        /// <summary>
        /// Builds the id from the name and passes the rest straight to a new
        /// BlacklightPortModeFunction. The parameter named computeIsDistinct hides the class
        /// constant of the same name, so the caller's argument, not the constant, is used.
        /// </summary>
        private static IProvidesBlacklightPortMode BuildProperty(BlacklightPortFunctionIdBuilder controlTree,
                                                                 string identifier,
                                                                 string[] legends,
                                                                 EnumValueEventArgs<BlacklightPortMode> initValue,
                                                                 BlacklightPortMode[] validValues,
                                                                 bool computeIsDistinct)
        {
            return new BlacklightPortModeFunction(controlTree.BuildFunctionId(identifier),
                                                       legends,
                                                       initValue,
                                                       validValues,
                                                       computeIsDistinct);
        }
    }
}
