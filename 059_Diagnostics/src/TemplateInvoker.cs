namespace PRIRORA.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    /// <summary>
    /// An instance of this class provides the "auto-reset" command.
    /// </summary>
    internal sealed class TemplateInvoker
    {
        #region Data

        /// <summary>
        /// The name of the mode-related argument.
        /// </summary>
        private const string ModeArg = "mode";

        /// <summary>
        /// A help string for the valid mode values for auto-resetting.
        /// </summary>
        private const string ModeValues = "\"on\" or \"off\"";

        /// <summary>
        /// The name of the duration-related argument.
        /// </summary>
        private const string DurationArg = "duration";

        /// <summary>
        /// The provided <see cref="ActivatorCollection"/> instance to be controlled by the
        /// "auto-reset" command implemented by this instance.
        /// </summary>
        private readonly ActivatorCollection automaticResetter;

        /// <summary>
        /// The <see cref="Cmd"/> property value.
        /// </summary>
        private Cmd cmd;

        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="autoresetter">
        /// The <see cref="ActivatorCollection"/> instance to be controlled by the
        /// "auto-reset" command implemented by this instance.
        /// </param>
        public TemplateInvoker(
            ActivatorCollection autoresetter)
        {
            // Held rather than owned; this command never disposes the resetter.
            this.automaticResetter = autoresetter;
            this.Cmd = new Cmd(
                           "AUTOreset",
                           "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                           this.DetachMethod, 
                           new Argument[]
                               {
                                   new OptionalArgument(TemplateInvoker.ModeArg, "Set the profiler reset mode to {0}.", ModeValues), 
                                   new SwitchValueArgument('d', TemplateInvoker.DurationArg, "Set the duration (in seconds) between auto-resets.")
                               });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Cmd"/> instance implementing the program's functionality
        /// for the context in question.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return this.cmd;
            }

            private set
            {
                this.cmd = value;
            }
        }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Implements the functionality of the command described by this instance.
        /// </summary>
        /// <param name="values">
        /// Argument values.
        /// </param>
        private void DetachMethod(UserArgumentValues values)
        {
            string mode;
            // A mode argument wins; a duration given with it is ignored.
            if (values.GetValueForArgument(TemplateInvoker.ModeArg, out mode))
            {
                // Matching is case-insensitive, so "On" and "OFF" are accepted.
                switch (mode.ToLower())
                {
                    case "on":
                        this.automaticResetter.RebuildOutline = true;
                        break;

                    case "off":
                        this.automaticResetter.RebuildOutline = false;
                        break;

                    default:
                        // Returns before the status summary so an invalid mode prints only the
                        // error.
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, TemplateInvoker.ModeValues);
                        return;
                }
            }
            else
            {
                int duration;
                // Only reached when no mode was given; with neither argument the command just
                // prints the summary.
                if (values.GetInt32ValueForArgument(TemplateInvoker.DurationArg, out duration))
                {
                    // The value is taken as seconds; zero or negative values reach the timer,
                    // which rejects them.
                    this.automaticResetter.ReduceBuilder = TimeSpan.FromSeconds(duration);
                }
            }

            // Every successful path ends by echoing the resulting state.
            this.RebuildOutline();
        }
        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Prints the current status of automatic resetting.
        /// </summary>
        private void RebuildOutline()
        {
            Console.WriteLine("Auto-resetting is {0}.", this.automaticResetter.RebuildOutline ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", this.automaticResetter.ReduceBuilder);
            // The countdown is printed only while enabled, because ListBookmark is null otherwise.
            if (this.automaticResetter.RebuildOutline)
                Console.WriteLine("Next auto-reset is in {0}.", this.automaticResetter.ListBookmark);
        }
        #endregion
    }
}
