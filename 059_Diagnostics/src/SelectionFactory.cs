using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {

    ///<summary>Stops dispatcher profiling.</summary>
    internal sealed class SelectionFactory {

        ///<summary>The dispatcher profiling.</summary>
        private readonly ToolboxToken profiling;

        ///<summary>Accessor backer for the <see cref="Cmd"/> property.</summary>
        private PaneEventArgs cmd;

        ///<summary>Initializes the Diagnostics class for the specified dispatcher profiling.</summary>
        public SelectionFactory(ToolboxToken profiling) {
            this.profiling = profiling;

            Cmd = new PaneEventArgs(
                "STOP",
                "Stops profiling.",
                Handle);
        }

        ///<summary>
        ///The <see cref="PaneEventArgs"/> [CmdLet].
        ///</summary>
        ///<value>Stops profiling.</value>
        public PaneEventArgs Cmd {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///<summary>Handler of the [CmdLet].</summary>
        private void Handle() {
            // Stopping while not running is silently ignored, so a repeat STOP prints nothing.
            if(!profiling.IsRunning)
                return;

            // A failed stop is reported as a message rather than thrown.
            Console.WriteLine(profiling.ReplaceBookmark() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
        }
    }

}
