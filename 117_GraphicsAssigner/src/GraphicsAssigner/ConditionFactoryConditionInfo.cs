/*
 * Keeps one bay's layer-selection control assignment in step with the application's network mode.
 * The constructor subscribes to mode changes and then applies the current mode at once, so the
 * assignment is set before any change event arrives. Standalone and Master modes assign a
 * LayerBankSetting function for this bay to Key2, and every other mode assigns the assigner's
 * no-function to Key1.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    internal class ConditionFactoryConditionInfo
    {
        private readonly int _bay;
        private readonly ControlId _outputDisposed;
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);

        public ConditionFactoryConditionInfo(int bay)
        {
            _bay = bay;
            _outputDisposed = new ControlId("LayerSelectionCtrl", AssignerRegularity.Regular, bay, 0);

            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += LoadCondition;
            LoadCondition(this, System.EventArgs.Empty);
        }

        private void LoadCondition(object sender, System.EventArgs e)
        {
            var userInfo = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // A null mode value leaves the existing assignment untouched.
            if (userInfo != null)
            {
                // Without a connection index, function index 1 is used.
                int serverFunctionIndex = (userInfo.ConnectionIndex.HasValue) ? userInfo.ConnectionIndex.Value : 1;
                _trace.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}",
                    userInfo.Mode, _bay, serverFunctionIndex);
                if (userInfo.Mode == AppNetworkMode.Standalone)
                {
                    FormatLine(new FunctionId("LayerBankSetting", AssignerRegularity.Regular, _bay, serverFunctionIndex));
                }
                else if (userInfo.Mode == AppNetworkMode.Master)
                {
                    // Master functions sit 1000 above the standalone ones, e.g. connection index 2
                    // gives 1002 instead of 2.
                    serverFunctionIndex += 1000;
                    FormatLine(new FunctionId("LayerBankSetting", AssignerRegularity.Regular, _bay, serverFunctionIndex));
                }
                else
                {
                    // Unlike FormatLine, this clears through function location Key1 rather than
                    // Key2.
                    Assigner.TheAssigner.AssignById(_outputDisposed, AssignerControlLocation.Key1, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Key1);
                }
            }
        }

        private void FormatLine(FunctionId functionId)
        {
            Assigner.TheAssigner.AssignById(_outputDisposed, AssignerControlLocation.Key1, functionId, AssignerFunctionLocation.Key2);
        }
    }
}
