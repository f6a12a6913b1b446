/*
 * Keeps one per-bay control assigned to a layer-bank network function that follows the app network
 * mode. The constructor subscribes to app-mode changes and runs the handler once, so the current
 * mode is applied immediately. ClosePartition changes the regular from a tile id. Both paths end
 * in AssignRegular, which combines the shared fields serverFunctionIndex, appNetworkMode and
 * regular into the function id. In Local mode that id uses the connection index, in Remote mode
 * the index plus 1000, and in any other mode the control gets the assigner's no-function id.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
    using PRIRORA.RalneRen.Platform.SettingsViewer;

    /// <summary>
    /// The variable layer bank function swapper.
    /// </summary>
    internal class SolutionLoaderActivityQueue
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "LayerBankFunctionSwapper", SourceLevels.Information);

        /// <summary>
        /// The bay index that we are watching.
        /// </summary>
        private readonly int bayIndex;

        /// <summary>
        /// The <see cref="ControlId"/> of the relevant control.
        /// </summary>
        private readonly ControlId controlId;

        /// <summary>
        /// The current app mode for the bay we are dealing with.
        /// </summary>
        private AppNetworkMode appNetworkMode;

        /// <summary>
        /// The layer bank number.
        /// </summary>
        private int layerBankNumber;

        /// <summary>
        /// The regular for the layer bank.
        /// </summary>
        private int regular;

        /// <summary>
        /// Connection index from the latest non-null app-mode data; while it is null, AssignRegular
        /// falls back to 1.
        /// </summary>
        private int? serverFunctionIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionLoaderActivityQueue"/> class.
        /// </summary>
        /// <param name="bayIndex">
        /// The bay Index.
        /// </param>
        public SolutionLoaderActivityQueue(int bayIndex)
        {
            this.bayIndex = bayIndex;
            // The regular starts equal to the bay index and keeps that value until ClosePartition
            // replaces it with the bay regular looked up for a tile.
            this.regular = bayIndex;
            this.controlId = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.PerBay, this.bayIndex, 0);
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += this.AppModeData_ValueChanged;
            // Running the handler directly applies the mode already present; if the mode data is
            // still null, nothing is assigned here.
            this.AppModeData_ValueChanged(this, EventArgs.Empty);
        }

        private void AppModeData_ValueChanged(object sender, EventArgs e)
        {
            var appMode = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // Null mode data leaves the previous mode, index and control assignment untouched.
            if (appMode is null)
            {
                return;
            }

            this.serverFunctionIndex = appMode.ConnectionIndex;
            this.appNetworkMode = appMode.Mode;

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "Set AppMode to {0} for bay {1}. Server function index is {2}",
                appMode.Mode,
                this.bayIndex,
                this.serverFunctionIndex);

            // Reassigns so the control reflects the new mode and index.
            this.AssignRegular();
        }

        /// <summary>
        /// Update the layer bank number.
        /// </summary>
        /// <param name="tileId">
        /// The tile id to assign to.
        /// </param>
        public void ClosePartition(int tileId)
        {
            // A null result means no bay regular is known for this tile.
            var localLayerBankNumber = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);

            if (localLayerBankNumber is null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!",
                    tileId);

                // On a failed lookup, the regular and the current assignment stay as they were.
                return;
            }

            traceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"UpdateTileId bay {this.bayIndex} is assigning {localLayerBankNumber.Value}");

            this.regular = localLayerBankNumber.Value;

            this.AssignRegular();
        }

        private void AssignRegular()
        {
            // Recomputed from the index on every call, so the Remote offset never accumulates:
            // index 3 gives 3 in Local and 1003 in Remote on every call, and a null index gives 1
            // or 1001.
            this.layerBankNumber = this.serverFunctionIndex ?? 1;

            if (this.appNetworkMode == AppNetworkMode.Local)
            {
                this.AssignNetworkFunction(
                    new NetworkFunctionId(
                        "LayerBankSetting",
                        AssignerRegularity.PerBay,
                        this.regular,
                        this.layerBankNumber,
                        AssignerFunctionLocation.Here));

                return;
            }

            if (this.appNetworkMode == AppNetworkMode.Remote)
            {
                this.layerBankNumber += 1000;

                this.AssignNetworkFunction(
                    new NetworkFunctionId(
                        "LayerBankSetting",
                        AssignerRegularity.PerBay,
                        this.regular,
                        this.layerBankNumber,
                        AssignerFunctionLocation.Here));
            }
            else
            {
                // In this branch layerBankNumber keeps the un-offset index, but it is not used;
                // the control is cleared instead.
                Assigner.TheAssigner.AssignById(this.controlId, Assigner.TheAssigner.NoFunction.Id);
            }
        }

        /// <summary>
        /// Every network assignment targets the same per-bay control; only the function id varies.
        /// </summary>
        private void AssignNetworkFunction(NetworkFunctionId networkFunctionId)
        {
            traceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"Assigning LayerBankSetting regular {networkFunctionId.Regular}, to {this.controlId.Name} regular {this.bayIndex}");

            Assigner.TheAssigner.AssignById(this.controlId, networkFunctionId);
        }
    }
}
