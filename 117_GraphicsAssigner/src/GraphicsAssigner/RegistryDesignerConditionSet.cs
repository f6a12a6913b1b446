/*
 * Keeps the LayerBankSetting function assigned to a bay's SelectedLayerBankCtrl control in step
 * with the application network mode. The constructor subscribes to mode changes and applies the
 * current mode at once, while ResolveSymbol replaces the server-side regular using a tile ID. Both
 * paths end in UpdateAssignment, which builds the function from the stored mode, connection index
 * and server regular. When the mode is neither Primary nor Secondary, it clears the control
 * instead.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;


namespace GraphicsAssigner
{
    /// <summary>
    /// Swaps the function assigned to LayerBankSetting in tile 0 depending on AppMode 
    /// </summary>
    class RegistryDesignerConditionSet
    {
        #region class constructor, destructor and member variables

        private static readonly SeverityTraceSource TracingSwitch = new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);

        private readonly int bayRegular;
        private readonly ControlId bayLocalControlId;
        private AppNetworkMode settingsAppMode;

        /// <summary>
        /// Recomputed on every UpdateAssignment, so the trace in OnAppModeDataChanged reports the
        /// value from the previous update, not the new one.
        /// </summary>
        private int functionIndex;
        private int serverFunctionIndex;
        /// <summary>
        /// Stays null until a non-null mode value arrives; UpdateAssignment then falls back to 1.
        /// </summary>
        private int? assignedDataIndex;

        /// <summary>
        /// Creates an instance of RegistryDesignerConditionSet.
        /// </summary>
        public RegistryDesignerConditionSet(int bayRegular)
        {
            this.bayRegular = bayRegular;
            // The server regular starts equal to the bay regular and changes only when
            // ResolveSymbol maps a tile to a bay.
            this.serverFunctionIndex = bayRegular;
            bayLocalControlId = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.System, this.bayRegular, 0);

            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += OnAppModeDataChanged;
            // Calling the handler directly applies the mode already held by the settings viewer
            // instead of waiting for the next change.
            OnAppModeDataChanged(this, EventArgs.Empty);
        }

        #endregion

        #region SettingsViewer event handler

        private void OnAppModeDataChanged(object sender, EventArgs settingsEventArgs)
        {
            var appNetworkModeValueEventArgs = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

            // With no mode data, the stored mode, index and current assignment are all left
            // untouched.
            if (appNetworkModeValueEventArgs == null)
                return;

            assignedDataIndex = appNetworkModeValueEventArgs.ConnectionIndex;
            settingsAppMode = appNetworkModeValueEventArgs.Mode;

            TracingSwitch.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}",
                appNetworkModeValueEventArgs.Mode, bayRegular, functionIndex);

            UpdateAssignment();
        }

        #endregion

        #region IconSlotConfigStoreChanged event handler

        public void ResolveSymbol(int symbolId)
        {
            // Bay order IDs are not tile IDs, so need to map Tile IDs onto Bay order IDs
            var rxByDiskAddress = ConsoleHardwareConfigStore.GetBayRegularFromTileId(symbolId);
            // An unmapped tile is logged as an error and the previous server regular, and with it
            // the current assignment, is kept.
            if (rxByDiskAddress == null)
            {
                TracingSwitch.TraceEvent(TraceEventType.Error, 0, "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", symbolId);

                return;
            }

            TracingSwitch.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("UpdateTileId bay {0} is assigning {1}", bayRegular, rxByDiskAddress.Value));

            serverFunctionIndex = (int)rxByDiskAddress;

            UpdateAssignment();
        }

        #endregion

        #region Update assignment

        private void UpdateAssignment()
        {
            // Secondary mode offsets the index by 1000: ConnectionIndex 2 gives 2 in Primary and
            // 1002 in Secondary, and a null index gives 1 or 1001.
            functionIndex = assignedDataIndex ?? 1;

            if (settingsAppMode == AppNetworkMode.Primary)
            {
                AssignFunction(new FunctionId("LayerBankSetting", AssignerRegularity.System /* use system regularity as function is in server domain*/, serverFunctionIndex, functionIndex)); // switch to first layerbank
            }
            else if (settingsAppMode == AppNetworkMode.Secondary)
            {
                functionIndex += 1000;
                AssignFunction(new FunctionId("LayerBankSetting", AssignerRegularity.System /* use system regularity as function is in server domain*/, serverFunctionIndex, functionIndex)); // switch to first layerbank
            }
            else
            {
                // For any other mode, the control is cleared by assigning the assigner's
                // NoFunction id from the service location.
                Assigner.TheAssigner.AssignById(bayLocalControlId, AssignerControlLocation.Clear, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Service); // Clear assignment
            }
        }

        private void AssignFunction(FunctionId functionId)
        {
            TracingSwitch.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", functionId.Regular, bayLocalControlId.Name, bayRegular));

            // Assignments made here use the global function location, unlike the clearing call,
            // which uses the service location.
            Assigner.TheAssigner.AssignById(bayLocalControlId, AssignerControlLocation.Clear, functionId, AssignerFunctionLocation.Global);
        }

        #endregion
    }
}
