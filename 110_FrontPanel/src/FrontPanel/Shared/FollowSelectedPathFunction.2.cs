/*
 * A boolean switch function that starts On, is stored in the processor configuration and is never
 * grouped. UpdateHardware passes the change to the FFT overlay manager through
 * UpdateFollowSelectedPathFunction.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.FftOverlay;


namespace FrontPanel.Shared
{
    /// <summary>
    /// Handles the Analyser Follows Selected switch function and updates the FFT 
    /// overlay manager whenever it changes.
    /// </summary>
    internal class FollowSelectedPathFunction : BoolGenericFunction
    {
        private readonly FftOverlayManager _fftOverlayManager;

        public FollowSelectedPathFunction(string name, AssignerRegularity regularity, int regular, int index, FftOverlayManager fftOverlayManager)
            : base(On, false)
        {
            _fftOverlayManager = fftOverlayManager;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, FieldLegends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProcessorConfig), new NoGenericGrouping(this));

            // Green base LED colour, where the enable switch uses yellow.
            this.GenericAssignerFunction.SetBaseColour(LedColourType.Green, true);
        }

        private static readonly BoolValueEventArgs On = BoolValueEventArgs.True;

        /// <summary>
        /// The longest legend names both selected paths and FX slots as what the analyser can
        /// follow.
        /// </summary>
        private static readonly string[] FieldLegends = new[] { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" };

        protected override void UpdateHardware()
        {
            _fftOverlayManager.UpdateFollowSelectedPathFunction();
        }
    }
}
