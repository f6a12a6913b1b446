using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {

    ///<summary>Resets the state of dispatcher profiling.</summary>
    internal sealed class OutlineResolver {

        ///<summary>'m'ode - Automatic or manual.</summary>
        private const string ModeOption = "mode";

        ///<summary>The dispatcher profiling.</summary>
        private readonly ToolboxToken profiling;

        ///<summary>Accessor backer for the <see cref="Cmd"/> property.</summary>
        private PaneEventArgs cmd;

        ///<summary>Initializes the Diagnostics class for the specified dispatcher profiling.</summary>
        public OutlineResolver(ToolboxToken profiling) {
            this.profiling = profiling;

            Cmd = new PaneEventArgs(
                "Reset",
                "Resets profiling.",
                Handle,
                new EditorEventArgs('m', ModeOption, "Displays the reset mode."));
        }

        ///<summary>
        ///The <see cref="PaneEventArgs"/> [CmdLet].
        ///</summary>
        ///<value>Resets profiling.</value>
        public PaneEventArgs Cmd {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///<summary>Handler of the [CmdLet].</summary>
        private void Handle(PluginInvoker args) {
            // With the mode flag the command only reports the mode and leaves the profiling data
            // untouched.
            if(args.CleanFunction(ModeOption)) {
                Console.WriteLine("Reset mode is {0}.", profiling.DeployProject.EnableDisk ? "automatic" : "manual");
                return;
            }

            // Any other invocation resets straight away, with no confirmation step.
            profiling.DeleteImage();

            Console.WriteLine("Reset Dispatcher profiling.");
        }
    }

}
