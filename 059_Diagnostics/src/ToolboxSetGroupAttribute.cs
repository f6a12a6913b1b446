/*
 * Implements the "AUTOreset" console command, which configures automatic resetting of dispatcher
 * profiling through a shared auto-resetter object. Execute either switches auto-reset on or off
 * from the mode argument or, when no mode is given, sets the interval from the duration switch. It
 * then prints a summary of the current settings.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ToolboxSetGroupAttribute
    {
        private const string ModeArgument = "mode";
        /// <summary>
        /// Used both in the help text and in the invalid-mode message.
        /// </summary>
        private const string ModeValues = "\"on\" or \"off\"";
        private const string DurationArgument = "duration";

        private readonly ToolbarEventArgsGroupAttribute autoResetter;
        private Cmd cmd;

        public ToolboxSetGroupAttribute(ToolbarEventArgsGroupAttribute autoResetter)
        {
            this.autoResetter = autoResetter;

            this.Cmd = new Cmd(
                                "AUTOreset",
                                "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                                this.Execute,
                                new OptionalArgument(ToolboxSetGroupAttribute.ModeArgument, @"Set the profiler reset mode to {0}.", ModeValues),
                                new SwitchValueArgument('d', DurationArgument, "Set the duration (in seconds) between auto-resets."));
        }

        public Cmd Cmd
        {
            get { return this.cmd; }
            private set { this.cmd = value; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            string mode;

            if (arguments.GetValueForArgument(ToolboxSetGroupAttribute.ModeArgument, out mode))
            {
                // Lowercasing makes "ON", "On" and "on" all accepted.
                switch (mode.ToLower())
                {
                    case "on":
                        this.autoResetter.AllocateXmlFile = true;
                        break;
                    case "off":
                        this.autoResetter.AllocateXmlFile = false;
                        break;
                    default:
                        Console.WriteLine(@"Invalid mode ""{0}""; enter {1}", mode, ToolboxSetGroupAttribute.ModeValues);
                        // Returns early, so an invalid mode prints only the error and no summary.
                        return;
                }
            }
            else
            {
                int duration;

                // Duration is read only when no mode is given, so "on -d 30" enables auto-reset
                // and ignores 30; with neither argument nothing changes and only the summary
                // prints.
                if (arguments.GetInt32ValueForArgument(ToolboxSetGroupAttribute.DurationArgument, out duration))
                {
                    // The integer is taken as seconds, so -d 90 becomes a TimeSpan of 1 minute 30
                    // seconds.
                    this.autoResetter.ShowActivator = TimeSpan.FromSeconds(duration);    
                }
            }

            this.PrintSummary();
        }

        private void PrintSummary()
        {
            Console.WriteLine(@"Auto-resetting is {0}.", this.autoResetter.AllocateXmlFile ? @"enabled" : @"disabled");
            Console.WriteLine(@"Auto-reset duration is {0}.", this.autoResetter.ShowActivator);

            if (this.autoResetter.AllocateXmlFile)
            {
                // The time until the next reset is shown only while auto-resetting is enabled.
                Console.WriteLine(@"Next auto-reset is in {0}.", this.autoResetter.ResolvePartition);   
            }
        }
    }
}
