/*
 * A front-panel on/off switch, on by default and lit blue, that enables the analyser overlay. It
 * combines a switch assigner with three label lengths, showfile storage and no grouping. Whenever
 * its value reaches the hardware stage, it only notifies the shared overlay manager.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class EnableFftOverlayFunction : BoolGenericFunction
    {
        #region Construction and Destruction

        public EnableFftOverlayFunction(string name, AssignerRegularity regularity, int regular,
            int index, PRIRORA.FrontPanel.Shared.FftOverlay.FftOverlayManager fftOverlayManager)
            : base(DefaultValue)
        {
            m_fftOverlayManager = fftOverlayManager;

            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, index, Names, this),
                    new ShowfileStorageGenericStorage(this),
                    new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(LedColourType.Blue);
        }
        #endregion

        #region Overrides of GenericAssignerFunction

        protected override void UpdateHardware()
        {
            // No value is passed; the manager is only told that this switch changed.
            m_fftOverlayManager.UpdateEnableFftOverlayFunction();
        }
        #endregion

        #region Fields

        private readonly PRIRORA.FrontPanel.Shared.FftOverlay.FftOverlayManager m_fftOverlayManager;

        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        private static readonly string[] Names = { "En", "En Analyser", "Enable Analyser" };
        #endregion
    }
}
