/*
 * Provides a yellow on/off panel switch that starts on and enables the spectrum analyser overlay.
 * It is saved in the showfile as a container selection item and is not grouped. When its value has
 * to reach hardware, it asks the overlay manager to refresh the enable function.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.FftOverlay;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class QueueContextSymbolSite : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        private static readonly string[] Legends = new[] { "En", "En Analyser", "Enable Analyser" };
        private readonly FftOverlayManager fftOverlayManager;

        public QueueContextSymbolSite(string name, AssignerRegularity regularity, int regular, int subRegular, FftOverlayManager overlayManager)
            : base(DefaultValue, false)
        {
            fftOverlayManager = overlayManager;

            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, Legends, this),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ContainerSelectionItem),
                    new NoGenericGrouping(this));

            // Runs after SetFunctions, which supplies the assigner function being coloured.
            GenericAssignerFunction.SetBaseColour(LedColourType.Yellow, true);
        }

        /// <summary>
        /// The overlay manager reads the enable state itself, so only a refresh is requested here.
        /// </summary>
        protected override void UpdateHardware()
        {
            fftOverlayManager.UpdateEnableFftOverlayFunction();
        }
    }
}
