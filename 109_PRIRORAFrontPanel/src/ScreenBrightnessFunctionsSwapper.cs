/*
 * Keeps the brightness function assignments in step with the app network mode. The constructor
 * subscribes to mode changes and applies the current mode at once. Each change maps the mode to a
 * regularity, connection index and location, then builds surface, lights and screen function ids
 * from them. Each id goes to the matching ScreenBrightnessControls Reassign method and to the
 * front-panel value and text controls of the same name. One lock serialises the first application
 * and later change events.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.FrontPanel
{
    /// <summary>
    /// Swaps out the brightness control function assigner controls depending on the app network mode.
    /// </summary>
    public class ScreenBrightnessFunctionsSwapper
    {
        public ScreenBrightnessFunctionsSwapper(ScreenBrightnessControls brightnessControls)
        {
            // The handler runs while this lock is held; Monitor locks are re-entrant, so the
            // handler's own lock on the same object does not block.
            lock (m_lock)
            {
                m_brightnessControls = brightnessControls;
                // Hook into the current app mode.
                AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += CurrentAppModeOnValueChanged;
                // Applies the current mode now rather than waiting for the first change.
                CurrentAppModeOnValueChanged(this, EventArgs.Empty);
            }
        }

        #region Event Handlers

        private void CurrentAppModeOnValueChanged(object sender, EventArgs e)
        {
            lock (m_lock)
            {
                var currentMode = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

                // With no mode data, the earlier assignments are left as they are.
                if (currentMode == null)
                    return;

                // These defaults cover Offline and any unlisted mode: Regular and Local, with
                // regular taken from the connection index or 0. For example, Connection with index
                // 3 gives ids such as SurfaceBrightness, Connection, 3, 0, Remote.
                var regularity = AssignerRegularity.Regular;
                var regular = (currentMode.ConnectionIndex == null) ? 0 : currentMode.ConnectionIndex.Value;
                var location = AssignerFunctionLocation.Local;

                switch (currentMode.Mode)
                {
                    case AppNetworkMode.Connection:
                        regularity = AssignerRegularity.Connection;
                        location = AssignerFunctionLocation.Remote;
                        break;
                    case AppNetworkMode.Workstation:
                        regularity = AssignerRegularity.Workstation;
                        location = AssignerFunctionLocation.Remote;
                        break;
                    case AppNetworkMode.Offline:
                        break;
                }

                UpdateFuncIdsAndAssignments(regularity, regular, location);
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// For each of the three, the store/recall actions are re-paired before the controls are
        /// assigned, and the value and text controls both get the same function id.
        /// </summary>
        private void UpdateFuncIdsAndAssignments(AssignerRegularity regularity, int regular, AssignerFunctionLocation location)
        {
            // Surface brightness
            m_surfaceBrightnessFn = new NetworkFunctionId(ScreenBrightnessControls.c_srfBrtFuncName, regularity, regular, 0, location);
            m_brightnessControls.ReassignSurfaceBrightnessFunctions(m_surfaceBrightnessFn);
            AssignFuncIdToBrightnessControl(ScreenBrightnessControls.c_srfBrtFuncName, m_surfaceBrightnessFn);
            AssignFuncIdToBrightnessControl(ScreenBrightnessControls.c_srfBrtTxtFuncName, m_surfaceBrightnessFn);

            // Lights brightness
            m_lightsBrightnessFn = new NetworkFunctionId(ScreenBrightnessControls.c_lightBrtFuncName, regularity, regular, 0, location);
            m_brightnessControls.ReassignLightsBrightnessFunctions(m_lightsBrightnessFn);
            AssignFuncIdToBrightnessControl(ScreenBrightnessControls.c_lightBrtFuncName, m_lightsBrightnessFn);
            AssignFuncIdToBrightnessControl(ScreenBrightnessControls.c_lightBrtTxtFuncName, m_lightsBrightnessFn);

            // Screen brightness
            m_screenBrightnessFn = new NetworkFunctionId(ScreenBrightnessControls.c_screenBrtFuncName, regularity, regular, 0, location);
            m_brightnessControls.ReassignScreenBrightnessFunctions(m_screenBrightnessFn);
            AssignFuncIdToBrightnessControl(ScreenBrightnessControls.c_screenBrtFuncName, m_screenBrightnessFn);
            AssignFuncIdToBrightnessControl(ScreenBrightnessControls.c_screenBrtTxtFuncName, m_screenBrightnessFn);
        }

        private void AssignFuncIdToBrightnessControl(string controlName, NetworkFunctionId fnId)
        {
            // Controls are always looked up by name as Regular, 0, 0 whatever the mode; only the
            // function id varies.
            var screenBrtControlId = new ControlId(controlName, AssignerRegularity.Regular, 0, 0);
            Assigner.TheAssigner.AssignById(screenBrtControlId, AssignerControlLocation.Front, fnId, fnId.Location);
        }

        private readonly ScreenBrightnessControls m_brightnessControls;
        private NetworkFunctionId m_surfaceBrightnessFn;
        private NetworkFunctionId m_lightsBrightnessFn;
        private NetworkFunctionId m_screenBrightnessFn;
        private readonly object m_lock = new object();
    }
}
