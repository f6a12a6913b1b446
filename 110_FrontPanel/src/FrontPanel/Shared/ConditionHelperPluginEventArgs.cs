/*
 * Boolean assignable switch function, default true, with the legends "En", "En Analyser" and
 * "Enable Analyser". It is stored as a plugin-slot item with no grouping. Its LED base colour is
 * soft amber, and each hardware update asks the FFT overlay manager to refresh its enable
 * function.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    internal class ConditionHelperPluginEventArgs : BoolGenericFunction
    {
        private readonly FftOverlayManager fftOverlayManager;

        public ConditionHelperPluginEventArgs(string name, AssignerRegularity regularity,
            int regular, int subRegular, FftOverlayManager overlayManager) :
            base(defaultValue, false)
        {
            fftOverlayManager = overlayManager;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PluginSlot),
                new NoGenericGrouping(this));

            // Called after SetFunctions, because the colour is set on the assigner function that
            // SetFunctions installs.
            GenericAssignerFunction.SetBaseColour(LedColourType.SoftAmber, true);
        }

        /// <summary>
        /// Shared static default, so a new instance starts enabled.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;

        private static readonly string[] legends =
            {
                "En", "En Analyser", "Enable Analyser"
            }
            ;

        #region GenericAssignerFunction<BoolValueEventArgs,bool> methods

        /// <summary>
        /// No value is passed here; the manager is only told to refresh.
        /// </summary>
        protected override void UpdateHardware()
        {
            fftOverlayManager.UpdateEnableFftOverlayFunction();
        }

        #endregion
    }
}
