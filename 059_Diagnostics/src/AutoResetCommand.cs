/*
 * Exposes a console command that switches an AutoResetter on or off and sets its interval, then
 * prints the resulting state. Execute applies the optional mode first, then the optional -d
 * duration, and always ends with PrintSummary, so calling the command with no arguments only
 * prints the summary. An unrecognised mode stops the run before the duration is applied or
 * anything is printed beyond the error.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class AutoResetCommand
    {
        private const string ModeArgumentName = "mode";
        private const string ModeValues = "\"on\" or \"off\"";
        private const string DurationArgumentName = "duration";
        private readonly AutoResetter autoResetter;
        private Cmd cmd;

        public AutoResetCommand(AutoResetter autoResetter)
        {
            this.autoResetter = autoResetter;

            Cmd = new Cmd("AUTOreset", "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.", Execute, new OptionalArgument(ModeArgumentName, "Set the profiler reset mode to {0}.", ModeValues), new SwitchValueArgument('d', DurationArgumentName, "Set the duration (in seconds) between auto-resets."));
        }

        public Cmd Cmd
        {
            get { return cmd; }

            private set { cmd = value; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            string mode;

            if (arguments.GetValueForArgument(ModeArgumentName, out mode))
            {
                // Matching is done on the lowercased input, so "ON" or "Off" are accepted as well.
                switch (mode.ToLower())
                {
                    case "on":
                        autoResetter.Enabled = true;
                        break;

                    case "off":
                        autoResetter.Enabled = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, ModeValues);
                        // Returning here skips both the duration change and the summary, leaving
                        // the resetter untouched.
                        return;
                }
            }

            int duration;

            if (arguments.GetInt32ValueForArgument(DurationArgumentName, out duration))
            {
                // The whole number of seconds is converted directly, e.g. "-d 90" gives a Duration
                // of 00:01:30; no range check is made here.
                autoResetter.Duration = TimeSpan.FromSeconds(duration);
            }

            PrintSummary();
        }

        private void PrintSummary()
        {
            Console.WriteLine("Auto-resetting is {0}.", autoResetter.Enabled ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", autoResetter.Duration);

            if (autoResetter.Enabled)
            {
                Console.WriteLine("Next auto-reset is in {0}.", autoResetter.TimeUntilNextReset);
            }
        }
    }
}
