/*
 * Defines an abstract real-valued gain function whose allowed range follows the system operating
 * level setting. The constructor builds a FunctionId from its arguments and attaches a knob
 * assigner shown as gain under the single-element "Gain" path, showfile storage and no grouping.
 * It then subscribes to operating level changes so the limits are recomputed from the current
 * level. Subclasses keep per-DAC settings in DacsSettings.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.RouterCard.GenericControl.Functions
{
    public abstract class MultiDacGainFunction : RealGenericFunction
    {
        #region Constructors

        protected MultiDacGainFunction(string functionName, AssignerRegularity regularity, int regular, int functionIndex)
            : base(new RealValueEventArgs(DefaultGain), MinGain, MaxGain)
        {
            var functionId = new FunctionId(functionName,
                                            regularity,
                                            regular,
                                            functionIndex);

            SetFunctions(new KnobGenericAssignerFunction(functionId,
                                                         DisplayAs.DisplayAsGain,
                                                         GainPath,
                                                         this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));

            // Set up MinMax with the PriroraSettings
            OperatingLevel.ValueChanged += SystemSettingsOnValueChanged;
        }

        #endregion Constructors

        #region Non-public Static Properties

        protected static RealSettingViewer OperatingLevel => SystemSettingsViewer.TheSettingsViewer.OperatingLevel;

        #endregion Non-public Static Properties

        #region Non-public Static Fields

        private static readonly string[] GainPath = {"Gain"};

        #endregion Non-public Static Fields

        #region Non-public Static Properties

        /// <summary>
        /// The default of 0.0 is passed to the base constructor as the starting value.
        /// </summary>
        protected static double DefaultGain => 0.0;

        /// <summary>
        /// Recomputed on every read, so the limits shift with the operating level. For example, a
        /// level of 4 gives -20 - 4 = -24 and 26.05 - 4 = 22.05.
        /// </summary>
        protected static double MinGain => -20.0 - OperatingLevel.GetRealValue(); // -20dBu

        protected static double MaxGain => 26.05 - OperatingLevel.GetRealValue(); // +26.05dBu

        #endregion Non-public Static Properties

        #region Non-public Properties

        protected DacSettings[] DacsSettings { get; set; }

        #endregion Non-public Properties

        #region Hook Method Handlers

        /// <summary>
        /// Re-evaluates both limit properties, which pick up the new operating level.
        /// </summary>
        private void SystemSettingsOnValueChanged(object sender, EventArgs e)
        {
            SetGroupedMinMax(MinGain, MaxGain);
        }

        #endregion Hook Method Handlers
    }
}
