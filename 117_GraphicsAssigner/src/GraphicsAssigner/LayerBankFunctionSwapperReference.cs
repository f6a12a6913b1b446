/*
 * Keeps one per-bay layer-bank control assigned to a function on the audio server, chosen from the
 * application's network mode. The constructor subscribes to mode-data changes and then applies the
 * current settings at once. Each settings change and each tile update ends in ObtainFunction,
 * which rebuilds the function id from the stored connection index, mode and offset and reassigns
 * the control. ReflectFunction makes that assignment. The empty selector further down is unrelated
 * to this flow.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;


namespace GraphicsAssigner
{
    class LayerBankFunctionSwapperReference
    {
        /// <summary>
        /// Fixed bay of the control; currentOffset starts equal to it but UpdateTileId can move it,
        /// so the function may come from another bay.
        /// </summary>
        private readonly int bayRegular;
        private readonly ControlId settingsControlId;

        private AppNetworkMode modeCollection;
        private int currentFunctionId;
        private int currentOffset;
        /// <summary>
        /// Null until mode data with a connection index arrives, and ObtainFunction then falls back
        /// to 1.
        /// </summary>
        private int? functionCollectionModeValue;

        public LayerBankFunctionSwapperReference(int bayRegular)
        {
            this.bayRegular = bayRegular;
            this.currentOffset = bayRegular;
            // The control is identified per bay with sub-index 0, and that id is the target of
            // every assignment this class makes.
            this.settingsControlId = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.PerBay, this.bayRegular, 0);

            // The direct call that follows applies the current settings without waiting for the
            // first change event.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += UpdateTemplateFromSettings;

            UpdateTemplateFromSettings(this, EventArgs.Empty);
        }

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);

        private void UpdateTemplateFromSettings(object sender, EventArgs e) {
            var eventArgs = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // Null mode data leaves the previous mode, index and assignment as they were.
            if (eventArgs != null) {
                this.functionCollectionModeValue = eventArgs.ConnectionIndex;
                this.modeCollection = eventArgs.Mode;
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}", eventArgs.Mode, this.bayRegular, this.currentFunctionId);
                ObtainFunction();
            }
        }

        public void UpdateTileId(int boardId) {
            // A tile whose bay cannot be resolved is only logged, so the offset and assignment
            // stay unchanged.
            int? bayRegularFromTileId = ConsoleHardwareConfigStore.GetBayRegularFromTileId(boardId);
            if (!bayRegularFromTileId.HasValue) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", boardId);
            }
            else {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateTileId bay {0} is assigning {1}", this.bayRegular, bayRegularFromTileId.Value));

                this.currentOffset = bayRegularFromTileId.Value;
                ObtainFunction();
            }
        }

        private void ObtainFunction() {
            LayerBankFunctionSwapperReference layerBankFunctionSwapperReference = this;
            int? nullable = this.functionCollectionModeValue;
            // A missing connection index gives 1; index 3 gives function regular 3 in Local mode
            // and 1003 in Remote mode.
            int num = nullable.HasValue ? nullable.GetValueOrDefault() : 1;
            layerBankFunctionSwapperReference.currentFunctionId = num;
            // Local and Remote both target the current offset. Any other mode assigns the
            // assigner's no-function id to the control, located here rather than on the audio
            // server.
            if (this.modeCollection == AppNetworkMode.Local)
                ReflectFunction(new FunctionId("LayerBankSetting", AssignerRegularity.PerBay, this.currentOffset, this.currentFunctionId));
            else if (this.modeCollection == AppNetworkMode.Remote)
            {
                this.currentFunctionId += 1000;
                ReflectFunction(new FunctionId("LayerBankSetting", AssignerRegularity.PerBay, this.currentOffset, this.currentFunctionId));
            }
            else
                Assigner.TheAssigner.AssignById(this.settingsControlId, AssignerControlLocation.Here, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Here);
        }

        private void ReflectFunction(FunctionId functionId) {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", functionId.Regular, this.settingsControlId.Name, this.bayRegular));
            Assigner.TheAssigner.AssignById(this.settingsControlId, AssignerControlLocation.Here, functionId, AssignerFunctionLocation.AudioServer);
        }
    }

    /// <summary>
    /// Passes null for every base argument, reports an empty group name and ignores slot changes.
    /// </summary>
    internal abstract class EmptyInsertGroupSelector : InsertGroupSelector {
        private EmptyInsertGroupSelector() : base(null, null, null, null, null, null) {
        }
        protected override string GetGroupName(
            FunctionGroupSpecifier pathFunctionGroupSpecifier)
            => string.Empty;

        protected override void SlotChanged(
            FunctionGroupSpecifier insertFunctionGroupSpecifier,
            EffectsRackSlotIdValueEventArgs rackSlotId) {
        }
    }
}
