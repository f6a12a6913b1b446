/*
 * Keeps the SelectedLayerBankCtrl control of one bay assigned to the LayerBankSetting function
 * that matches the current application network mode. The constructor subscribes to mode changes
 * and applies the current mode at once. Each mode change or tile update then recomputes the target
 * through UpdateAssignment. Local mode uses the server function index as the function index and
 * Remote adds 1000 to it. Any other mode assigns the control to the assigner's NoFunction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using System;
using System.Diagnostics;

namespace GraphicsAssigner
{
    /// <summary>
    /// configures LayerBankSwaper for the bay, and listens to the NetworkMode
    /// </summary>
    internal class ConditionFactoryMemoryResolver
    {
        private readonly int bay;
        private readonly ControlId controlId;
        private AppNetworkMode appMode;
        private int serverFunctionIndex;
        /// <summary>
        /// Bay whose function is assigned. It starts as the constructor's bay and is replaced by
        /// the bay found for a tile in JoinVector.
        /// </summary>
        private int assignedBay;

        public ConditionFactoryMemoryResolver(int bayRegular)
        {
            bay = bayRegular;
            assignedBay = bayRegular;
            controlId = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.Free2, this.bay);

            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += OnAppModeChanged;
            // Applies the mode already in effect, so the assignment does not wait for the first
            // change event.
            OnAppModeChanged(this, EventArgs.Empty);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);

        private void OnAppModeChanged(object sender, EventArgs e)
        {
            var appNetworkMode = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // A null mode value leaves the previous mode, index and assignment untouched.
            if (appNetworkMode != null)
            {
                // A missing connection index falls back to 1.
                serverFunctionIndex = appNetworkMode.ConnectionIndex.HasValue ? appNetworkMode.ConnectionIndex.Value : 1;
                appMode = appNetworkMode.Mode;
                ConditionFactoryMemoryResolver.trace.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}", appNetworkMode.Mode, this.bay, serverFunctionIndex);
                UpdateAssignment();
            }
        }

        public void JoinVector(int tileId)
        {
            var uiTilePrimaryRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);

            // When no bay is found for the tile, the error is traced and the current assignment
            // and bay are kept.
            if (!uiTilePrimaryRegular.HasValue)
            {
                ConditionFactoryMemoryResolver.trace.TraceEvent(TraceEventType.Error, 0,
                    "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!",
                    tileId);
                return;
            }

            ConditionFactoryMemoryResolver.trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateTileId bay {0} is assigning {1}", bay, uiTilePrimaryRegular.Value));
            assignedBay = uiTilePrimaryRegular.Value;
            UpdateAssignment();
        }

        private void UpdateAssignment()
        {
            if (appMode == AppNetworkMode.Local)
            {
                Assign(new FunctionId("LayerBankSetting", AssignerRegularity.Free2, assignedBay, serverFunctionIndex));
                return;
            }

            if (appMode == AppNetworkMode.Remote)
            {
                // Remote functions are offset by 1000. For example, connection index 2 gives
                // function index 1002 here, against 2 in Local mode.
                Assign(new FunctionId("LayerBankSetting", AssignerRegularity.Free2, assignedBay, serverFunctionIndex + 1000));
                return;
            }

            //--------- app not recognised unassign------------
            Assigner.TheAssigner.AssignById(controlId, AssignerControlLocation.Control, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Function);
        }
        private void Assign(FunctionId functionId)
        {
            ConditionFactoryMemoryResolver.trace.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", functionId.Regular,
                    controlId.Name, bay));

            Assigner.TheAssigner.AssignById(controlId, AssignerControlLocation.Control, functionId,
                AssignerFunctionLocation.Control);
        }
    }
}
