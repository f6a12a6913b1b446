using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigns the LayerBank select button to the correct selected bank value for this family
    /// depending on whether single bank or dual bank is selected.
    /// </summary>
    class FunctionQueueRegistryTree
    {
        /// <summary>
        /// The group id is reused both for the layer selection control and for every function id
        /// built for it, so control and function always share one group.
        /// </summary>
        private readonly int groupId;

        // We use this assigner with the settings viewer so that we know when to listen
        // for events from the app mode widget. We don't always want to be paying attention
        // to it.
        private readonly ControlId layerSelectionControl;

        public FunctionQueueRegistryTree(int groupId)
        {
            this.groupId = groupId;

            layerSelectionControl = new ControlId(
                "LayerSelectionCtrl",
                AssignerRegularity.Sources,
                this.groupId,
                0
                );

            // 1: Handle the app network mode valid and invalid events raised by this settings viewer.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged
                += SetSourceState_OnAppNetworkModeValid;
            // It may already be valid by the time our app gets round to constructing us (e.g.
            // because it isn't a tabbed UI app) so call our handler now to check this.
            SetSourceState_OnAppNetworkModeValid(this, EventArgs.Empty);
        }

        private void SetSourceState_OnAppNetworkModeValid(object sender,
            EventArgs e)
        {
            // While no mode data is known, the current assignment is left as it is. The handler
            // runs again on the next ValueChanged.
            if (AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue != null)
            {
                AppNetworkModeValueEventArgs modeData
                    = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
                // A missing connection index falls back to 1. For example, a client with no index
                // ends up on connection 1001, and an owner with index 3 stays on 3.
                int connectionIndex = modeData.ConnectionIndex == null
                    ? 1
                    : modeData.ConnectionIndex.Value;

                // Both the owner and the client assign the same LayerBankSetting function, and
                // only the connection index differs.
                if (modeData.Mode == AppNetworkMode.NetworkOwner)
                {
                    AssignForNetworkMode(new NetworkFunctionId(
                        "LayerBankSetting", AssignerRegularity.Sources,
                        this.groupId, connectionIndex,
                        AssignerFunctionLocation.Lhc
                        ));
                }
                else if (modeData.Mode == AppNetworkMode.NetworkClient)
                {
                    // Add 1000 to the connection index as this is how the network client
                    // presents the connection to the network as you only connect to one
                    // surface, the network owner.
                    connectionIndex = connectionIndex + 1000;
                    AssignForNetworkMode(new NetworkFunctionId(
                       "LayerBankSetting", AssignerRegularity.Sources,
                       this.groupId, connectionIndex,
                       AssignerFunctionLocation.Lhc
                       ));
                }
                else
                {
                    // Any mode other than owner or client points the button at the no-function
                    // entry, so it does nothing rather than keeping a previous bank assignment.
                    Assigner.TheAssigner.AssignById(
                        layerSelectionControl, AssignerControlLocation.Main,
                        Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Lhc
                        );
                }
            }
        }

        /// <summary>
        /// The control is always assigned on the main location, with the function placed at Rhc.
        /// </summary>
        private void AssignForNetworkMode(NetworkFunctionId functionId)
        {
            Assigner.TheAssigner.AssignById(layerSelectionControl,
                AssignerControlLocation.Main, functionId,
                AssignerFunctionLocation.Rhc
                );
        }
    }
}
