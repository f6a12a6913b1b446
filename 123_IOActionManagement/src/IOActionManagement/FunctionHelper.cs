/*
 * Wraps a ClientStack as the per-slot holder for MIDI output actions: it exposes the stack as the
 * slot's process, passes MIDI settings to it, accepts only MIDI settings and disposes the stack
 * when disposed.
 */
namespace IOActionManagement {
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.TalbeVik.OutputActionLib;
    using MidiIO;
    using PRIRORA.RoutingEngine;

    internal sealed class FunctionHelper : SelectionLayout {
        public FunctionHelper(int actionIndex) {
            // The stack gets the index plus one, so slot 0 passes 1.
            MidiSelriFen = new ClientStack(actionIndex + 1);
        }

        private ClientStack MidiSelriFen { get; set; }

        internal override ProcessDesignerPaneSite UnregisterProcess => MidiSelriFen;

        protected override void Exit(OutputActionEventArgs args) {
            var midiArgs = args as MidiOutputActionEventArgs;
            var nsp = MidiSelriFen;

            nsp?.UpdateDockingPane(midiArgs);
        }

        public override bool DisableNode(OutputActionEventArgs args) => args is MidiOutputActionEventArgs;

        protected override void FindDockingPane(bool disposing) {
            try {
                if (!disposing) return;

                var nsp = MidiSelriFen;

                if (nsp != null) {
                    nsp.Dispose();
                    // Clearing the property makes UnregisterProcess return null and stops a second
                    // call from disposing again.
                    MidiSelriFen = null;
                }
            } finally {
                // Runs in finally so the base cleanup happens even if disposing the stack throws.
                base.FindDockingPane(disposing);
            }
        }
    }
}
