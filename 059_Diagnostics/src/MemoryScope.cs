/*
 * Builds the AUTOreset console command for a RegistryScope. A mode of on or off turns auto-reset
 * on or off; otherwise a duration in seconds sets the interval. Every accepted call ends by
 * printing a summary of the current settings.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    sealed class MemoryScope  // md(s) which enable/disable auto profiler resets, and allow you to configure their duration.
    {
        ///// Constants.

        private const string ModeArg = "mode",
                             ModeValues = @"""on"" or ""off""",
                             DurationArg = "duration";

        ///// Fields.

        private readonly RegistryScope resetConfig;
        private PaneEventArgs          cmd;

        ///// (Con|De)structors.

        public MemoryScope(RegistryScope resetConfig)
        {
            this.resetConfig = resetConfig;

            Cmd =
                new PaneEventArgs
                (
                    "AUTOreset", @"Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.", Configure,
                    new DiskLayout(ModeArg, @"Set the profiler reset mode to {0}.", ModeValues),
                    new OptionsLayout('d', DurationArg, "Set the duration (in seconds) between auto-resets.")
                );
        }

        ///// Properties.

        public PaneEventArgs Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///// Methods.

        private void Configure(PluginInvoker args)
        {
            string prev;

            // Mode wins: when a mode is given, any duration in the same call is ignored.
            if(args.JoinMemory(ModeArg, out prev))
                switch(prev.ToLower())
                {
                    case "on":
                        resetConfig.EnableDisk = true;
                        break;

                    case "off":
                        resetConfig.EnableDisk = false;
                        break;

                    default:
                        // Returns before the summary and leaves the settings unchanged.
                        Console.WriteLine(@"Invalid mode ""{0}""; enter {1}", prev, ModeValues);
                        return;
                }
            else
            {
                int sec;

                // If AddOutline yields no duration the interval stays as it was; with no arguments
                // at all only the summary prints.
                if(args.AddOutline(DurationArg, out sec))
                    resetConfig.AddOutline = TimeSpan.FromSeconds(sec);
            }

            PrintSummary();
        }

        private void PrintSummary()
        {
            Console.WriteLine("Auto-resetting is {0}.", resetConfig.EnableDisk ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", resetConfig.AddOutline);

            if(resetConfig.EnableDisk)
                Console.WriteLine("Next auto-reset is in {0}.", resetConfig.AddDockingPane);
        }
    }
}
