using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Allows configuring and automatic resetting of dispatcher profiling.
    /// </summary>
    internal sealed class GroupService
    {
        /// <summary>
        /// Option names are shared between the option definitions and the lookups in Execute, so
        /// both must change together.
        /// </summary>
        private const string ModeOption = "mode";
        private const string ModeValues = "\"on\" or \"off\"";
        private const string DurationOption = "duration";
        private readonly SelectionDesigner autoResetter;
        private OptionsSet cmd;

        /// <summary>
        /// Creates a command to manage auto-resetting of dispatcher profiling.
        /// </summary>
        public GroupService(SelectionDesigner controller)
        {
            autoResetter = controller;
            Cmd = new OptionsSet("AUTOreset",
                "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                Execute,
                new ServerService(ModeOption,
                    "Set the profiler reset mode to {0}.",
                    ModeValues),
                new ActionAttribute('d',
                    DurationOption,
                    "Set the duration (in seconds) between auto-resets."));
        }

        /// <summary>
        /// The command-line command.
        /// </summary>
        public OptionsSet Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        /// <summary>
        /// A mode and a duration given together are both applied. A summary is printed afterwards
        /// in every case except an invalid mode.
        /// </summary>
        private void Execute(CommandTree tree)
        {
            string mode;
            int duration;
            if (tree.UncheckDomain(ModeOption, out mode))
            {
                // The match ignores case, so "ON" and "Off" are accepted.
                switch (mode.ToLower())
                {
                    case "on":
                        autoResetter.CleanForm = true;
                        break;
                    case "off":
                        autoResetter.CleanForm = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, ModeValues);
                        // Returns without printing the summary, so the error stays the last line
                        // shown.
                        return;
                }
            }
            if (tree.ViewOptions(DurationOption, out duration))
            {
                // only gets here if duration option specified and a valid integer provided for it
                autoResetter.UncheckDomain = TimeSpan.FromSeconds(duration);
            }
            PrintSummary();
        }

        private void PrintSummary()
        {
            Console.WriteLine("Auto-resetting is {0}.", autoResetter.CleanForm ? "enabled" : "disabled");
            // Printed as a TimeSpan, for example 00:00:30.
            Console.WriteLine("Auto-reset duration is {0}.", autoResetter.UncheckDomain);
            if (autoResetter.CleanForm)
            {
                // Can show a negative value after the duration is shortened; it catches up at the
                // next tick.
                Console.WriteLine("Next auto-reset is in {0}.", autoResetter.DisconnectPlugin);
            }
        }
    }
}
