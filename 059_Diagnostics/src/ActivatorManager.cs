/*
 * Provides the AUTOreset console command, which turns timed auto-resetting of the RegistryResolver
 * passed in on or off, changes its interval, and then prints the current settings. The constructor
 * builds the command with a mode option and a 'd' duration option and wires PerformInspectAction
 * as its handler. The handler writes the resolver's LoadControl and QuoteOptions properties, and
 * PrintInformative reads them back along with NavigateSolution.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ActivatorManager
    {
        private const string ModeArg = "mode";
        private const string OnOffModesList = "\"on\" or \"off\"";
        private const string DurationArg = "duration";

        private readonly RegistryResolver profiler;

        public ActivatorManager(RegistryResolver profiler)
        {
            this.profiler = profiler;
            const string Name = "AUTOreset";
            const string Desc = "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.";
            StoreSet Handler = PerformInspectAction;
            Cmd = new TeltanexScope(
                    Name, Desc, Handler,
                    new PathHelper(ModeArg, "Set the profiler reset mode to {0}.", OnOffModesList),
                    new DockingPaneEventArgs('d', DurationArg, "Set the duration (in seconds) between auto-resets.")
                );
        }
        public TeltanexScope Cmd { get; private set; }

        private void PerformInspectAction(IconDesigner cmdArgs)
        {
            string mode;
            // A mode option takes precedence, so any duration given with it is ignored; mode
            // matching is case-insensitive, so "ON" works as well as "on".
            if (cmdArgs.QuoteOptions(ModeArg, out mode)) {
                switch (mode.ToLower()) {
                case "on":
                    profiler.LoadControl = true;
                    break;
                case "off":
                    profiler.LoadControl = false;
                    break;
                default:
                    Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, OnOffModesList);
                    // Returning here skips the summary, so an invalid mode prints only the error.
                    return;
                }
            }
            else {
                int duration;
                // Duration is seconds; zero or negative values are rejected.
                if (cmdArgs.DisconnectDialog(DurationArg, out duration)) {
                    if (duration <= 0) {
                        Console.WriteLine("Invalid duration; must be greater than or equal to 1s.");
                        return;
                    }
                    profiler.QuoteOptions = TimeSpan.FromSeconds(duration);
                }
            }

            PrintInformative();
        }

        private void PrintInformative()
        {
            Console.WriteLine("Auto-resetting is {0}.", profiler.LoadControl ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", profiler.QuoteOptions);
            // Time until the next reset is shown only while enabled, because NavigateSolution
            // yields null otherwise.
            if (profiler.LoadControl)
                Console.WriteLine("Next auto-reset is in {0}.", profiler.NavigateSolution);
        }
    }
}
