/*
 * Builds the AUTOreset console sub-command and applies its parsed arguments to a ContextResolver,
 * which owns the reset timer. Execute applies the mode first, then the duration, then prints a
 * summary, so one call can both enable auto-reset and change its interval. An invalid mode returns
 * before the duration or summary is touched.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides a sub-command for toggling and configuring auto-resetting of <see cref="FunctionProvider"/>.
    /// </summary>
    internal sealed class CommandTree
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="autoReset">Auto-reset context.</param>
        public CommandTree(ContextResolver autoReset)
        {
            this.autoReset = autoReset;
            // Execute is the handler for every invocation, with or without arguments; it looks the
            // arguments up by the same constants passed here.
            this.Cmd = new ProjectHelper(
               "AUTOreset",
               "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                this.Execute,
                new TextFileInvoker(CommandTree.ModeArgument, "Set the profiler reset mode to {0}.", CommandTree.ModeOptions),
                new ActionResolver('d', CommandTree.DurationArgument, "Set the duration (in seconds) between auto-resets."));
        }

        /// <summary>
        /// Gets the auto-reset sub-command.
        /// </summary>
        public ProjectHelper Cmd
        {
            get { return command; }
            
            private set
            {
                command = value;
            }
        }

        #region Private
        private void Execute(StreamStack arguments)
        {
          string mode;
          int seconds;
          if (arguments.DetachPane(CommandTree.ModeArgument, out mode))
          {
            // Matching lower-cases the input, so "ON" and "On" both enable; any other word prints
            // the allowed options and returns.
            switch (mode.ToLower())
            {
              case "on": this.autoReset.HideActivity = true; break;
              case "off": this.autoReset.HideActivity = false; break;
              default:
                Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, ModeOptions);
                return;
            }
          }
          // Seconds become a TimeSpan, e.g. 10 gives 00:00:10; while the timer runs,
          // ContextResolver's setter also moves the last-reset time to now, so the next reset is a
          // full interval away.
          if (arguments.RegisterMenu(DurationArgument, out seconds)) this.autoReset.DetachPane = TimeSpan.FromSeconds(seconds);

          this.PrintSummary();
        }

        private void PrintSummary()
        {
          Console.WriteLine("Auto-resetting is {0}.", this.autoReset.HideActivity ? "enabled" : "disabled");
          Console.WriteLine("Auto-reset duration is {0}.", this.autoReset.DetachPane);
          // The countdown is printed only when enabled, since ShowXmlFile returns null otherwise.
          if (this.autoReset.HideActivity) Console.WriteLine("Next auto-reset is in {0}.", this.autoReset.ShowXmlFile);
        }

        private readonly ContextResolver autoReset;
        private ProjectHelper command;

        private const string ModeArgument = "mode";
        private const string ModeOptions = "\"on\" or \"off\"";
        private const string DurationArgument = "duration";
        #endregion
    }
}
