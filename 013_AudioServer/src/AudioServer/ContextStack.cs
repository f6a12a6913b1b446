/*
 * Defines the leg selector knob, the stored preset value and the block that groups six such
 * values. MenuResolver forwards its integer value to its owning FormList as the input leg for its
 * own path leg. ContextStack holds a 0 to 5 value in show-file storage without driving hardware.
 * FunctionScope builds six ContextStack values per preset, each starting at its own index.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class MenuResolver : IntRealGenericFunction {
        private readonly AspectResolver.FormList
            reordering; // Owning block that deals with the call forwarding.

        private readonly int leg; // The leg number this should control.

        public MenuResolver(string functionName, AssignerRegularity regularity, int blockIndex, int functionIndex,
            AutoSection section, int leg, AspectResolver.FormList owner) :
            base(new RealValueEventArgs(leg), leg, leg) {
            this.leg = leg;
            reordering = owner;

            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, blockIndex,
                    functionIndex, childSession: valueNames, displayValuesFunction: this),
                new SnapshotStorageGenericStorage(this, section),
                new NoGenericGrouping(this));
        }

        private static readonly string[] valueNames = {"IP#"};

        protected override void UpdateHardware() {
            // The path leg is fixed per instance; the current value supplies the input leg.
            reordering.ConnectEmulator(leg, CurrentIntValue);
        }
    }

    internal class ContextStack : IntRealGenericFunction {
        private static readonly string[] valueNames = {"IP#", "IP# Preset"};

        public ContextStack(string functionName, AssignerRegularity regularity, int blockIndex, int functionIndex, int initialValue) :
            base(new RealValueEventArgs(initialValue), 0, 5) {
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, blockIndex,
                    functionIndex, childSession: valueNames, displayValuesFunction: this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.RealTime),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Nothing to drive; the value is only kept for preset store and recall.
        /// </summary>
        protected override void UpdateHardware() { }
    }

    internal class FunctionScope : ProcessingBlock {
        private readonly ContextStack[] presetFunctions;

        public FunctionScope(int preset, AutoSection section, LedColourType colour = LedColourType.grey_4) :
            base(AssignerRegularity.CUSTOM1, 0, section, colour: colour) {
            presetFunctions = new ContextStack[6];

            // Initial values 0 to 5 give an unreordered preset in which each path leg takes the
            // input leg with the same index.
            for (int d = 0; d < presetFunctions.Length; d++) {
                StoreFunction(presetFunctions[d] = new ContextStack($"LegSelectPreset{preset}", Regularity, Regular, d, d));
            }
        }

        public ContextStack[] OpenWindow => presetFunctions;
    }
}
