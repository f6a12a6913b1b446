/*
 * A boolean switch function that starts On, is saved with the processor configuration in the
 * showfile and is never grouped. When the base class calls UpdateHardware, it asks the shared FFT
 * overlay manager to re-read the enable state.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.FftOverlay;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Handles the Enable Analyser switch function and updates the FFT overlay 
    /// manager whenever it changes.
    /// </summary>
    internal class EnableFftOverlayFunction : BoolGenericFunction
    {
        private readonly FftOverlayManager _fftOverlayManager;

        public EnableFftOverlayFunction(string name, AssignerRegularity regularity, int regular, int index, FftOverlayManager fftOverlayManager)
            : base(On, false)
        {
            _fftOverlayManager = fftOverlayManager;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, FieldLegends, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProcessorConfig), new NoGenericGrouping(this));

            // Yellow is the base LED colour, where the follow-selected switch uses green.
            this.GenericAssignerFunction.SetBaseColour(LedColourType.Yellow, true);
        }

        private static readonly BoolValueEventArgs On = BoolValueEventArgs.True;

        /// <summary>
        /// Three legends of increasing length for the same switch, from the shortest abbreviation
        /// to the full name.
        /// </summary>
        private static readonly string[] FieldLegends = new[] { "En", "En Analyser", "Enable Analyser" };

        protected override void UpdateHardware()
        {
            _fftOverlayManager.UpdateEnableFftOverlayFunction();
        }
    }
}
