/*
 * Defines an on/off front-panel switch function that starts on, with the legends "AF", "An Follow
 * Sel" and "Analyser Follows Selected Path/FX Slot". It is kept as a user preference and given a
 * green base colour. Each UpdateHardware call asks the FftOverlayManager from the constructor to
 * update its follow-selected-path function, without passing the switch value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace FrontPanel.Shared
{
    internal class OptionsListOutlineAttribute : BoolGenericFunction
    {
        #region Fields

        private static readonly BoolValueEventArgs s_defaultOn = BoolValueEventArgs.True;

        /// <summary>
        /// The legends run from the shortest to the longest form of the same label.
        /// </summary>
        private static readonly string[] s_categoryStringSet = new[] { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" };
        private readonly FftOverlayManager m_FftOverlayManager;
        #endregion //Fields

        #region Constructor

        public OptionsListOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder, FftOverlayManager fftOverlayManager )
            : base(s_defaultOn, false)
        {
            m_FftOverlayManager = fftOverlayManager;
            SetFunctions(
                new SwitchGenericAssignerFunction(abbreviation, regularity, regular, pathOrder, s_categoryStringSet, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.UserPreference),
                new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(LedColourType.Green, true);
        }

        #endregion//Constructor

        protected override void UpdateHardware()
        {
            
            // The manager is never checked for null, so a null manager passed to the constructor
            // makes this call throw.
            m_FftOverlayManager.UpdateFollowSelectedPathFunction();
        }
    }
}
