/*
 * Defines an on/off front-panel switch function that starts on, with the legends "En", "En
 * Analyser" and "Enable Analyser". It is stored as a user preference and given a tan base colour.
 * On each UpdateHardware call it does not read its own value; it asks the FftOverlayManager passed
 * to the constructor to update its enable-overlay function.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class DatabaseEditorOutlineAttribute : BoolGenericFunction
    {
        #region Fields

        /// <summary>
        /// A single static default is handed to every instance's base constructor, so each one
        /// starts switched on.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultOn = BoolValueEventArgs.True;

        private static readonly string[] s_categoryStringSet = new[] { "En", "En Analyser", "Enable Analyser" };
        private readonly FftOverlayManager m_FftOverlayManager;
        #endregion //Fields

        #region Constructor

        public DatabaseEditorOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder, FftOverlayManager fftOverlayManager)
            : base(s_defaultOn, false)
        {
            m_FftOverlayManager = fftOverlayManager;
            SetFunctions(
                new SwitchGenericAssignerFunction(abbreviation, regularity, regular, pathOrder, s_categoryStringSet, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.UserPreference),
                new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(LedColourType.Tan, true);
        }

        #endregion//Constructor
        protected override void UpdateHardware()
        {

            // No value is passed and the manager is not checked, so a null manager given to the
            // constructor throws a NullReferenceException here.
            m_FftOverlayManager.UpdateEnableFftOverlayFunction();
        }
    }
}
