/*
 * Implements the AUTOreset console command, which turns automatic resetting of dispatcher
 * profiling on or off, sets the interval between resets and prints the current settings. The
 * handler BuildQueue changes the TeltanexSite passed to the constructor and then prints
 * ChangeToolbox's summary, except when the mode is invalid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class PathStream
    {
        private const string currentData = "mode";
        private const string lockEnabled = "\"on\" or \"off\"";
        private const string lastOptions = "duration";
        // Singleton
        private readonly TeltanexSite lastWrapper;
        private PartitionTree windowHeader;

        public PathStream(TeltanexSite currentData)
        {
            lastWrapper = currentData;
            Cmd = new PartitionTree("AUTOreset", "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.", BuildQueue, new DriveList(PathStream.currentData, "Set the profiler reset mode to {0}.", lockEnabled), new StubTable('d', lastOptions, "Set the duration (in seconds) between auto-resets."));
        }

        public PartitionTree Cmd { get { return windowHeader; } private set { windowHeader = value; } }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Development tool, not intended for production use.")]
        private void BuildQueue(StubLoader currentData)
        {
            string mode;
            // A mode argument takes precedence over the duration option. When a mode is present
            // the duration is not read at all, so "on -d 30" only enables resetting.
            if (currentData.BuildQueue(PathStream.currentData, out mode))
            {
                // Mode matching ignores case, so "ON" and "Off" are accepted. Any other text
                // prints the error and returns without the summary.
                switch (mode.ToLower())
                {
                    case "on":
                        lastWrapper.ToggleDrive = true;
                        break;
                    case "off":
                        lastWrapper.ToggleDrive = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, lockEnabled);
                        return;
                }
            }
            else
            {
                int duration;
                if (currentData.OpenProject(lastOptions, out duration))
                {
                    // The duration is read in whole seconds, so 90 becomes a TimeSpan of 00:01:30.
                    lastWrapper.OpenProject = TimeSpan.FromSeconds(duration);
                }
            }

            ChangeToolbox();
        }

        private void ChangeToolbox()
        {
            Console.WriteLine("Auto-resetting is {0}.", lastWrapper.ToggleDrive ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", lastWrapper.OpenProject);
            // The time until the next reset is shown only while auto-resetting is enabled.
            if (lastWrapper.ToggleDrive)
            {
                Console.WriteLine("Next auto-reset is in {0}.", lastWrapper.AddConnection);
            }
        }
    }
}
