/*
 * Ties one per-console fader setup function to the tile select switches. When its setup mode turns
 * on, the switches named in the event are assigned in single-select mode. When it turns off, they
 * are released.
 */
using System;

using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.Functions;

namespace PRIRORA.FrontPanel.Helper
{
    public class SelectSwitchFunctionAssignment
    {
        private readonly FaderSetupAssignerFunction m_function;

        public SelectSwitchFunctionAssignment(string name, string funcName)
        {
            m_function = new FaderSetupAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, funcName);
            m_function.FaderSetupModeChanged += new EventHandler<FaderSetupAssignerFunction.SetupModeEventArgs>(FaderSetupModeChanged);
        }

        private void FaderSetupModeChanged(object sender, FaderSetupAssignerFunction.SetupModeEventArgs e)
        {
            if (e.SetupState)
            {
                // The function's DeAssign is handed over as a callback, and index 0 here matches
                // the one used in the release branch.
                TileSelectSwitchManager.Instance.Assign(e.SetupFunctionName, 0, true, SelectSwitchManager.SelectSwitchMode.SingleSelect,
                    AssignerFunctionLocation.Here, e.LedSelectOnArgs, m_function.DeAssign);
            }
            else
            {
                TileSelectSwitchManager.Instance.DeAssign(e.SetupFunctionName, 0);
            }
        }
    }
}
