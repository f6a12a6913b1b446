#region Using directives

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Severity;

using System;
using System.Diagnostics;

#endregion

namespace GraphicsAssigner
{
    /// <summary>
    /// Class that loads and saves the current LayerBankSetting setting for a given LayerBank (bay).
    /// </summary>
    class PartitionConverterMethodTree
    {
        #region Class constants

        /// <summary>
        /// The constant to calculate the function id for the "local only" setting.
        /// </summary>
        private const int LocalOnlyOffset = 0;

        /// <summary>
        /// The constant to calculate the function id for the "shared only" setting.
        /// </summary>
        private const int SharedOnlyOffset = 1000;

        #endregion

        #region Fields

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        ///
        /// <summary>   Source for the severity trace. </summary>
        ///
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LayerBankFunctionSwapper",
                                                                                          SourceLevels.Information);

        /// <summary>   The LayerBank function index. </summary>
        private readonly Int32 layerBankIndex;

        /// <summary>   The control ID. </summary>
        private readonly ControlId controlId;

        /// <summary>   Current mode of the app. </summary>
        private AppNetworkMode appNetworkMode;

        /// <summary>   The server function index. </summary>
        private Int32 serverFunctionIndex;

        /// <summary>   The local function index. </summary>
        private Int32 localFunctionIndex;

        /// <summary>   The function index. </summary>
        private int? functionIndex;

        #endregion

        #region Construction

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        ///
        /// <summary>   Constructor. </summary>
        ///
        /// <param name="layerBankIndex">   The function index. </param>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public PartitionConverterMethodTree(Int32 layerBankIndex)
        {
            // The bay index doubles as the initial tile regular, so the link is usable before any
            // CopyConnection call.
            this.layerBankIndex = layerBankIndex;

            // Assume no change.
            this.localFunctionIndex = layerBankIndex;

            // The control id is fixed per bay; only the function it is linked to changes.
            this.controlId = new ControlId("SelectedLayerBankCtrl",
                                           AssignerRegularity.PerAssigner,
                                           this.layerBankIndex,
                                           0);

            // Subscribing keeps the link in step with later network mode changes; nothing here
            // unsubscribes, so the settings viewer holds this object alive.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged +=
                this.AppModeDataValueChanged;

            // Runs the handler once so the current mode is applied at construction instead of
            // waiting for the first change.
            this.AppModeDataValueChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Public methods

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        ///
        /// <summary>   Copy connection. </summary>
        ///
        /// <param name="tileId">       Identifier for the tile. </param>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public void CopyConnection(Int32 tileId)
        {
            // get the regular
            var regular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);

            // An unknown tile leaves the previous local index and link untouched.
            if (!regular.HasValue)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", tileId);
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateTileId bay {0} is assigning {1}", this.layerBankIndex, regular.Value));

            // The tile's bay regular becomes the local regular of the LayerBankSetting function
            // linked below.
            this.localFunctionIndex = regular.Value;

            this.UpdateAssignment();
        }

        #endregion

        #region Event handling

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>   Settings view model value changed. </summary>
        ///
        /// <param name="sender">           Source of the event. </param>
        /// <param name="e">                Event information. </param>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AppModeDataValueChanged(Object sender, EventArgs e)
        {
            // Reads the current value from the viewer rather than the event arguments, so the
            // sender and e are not used.
            AppNetworkModeValueEventArgs newAppMode = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

            // With no mode data yet, the existing link and fields are kept as they are.
            if (newAppMode == null)
            {
                return;
            }

            this.functionIndex = newAppMode.ConnectionIndex;
            this.appNetworkMode = newAppMode.Mode;

            // The server index logged here is the value from before UpdateAssignment recomputes
            // it.
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}", newAppMode.Mode, this.layerBankIndex, this.serverFunctionIndex);

            this.UpdateAssignment();
        }

        #endregion

        #region Private methods

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>   Updates the assignment. </summary>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UpdateAssignment()
        {
            // A missing connection index falls back to 1, so the server part is never null.
            this.serverFunctionIndex = this.functionIndex ?? 1;

            switch (this.appNetworkMode)
            {
                case AppNetworkMode.Local:
                    // Local mode keeps the connection index unchanged, e.g. index 3 gives server
                    // regular 3.
                    this.AssignConfiguration(new FunctionId("LayerBankSetting", AssignerRegularity.PerAssigner, this.localFunctionIndex, this.serverFunctionIndex + LocalOnlyOffset));
                    return;

                case AppNetworkMode.Remote:
                    // Shared mode shifts the connection index into its own range, e.g. index 3
                    // gives 1003, so shared and local settings never share an id while indexes
                    // stay below 1000.
                    this.serverFunctionIndex = this.serverFunctionIndex + SharedOnlyOffset;
                    this.AssignConfiguration(new FunctionId("LayerBankSetting", AssignerRegularity.PerAssigner, this.localFunctionIndex, this.serverFunctionIndex));
                    return;

                // Any other mode unlinks the control by assigning the assigner's no-function id.
                default:
                    // Undefined, remove this parameter.
                    Assigner.TheAssigner.AssignById(this.controlId,
                                                    AssignerControlLocation.Here,
                                                    Assigner.TheAssigner.NoFunction.Id,
                                                    AssignerFunctionLocation.AudioServer);
                    break;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>   Assign configuration function. </summary>
        ///
        /// <param name="layerBankFunctionId">  Identifier for the function. </param>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void AssignConfiguration(FunctionId layerBankFunctionId)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", layerBankFunctionId.Regular, this.controlId.Name, this.layerBankIndex));

            // Relinking replaces whatever function the control held before.
            Assigner.TheAssigner.AssignById(this.controlId,
                                            AssignerControlLocation.Here,
                                            layerBankFunctionId,
                                            AssignerFunctionLocation.Here);
        }

        #endregion
    }
}
