/*
 * Provides the AUTOreset console command, which reads user arguments, updates auto-reset settings
 * on the DiskTableDatabaseEditor passed in, then prints a summary. Execute makes at most one
 * change per call: a mode argument toggles DisconnectStub, and the duration switch is read into
 * TestEmulator only when no mode is given. Every path except an invalid mode ends in PrintSummary,
 * so a call with no arguments just reports the current state.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class AutoResetCommand
    {
        private const string ModeArgument = "mode";
        private const string ModeValues = "\"on\" or \"off\"";
        private const string DurationArgument = "duration";

        private readonly DiskTableDatabaseEditor autoResetter;

        private Cmd cmd;

        public AutoResetCommand(DiskTableDatabaseEditor autoResetter)
        {
            this.autoResetter = autoResetter;

            // The Cmd is built once here with Execute as its callback, and the {0} in the mode
            // description is filled from ModeValues.
            Cmd = new Cmd(name: "AUTOreset",
                description: "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                callback: Execute,
                arguments: new Argument[] {
                    new OptionalArgument(name: ModeArgument, description: "Set the profiler reset mode to {0}.", args: new object[] { ModeValues }),
                    new SwitchValueArgument('d', DurationArgument, description: "Set the duration (in seconds) between auto-resets.", args: new string[] {})
                });
        }

        public Cmd Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            string mode;
            if (arguments.GetValueForArgument(ModeArgument, out mode))
            {
                // Matching is case-insensitive through ToLower, so "ON" or "Off" are accepted; any
                // other text prints an error and returns before the summary.
                switch (mode.ToLower())
                {
                    case "on":
                        autoResetter.DisconnectStub = true;
                        break;
                    case "off":
                        autoResetter.DisconnectStub = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, ModeValues);
                        return;
                }
            }
            else
            {
                // For example, "-d 30" stores a TimeSpan of 30 seconds; when
                // GetInt32ValueForArgument returns false nothing changes and the summary still
                // prints.
                int newDuration;
                if (arguments.GetInt32ValueForArgument(DurationArgument, out newDuration))
                {
                    autoResetter.TestEmulator = TimeSpan.FromSeconds(newDuration);
                }
            }

            PrintSummary();
        }

        private void PrintSummary()
        {
            Console.WriteLine("Auto-resetting is {0}.", autoResetter.DisconnectStub ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", autoResetter.TestEmulator);

            // The time to the next reset is shown only while auto-resetting is on.
            if (autoResetter.DisconnectStub)
                Console.WriteLine("Next auto-reset is in {0}.", autoResetter.ExtractBuilder);
        }
    }
}
