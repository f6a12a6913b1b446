/*
 * Lets the front panel request a rebuild of the hardware configuration file through a send-only
 * assigner control. LoadInScope must run first to assign that control by name at per-console
 * regularity. RebuildHardwareConfiguration then traces the request, sends a press followed by a
 * release, and posts a status bar message.
 */
using System.Diagnostics;

#region Using Statements

using PRIRORA.StatusBarLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

using PRIRORA.AssignerLib;

#endregion

namespace PRIRORA.FrontPanel.Data
{
    public class HardwareConfigViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        private readonly RebuildHardwareConfigAssignerControl m_rebuildHardwareConfigControl;

        public HardwareConfigViewModel()
        {
            m_rebuildHardwareConfigControl = new RebuildHardwareConfigAssignerControl();
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HardwareConfigViewModel", SourceLevels.Information);

        /// <summary>
        /// The passed scope is not used; the control is assigned by name with the minimum
        /// per-console regular and index 0.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            Assigner.TheAssigner.AssignByName(m_rebuildHardwareConfigControl, "GenerateHardwareConfigFile", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, AssignerFunctionLocation.FrontPanel);
        }

        public void RebuildHardwareConfiguration()
        {
            s_trace.TraceInformation("User requested rebuild of hardware configuration file.");
            m_rebuildHardwareConfigControl.RebuildHardwareConfig();
            // The message is posted whether or not the control sent anything.
            StatusBar.SendMessage(new StatusMsgEventArgs("Hardware configuration will be rebuilt after a power cycle"));
        }

        private class RebuildHardwareConfigAssignerControl : SendOnlyAssignerControl
        {
            public RebuildHardwareConfigAssignerControl()
                : base("RebuildHardwareConfigControl", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0)
            {

            }

            public void RebuildHardwareConfig()
            {
                // Nothing is sent unless InputValid is true; when it is, a press and its release
                // are sent together as one complete switch action.
                if (InputValid)
                {
                    Send(SwitchValueEventArgs.Press);
                    Send(SwitchValueEventArgs.Release);
                }
            }
        }
    }
}
