using System;
using System.Windows;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUICommon
{
    /// <summary>
    /// Handles saving the mouse/touch settings
    /// </summary>
    public class MouseTouchSettingsStorage : Singleton<MouseTouchSettingsStorage>
    {
        /// <summary>
        /// Viewer for the press and hold display time
        /// </summary>
        private FunctionViewerControl m_pressAndHoldControl;

        /// <summary>
        /// Create the assigner functions for AppMenu based touch/mouse settings
        /// </summary>
        public void CreateAssignerFunctions()
        {
            // Creating the function registers it, which is why the result is not stored: initial
            // 500, range 100 to 1000, on PerConsole regular 0, index 0.
            new PressHoldDurationRealGenericFunction("PressHoldDuration", 0, AssignerRegularity.PerConsole, 0, 500, 100, 1000, new string[] { "PHD", "Press & Hold Duration" });

            this.CreateAssignerControls();
        }

        /// <summary>
        /// Create and store the controls for the press and hold duration
        /// </summary>
        public void CreateAssignerControls()
        {
            // The id must match the function created above, PressHoldDuration on PerConsole with
            // regular 0 and index 0, or the viewer will not receive its values.
            this.m_pressAndHoldControl = new FunctionViewerControl(new NetworkFunctionId("PressHoldDuration", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            this.m_pressAndHoldControl.ValueChanged += this.PressAndHoldChanged;
        }

        /// <summary>
        /// Deal with PressHoldDuration value changing
        /// </summary>
        /// <param name="sender">Our calling object</param>
        /// <param name="e">Not used</param>
        private void PressAndHoldChanged(object sender, EventArgs e)
        {
            // Values of any other type are ignored; a real value is passed on as an int, so 500.0
            // becomes 500.
            if (this.m_pressAndHoldControl.Value is RealValueEventArgs)
            {
                PRIRORA.UtilsLib.MouseTouchSettings.SetPressHoldDuration(((RealValueEventArgs)this.m_pressAndHoldControl.Value).RealValueAsInt);
            }
        }
    }
}
