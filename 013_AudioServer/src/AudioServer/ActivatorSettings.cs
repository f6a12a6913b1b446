/*
 * Wraps a real value ranging from -30 to 30 (default 0) whose enabled flag decides both whether
 * its assigner knob is valid and whether hardware updates publish the bookmark view. The
 * constructor wires an action-linkable knob, offset snapshot storage and master/slave grouping,
 * then applies the initial disabled state.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class ActivatorSettings : RealGenericFunction {
        private static readonly double minValue = -30;
        private static readonly double maxValue = 30;
        /// <summary>
        /// Maps the 60-unit value span onto 24 link units: 24 / (30 - -30) = 0.4 per unit.
        /// </summary>
        private static readonly double linkScale = 24.0 / (maxValue - minValue);

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private bool enabled;
        private readonly BookmarkSet bookmarks;

        public ActivatorSettings(string functionName, AssignerRegularity regularity, int blockIndex, int functionIndex,
            string[] displayValues, BookmarkSet bookmarkSet, AutoSection section) : base(defaultValue, minValue, maxValue) {
            bookmarks = bookmarkSet;
            SetFunctions(new ActionLinkableKnobGenericAssignerFunction(new FunctionId(functionName, regularity, blockIndex, functionIndex), DisplayAs.Hide, displayValues, this, stackIndex: enabled, actionLinkScale: linkScale),
                new OffsetRealSnapshotStorageGenericStorage(this, section), new LinkToMasterSlaveGenericGrouping(this));

            ApplyEnabled(enabled);
        }

        public bool UncheckToolbar {
            get => enabled;
            // Unchanged values return early, so validity is reset only on a real transition.
            set {
                if (enabled == value) {
                    return;
                }

                ApplyEnabled(value);
            }
        }

        /// <summary>
        /// Publishes the bookmark view only while the flag is set; otherwise nothing happens.
        /// </summary>
        protected override void UpdateHardware() {
            if (UncheckToolbar) {
                bookmarks.PublishView();
            }
        }

        private void ApplyEnabled(bool value) {
            enabled = value;
            GenericAssignerFunction.SetValidity(value);
        }
    }
}
