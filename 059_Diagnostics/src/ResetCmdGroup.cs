using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The "Reset" command group.
    /// </summary>
    internal sealed class ResetCmdGroup
    {
        /// <summary>
        /// The <see cref="Cmd.Switch"/> for displaying reset mode.
        /// </summary>
        private const string ModeSwitch = "mode";

        /// <summary>
        /// Operates on a given dispatcher profiler.
        /// </summary>
        private readonly
            global::PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler
            profiler;
        
        /// <summary>
        /// Backing property for <see cref="Cmd"/>.
        /// </summary>
        private PRIRORA.CmdInterp.Cmd cmd;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler to control.</param>
        public ResetCmdGroup(
            global::PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            Cmd = new PRIRORA.CmdInterp.Cmd(
                @"Reset",
                "Resets profiling.",
                OnReset,
                new SwitchArgument(
                    'm',
                    ResetCmdGroup.ModeSwitch,
                    "Displays the reset mode."));
        }

        /// <summary>
        /// Gets the <see cref="Cmd"/>.
        /// </summary>
        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return cmd;
            }
            private set
            {
                cmd = value;
            }
        }
        
        /// <summary>
        /// Reset <see cref="Cmd"/> delegate.
        /// </summary>
        /// <param name="args">The
        /// <see cref="UserArgumentValues"/>.</param>
        private void OnReset(UserArgumentValues args)
        {
            // The mode option only reports the mode. It returns early and performs no reset.
            if (args.ArgumentIsPresent(
                ResetCmdGroup.ModeSwitch))
            {
                // A true flag is shown as "automatic" and a false one as "manual".
                System.Console.WriteLine(
                    "Reset mode is {0}.",
                    profiler.AutoResetter.Enabled
                        ? "automatic"
                        : "manual");
                return;
            }

            // This line is reached only when the mode option is absent. The profiler's reset
            // result is not checked, so the success message always prints.
            profiler.Reset();
            System.Console.WriteLine("Reset Dispatcher profiling.");
        }
    }
}
