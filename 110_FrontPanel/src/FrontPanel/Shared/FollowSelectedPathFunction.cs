/*
 * A front-panel on/off switch, on by default and lit yellow, that makes the analyser follow the
 * selected path or effects slot. It is built from a switch assigner, showfile storage and no
 * grouping, and it reacts to a value change by notifying the shared overlay manager.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
namespace FrontPanel.Shared
{
    internal class FollowSelectedPathFunction : BoolGenericFunction
    {
        #region Construction and Destruction

        public FollowSelectedPathFunction(string name, AssignerRegularity regularity, int regular,
            int index, PRIRORA.FrontPanel.Shared.FftOverlay.FftOverlayManager fftOverlayManager)
            : base(DefaultValue)
        {
            m_fftOverlayManager = fftOverlayManager;

            // Regularity, regular and index come from the caller, so one class can serve any
            // placement.
            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, index, Names, this),
                    new ShowfileStorageGenericStorage(this),
                    new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(LedColourType.Yellow);
        }

        #endregion
        
        #region Overrides of GenericAssignerFunction

        protected override void UpdateHardware()
        {
            // The call carries no value; the manager is only told that this switch changed.
            m_fftOverlayManager.UpdateFollowSelectedPathFunction();
        }
        #endregion

        #region Fields

        private readonly PRIRORA.FrontPanel.Shared.FftOverlay.FftOverlayManager m_fftOverlayManager;

        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        private static readonly string[] Names = { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" };
        #endregion
    }
}
