using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {

    ///<summary>Starts dispatcher profiling.</summary>
    internal sealed class ConditionManager {

        ///<summary>The dispatcher profiling.</summary>
        private readonly ToolboxToken profiling;

        ///<summary>Accessor backer for the <see cref="Cmd"/> property.</summary>
        private PaneEventArgs cmd;

        ///<summary>Initializes the Diagnostics class for the specified dispatcher profiling.</summary>
        public ConditionManager(ToolboxToken profiling) {
            this.profiling = profiling;

            Cmd = new PaneEventArgs(
                "START",
                "Starts profiling.",
                Handle);
        }

        ///<summary>
        ///The <see cref="PaneEventArgs"/> [CmdLet].
        ///</summary>
        ///<value>Starts profiling.</value>
        public PaneEventArgs Cmd {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///<summary>Handler of the [CmdLet].</summary>
        private void Handle() {
            // Starting while already running is silently ignored, so a repeat START prints
            // nothing.
            if(profiling.IsRunning)
                return;

            // A failed start is reported as a message rather than thrown.
            Console.WriteLine(profiling.ReduceServer() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }
    }

}
