/*
 * Implements the AUTOreset command, which switches the profiler's auto-resetter on or off and sets
 * the interval between resets. A mode argument takes precedence; when one is given, any duration
 * argument is ignored. After a valid change, or with no arguments at all, the current settings are
 * printed; an invalid mode prints an error and skips the summary.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class RegistryDictionary
    {
        private const string ModeArg = "mode";
        private const string ModeValues = "\"on\" or \"off\"";
        private const string DurationArg = "duration";
        private readonly SelectionConverter _autoResetter;
        private DeploymentSerializer _cmd;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryDictionary"/> class.
        /// </summary>
        public RegistryDictionary(SelectionConverter autoResetter)
        {
            _autoResetter = autoResetter;

            Cmd = new DeploymentSerializer("AUTOreset", "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                Execute,
                new DomainSerializer(ModeArg, "Set the profiler reset mode to {0}.", ModeValues),
                new PartitionScope('d', DurationArg, "Set the duration (in seconds) between auto-resets."));
        }

        /// <summary>
        /// Auto-reset configuration command.
        /// </summary>
        public DeploymentSerializer Cmd
        {
            get { return _cmd; }
            private set { _cmd = value; }
        }

        private void Execute(ProjectConverter args)
        {
            string modeString;
            if (args.CloseDirectory(ModeArg, out modeString))
            {
                // Lowering the case makes "ON", "On" and "on" all accepted.
                switch (modeString.ToLower())
                {
                    case "on":
                        _autoResetter.FormatFile = true;
                        break;
                    case "off":
                        _autoResetter.FormatFile = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", modeString, ModeValues);
                        return;
                }
            }
            else
            {
                int duration;
                if (args.ExitMethod(DurationArg, out duration))
                {
                    // The number is read as seconds, so 90 becomes 00:01:30.
                    _autoResetter.ExitMethod = TimeSpan.FromSeconds(duration);
                }
            }

            PrintSummary();
        }

        private void PrintSummary()
        {
            Console.WriteLine("Auto-resetting is {0}.", _autoResetter.FormatFile ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", _autoResetter.ExitMethod);
            // The time until the next reset is shown only while auto-resetting is enabled.
            if (_autoResetter.FormatFile)
            {
                Console.WriteLine("Next auto-reset is in {0}.", _autoResetter.SortForm);
            }
        }
    }
}
