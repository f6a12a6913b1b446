/*
 * Keeps one regular's layer selection control assigned to a function that matches the current app
 * network mode. The constructor subscribes to mode changes and then applies the current mode at
 * once, so the control is assigned before any change arrives. Each later change reassigns the same
 * control.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;

namespace GraphicsAssigner {
    internal class ActionSettings {
        private readonly int regular;

        private readonly ControlId controlId;

        public ActionSettings(int regular) {
            this.regular = regular;
            controlId = new ControlId("LayerSelectionCtrl", AssignerRegularity.BankSwap, this.regular);
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += OnAppModeChanged;
            OnAppModeChanged(this, System.EventArgs.Empty);
        }

        private void OnAppModeChanged(object sender, System.EventArgs e) {
            var data = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // A null mode value changes nothing and leaves the previous assignment in place.
            if (data != null) {
                // A missing connection index falls back to 1.
                var ci = (data.ConnectionIndex == null) ? 1 : data.ConnectionIndex.Value;
                if (data.Mode == AppNetworkMode.Local) {
                    AssignFunction(new NetworkFunctionId("LayerBankSetting", AssignerRegularity.BankSwap, regular, ci, AssignerFunctionLocation.ConnMgrFunctions));
                }
                else if (data.Mode == AppNetworkMode.Remote) {
                    // Remote mode uses the index plus 1000, so index 3 is sent as 1003 and a null
                    // index as 1001.
                    ci += 1000;
                    AssignFunction(new NetworkFunctionId("LayerBankSetting", AssignerRegularity.BankSwap, regular, ci, AssignerFunctionLocation.ConnMgrFunctions));
                }
                else {
                    // Any other mode unassigns the control by pointing it at the assigner's
                    // NoFunction id.
                    Assigner.TheAssigner.AssignById(controlId, AssignerControlLocation.ConnMgrControls, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.ConnMgrFunctions);
                }
            }
        }

        private void AssignFunction(NetworkFunctionId functionId) {
            Assigner.TheAssigner.AssignById(controlId, AssignerControlLocation.ConnMgrControls, functionId, AssignerFunctionLocation.None);
        }
    }
}
