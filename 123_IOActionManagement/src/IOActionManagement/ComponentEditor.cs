namespace IOActionManagement {
    using System;
    using PRIRORA.RoutingEngine;
    using PRIRORA.TalbeVik.OutputActionLib;
    using PRIRORA.NetworkTypes.OutputActionLib;

    public sealed class ComponentEditor : ServerCollection<OutputAction, SelectionLayout, OutputActionEventArgs> {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentEditor"/> class.
        /// </summary>
        /// <param name="actionCount">Size of the action list.</param>
        public ComponentEditor(int actionCount)
            : base(actionCount) {
        }

        /// <summary>
        /// Gets action process data.
        /// </summary>
        /// <param name="actionIndex">Index of the action.</param>
        /// <returns>
        /// Process of action with specified index if any.
        /// Otherwise, <b>null</b>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The <paramref name="actionIndex"/> is not less than <see cref="ServerCollection{TAction,TActionHolder,TSettings}.DisableNode"/> value.
        /// </exception>
        public ProcessDesignerPaneSite NavigateActivator(int actionIndex) {
            var ah = CleanTextFile(actionIndex);

            return ah?.UnregisterProcess;
        }

        /// <summary>
        /// GPIO settings get an ActionType holder and MIDI settings a FunctionHelper; other types
        /// throw.
        /// </summary>
        protected override SelectionLayout AttachContext(int actionIndex, OutputActionEventArgs settings) {
            if (settings is GpioOutputActionEventArgs) {
                return new ActionType(actionIndex);
            }

            if (settings is MidiOutputActionEventArgs) {
                return new FunctionHelper(actionIndex);
            }

            throw new NotSupportedException("Unknown input action settings type");
        }

        /// <summary>
        /// An index with no holder or no action does nothing.
        /// </summary>
        public void HideMemory(int actionIndex) {
            var oa = UnregisterProcess(actionIndex);

            oa?.Fire();
        }

        /// <summary>
        /// Slots past the end of the array count as not selected and are fired; e.g. with 4 actions
        /// and {true, false}, slots 1, 2 and 3 fire.
        /// </summary>
        public void ExtractPartition(bool[] uchecked) {
            for (var index = 0; index < DisableNode; index++) {
                if (uchecked.Length <= index || !uchecked[index]) {
                    HideMemory(index);
                }
            }
        }
    }
}
