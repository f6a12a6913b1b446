namespace GraphicsAssigner
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
    using PRIRORA.RalneRen.Platform.SettingsViewer;

    /// <summary>
    /// Swaps the layer bank function to reference the most appropriate one for the settings of each bay.
    /// </summary>
    internal class ControlAttributeDirectoryManager
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource LabelTraceSource = new SeverityTraceSource(
            "LayerBankFunctionSwapper",
            System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// The source regular index.
        /// </summary>
        private readonly int bayRegular;

        /// <summary>
        /// The bank to forward.
        /// </summary>
        private readonly ControlId layerBankControl;

        /// <summary>
        /// The current application network mode.
        /// </summary>
        private AppNetworkMode appMode;

        /// <summary>
        /// The function index used to determine function to assign.
        /// </summary>
        private int functionIndex;

        /// <summary>
        /// The regular to where we want to forward the bank to.
        /// </summary>
        private int targetRegular;

        /// <summary>
        /// The connection index.
        /// </summary>
        private int? connectionIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlAttributeDirectoryManager"/> class.
        /// </summary>
        /// <param name="bayRegular"> The bank regular (left, right, center 0</param>
        public ControlAttributeDirectoryManager(int bayRegular)
        {
            this.bayRegular = bayRegular;
            // The target starts as the bay's own regular and is changed only when a tile id
            // resolves to another bay.
            this.targetRegular = bayRegular;
            this.layerBankControl = new ControlId(
                "SelectedLayerBankCtrl",
                AssignerRegularity.PerBay,
                this.bayRegular,
                0);

            // Subscribing and then calling the handler at once applies the current mode without
            // waiting for the first change.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged +=
                this.ModeUpdate;
            this.ModeUpdate(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the mode function.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void ModeUpdate(object sender, EventArgs e)
        {
            var returnValue = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // A null mode value leaves the previous mode, connection index and assignment
            // untouched.
            if (returnValue != null)
            {
                this.connectionIndex = returnValue.ConnectionIndex;
                this.appMode = returnValue.Mode;
                // The traced index is the newly received server function index; UpdateAssignment
                // recomputes the function index from it afterwards.
                LabelTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
                    "Set AppMode to {0} for bay {1}. Server function index is {2}",
                    returnValue.Mode,
                    this.bayRegular,
                    this.connectionIndex);
                this.UpdateAssignment();
            }
        }

        /// <summary>
        /// The update tile id.
        /// </summary>
        /// <param name="tileId">
        /// The tile id.
        /// </param>
        public void ShowSymbol(int tileId)
        {
            var newBayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
            // An unknown tile leaves the target regular and the current assignment unchanged.
            if (newBayRegular == null)
            {
                LabelTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!",
                    tileId);
                return;
            }

            LabelTraceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                $"UpdateTileId bay {this.bayRegular} is assigning {newBayRegular.Value}");
            this.targetRegular = newBayRegular.Value;

            this.UpdateAssignment();
        }

        /// <summary>
        /// Select the <see cref="AppNetworkMode"/> handler.
        /// </summary>
        private void UpdateAssignment()
        {
            // The index is recomputed from the connection index each time, so the discovery offset
            // below is never added twice; a missing connection index falls back to 1.
            this.functionIndex = this.connectionIndex ?? 1;
            if (this.appMode == AppNetworkMode.Local)
            {
                this.PublishFunction(new FunctionId("LayerBankSetting", AssignerRegularity.PerBay, this.targetRegular, this.functionIndex));
            }
            else if (this.appMode == AppNetworkMode.Remote)
            {
                // Discovery mode uses a setting 1000 above the plain connectivity one, e.g.
                // connection index 3 gives 1003.
                this.functionIndex += 1000;
                this.PublishFunction(new FunctionId("LayerBankSetting", AssignerRegularity.PerBay, this.targetRegular, this.functionIndex));
            }
            else
            {
                // Any other mode points the layer bank control at the no-function id rather than
                // at a layer bank setting.
                Assigner.TheAssigner.AssignById(this.layerBankControl, AssignerControlLocation.Here, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Here);
            }
        }

        /// <summary>
        /// The publish function.
        /// </summary>
        /// <param name="functionId">
        /// The function ID.
        /// </param>
        private void PublishFunction(FunctionId functionId)
        {
            LabelTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, $"Assigning LayerBankSetting regular {functionId.Regular}, to {this.layerBankControl.Name} regular {this.bayRegular}");
            Assigner.TheAssigner.AssignById(this.layerBankControl, AssignerControlLocation.Here, functionId, AssignerFunctionLocation.AudioServer);
        }
    }
}
