/*
 * Provides the AUTOreset command, which configures a ProcessInvoker. The values "on" and "off" set
 * its ToggleImage flag, and a duration in seconds sets its SelectDomain interval. After a change,
 * or when no option is given, CopyComponent prints the enabled state and the duration, plus
 * TestNetwork as the time to the next reset when enabled.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class CommandLoader
    {
        private const string currentFilter= "mode";
        /// <summary>
        /// This text is inserted into the help and error messages to list the accepted values; it
        /// is not used for matching.
        /// </summary>
        private const string wrapperList = "\"on\" or \"off\"";
        private const string previousMessage = "duration";

        private readonly ProcessInvoker activeVersion;
        private XmlFileTree propStoreMap;

        public CommandLoader(ProcessInvoker currentFilter)
        {
            activeVersion = currentFilter;
            Cmd = new XmlFileTree("AUTOreset", "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.", CloneOptions, new PaneStack(CommandLoader.currentFilter, "Set the profiler reset mode to {0}.", wrapperList), new DeploymentConverter('d', previousMessage, "Set the duration (in seconds) between auto-resets."));
        }

        public XmlFileTree Cmd
        {
            get
            {
                return propStoreMap;
            }
            private set => propStoreMap = value;
        }

        private void CloneOptions(EmulatorList currentFilter)
        {
            // A mode value takes precedence, so when both mode and duration are given only the
            // mode is applied.
            if (currentFilter.CloneOptions(CommandLoader.currentFilter, out string wrapperList))
            {
                // Matching is case-insensitive through ToLower, so "ON" works. Any other value
                // prints an error and returns without printing the summary.
                switch (wrapperList.ToLower())
                {
                    case "on":
                        activeVersion.ToggleImage = true;
                        break;
                    case "off":
                        activeVersion.ToggleImage = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", wrapperList, CommandLoader.wrapperList);
                        return;
                }
            }
            else
            {
                // When neither option is present nothing changes and only the summary prints. The
                // duration is not range-checked; for example, 90 becomes 00:01:30.
                if (currentFilter.SelectDomain(CommandLoader.previousMessage, out int seconds))
                {
                    activeVersion.SelectDomain = TimeSpan.FromSeconds(seconds);
                }
            }
            CopyComponent();
        }

        private void CopyComponent()
        {
            Console.WriteLine("Auto-resetting is {0}.", activeVersion.ToggleImage ? "enabled" : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.", activeVersion.SelectDomain);
            if (activeVersion.ToggleImage)
            {
                Console.WriteLine("Next auto-reset is in {0}.", activeVersion.TestNetwork);
            }
        }
    }
}
