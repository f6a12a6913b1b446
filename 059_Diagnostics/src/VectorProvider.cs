using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// AUTO-reset command sub-class.
    /// </summary>
    internal sealed class VectorProvider
    {
        #region Fields and constants

        private const string ModeArgument = "mode";

        private const string ModeValues = "\"on\" or \"off\"";

        private const string DurationArgument = "duration";

        private readonly ResourceInvoker resetter;

        private Cmd cmd;

        #endregion Fields and constants

        #region Methods and properties

        /// <summary>
        /// Create a new command processor command.
        /// </summary>
        /// <param name="resetter">Dispatcher profiler auto-resetter.</param>
        public VectorProvider(ResourceInvoker resetter)
        {
            this.resetter = resetter;

            Cmd = new Cmd(
                "AUTOreset",
                "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                this.Execute,
                new OptionalArgument(
                    VectorProvider.ModeArgument,
                    "Set the profiler reset mode to {0}.",
                    VectorProvider.ModeValues),
                new SwitchValueArgument(
                    'd', VectorProvider.DurationArgument, "Set the duration (in seconds) between auto-resets."));
        }

        public Cmd Cmd
        {
            get { return this.cmd; }

            private set { this.cmd = value;}
        }

        /// <summary>
        /// Implements the AUTOreset command.
        /// </summary>
        /// <param name="arguments">The command arguments.</param>
        /// <remarks> 
        /// Parse the first value provided after "AUTOreset." on the input command 
        /// line. This is expected to be "on" or "off", and it is used to turn "auto 
        /// reset" of the data collected by the profiler. We expect a command 
        /// line like "AUTOreset on". 
        /// <para />
        /// We also look for a duration value from the "-duration" switch argument to change the duration. You can 
        /// specify the value in seconds. 
        /// <para />
        /// Afterwards we echo the current state of "auto reset", along with the duration 
        /// and time remaining until the next auto reset. 
        /// </remarks>
        private void Execute(UserArgumentValues arguments)
        {
            string mode;
            int seconds;
            if (arguments.GetValueForArgument(VectorProvider.ModeArgument, out mode))
            {
                // Mode matching ignores case, so "ON" and "Off" are accepted.
                switch (mode.ToLower())
                {
                    case "on":
                        this.resetter.DeployDockingPane = true;
                        break;

                    case "off":
                        this.resetter.DeployDockingPane = false;
                        break;

                    default:
                        // Returning here skips the summary.
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, VectorProvider.ModeValues);
                        return;
                }
            }
            if (arguments.GetInt32ValueForArgument(DurationArgument, out seconds))
            {
                // The seconds value goes to TimeSpan.FromSeconds unchecked, so zero or negative
                // values reach the resetter as given.
                this.resetter.IncreaseWindow = TimeSpan.FromSeconds(seconds);
            }

            // The summary is printed after every valid call, including one with no arguments.
            this.WriteSummary();
        }

        /// <summary>
        /// Writes the current AUTOreset information to the console.
        /// </summary>
        private void WriteSummary()
        {
            Console.WriteLine(
                "Auto-resetting is {0}.", this.resetter.DeployDockingPane ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", this.resetter.IncreaseWindow);

            if (this.resetter.DeployDockingPane)
            {
                // The time until the next reset is shown only while auto-reset is enabled.
                Console.WriteLine("Next auto-reset is in {0}.", this.resetter.InsertTeltanex);
            }
        }

        #endregion Methods and properties
    }
}
