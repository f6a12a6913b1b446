/*
 * Provides a green on/off panel switch that starts on and is saved in the showfile as a container
 * selection item. It decides whether the spectrum analyser overlay follows the selected path or FX
 * slot, and it hands each hardware update to the overlay manager.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.FftOverlay;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class DomainSettingsSymbolSite : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        private static readonly string[] Legends = new[] { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" };
        private readonly FftOverlayManager fftOverlayManager;

        public DomainSettingsSymbolSite(string name, AssignerRegularity regularity, int regular, int subRegular, FftOverlayManager overlayManager)
            : base(DefaultValue, false)
        {
            fftOverlayManager = overlayManager;

            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, Legends, this),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ContainerSelectionItem),
                    new NoGenericGrouping(this));

            // Placed after SetFunctions, which supplies the assigner function this colours; the
            // true flag is passed through to the library as is.
            GenericAssignerFunction.SetBaseColour(LedColourType.Green, true);
        }

        /// <summary>
        /// The overlay manager reads this switch's state, so only a refresh is requested here.
        /// </summary>
        protected override void UpdateHardware()
        {
            fftOverlayManager.UpdateFollowSelectedPathFunction();
        }
    }
}
