/*
 * Boolean assignable switch function, default true, with the legends "AF", "An Follow Sel" and the
 * long analyser-follows form. It is stored as a plugin-slot item with no grouping. Its LED base
 * colour is medium red, and each hardware update asks the FFT overlay manager to refresh its
 * follow-selected-path function.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    internal class ResourceTypePluginEventArgs : BoolGenericFunction
    {
        private readonly FftOverlayManager fftOverlayManager;

        public ResourceTypePluginEventArgs(string name, AssignerRegularity regularity,
            int regular, int subRegular, FftOverlayManager overlayManager) :
            base(defaultValue, false)
        {
            fftOverlayManager = overlayManager;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PluginSlot),
                new NoGenericGrouping(this));

            // Follows SetFunctions because the colour is applied to the assigner function that
            // call installs.
            GenericAssignerFunction.SetBaseColour(LedColourType.MediumRed, true);
        }

        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;

        private static readonly string[] legends =
            {
                "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot"
            }
            ;

        #region GenericFunction methods

        /// <summary>
        /// No value is passed; the manager is only asked to refresh.
        /// </summary>
        protected override void UpdateHardware()
        {
            fftOverlayManager.UpdateFollowSelectedPathFunction();
        }

        #endregion
    }
}
