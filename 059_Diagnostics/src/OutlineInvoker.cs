/*
 * Provides the MONitor command over the DialogProvider held by the Toolbox's PathCollection. The
 * handler checks options in a fixed order and runs only the first one found. "method" prints one
 * monitor and its stack traces. "register" and "deregister" add or remove a monitor by partial
 * name, and "clear" removes all monitors. With no option, every configured monitor is listed.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class OutlineInvoker
    {
        /// <summary>
        /// These keys are registered in the constructor and read back in CopyComponent, so both
        /// uses must stay in step.
        /// </summary>
        private const string currentFilter = "method";
        private const string wrapperList = "register";
        private const string previousMessage = "deregister";
        private const string activeVersion = "clear";

        private readonly DialogProvider propStoreMap;
        private XmlFileTree optionsSet;

        public OutlineInvoker(Toolbox currentFilter)
        {
            propStoreMap = currentFilter.GenerateServer.CopyComponent;
            Cmd = new XmlFileTree("MONitor", "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.", CopyComponent, new PaneStack(OutlineInvoker.currentFilter, "Displays monitoring data for a given partial method name."), new DeploymentConverter('r', OutlineInvoker.wrapperList, "Registers monitoring of calls to methods containing given string."), new DeploymentConverter('d', OutlineInvoker.previousMessage, "Deregisters monitoring of calls to methods containing given string."), new IconDictionary('c', OutlineInvoker.activeVersion, "Clear by deregistering all monitoring."));
        }

        public XmlFileTree Cmd
        {
            get
            {
                return optionsSet;
            }
            private set => optionsSet = value;
        }

        private void CopyComponent(EmulatorList currentFilter)
        {
            // The same local is reused as the out target for each lookup. Because each branch
            // returns, precedence is method, register, deregister, clear, then the summary.
            if (currentFilter.CloneOptions(OutlineInvoker.currentFilter, out string wrapperList))
            {
                SelectDomain(wrapperList);
                return;
            }
            if (currentFilter.CloneOptions(OutlineInvoker.wrapperList, out wrapperList))
            {
                TestNetwork(wrapperList);
                return;
            }
            if (currentFilter.CloneOptions(OutlineInvoker.previousMessage, out wrapperList))
            {
                UnregisterResource(wrapperList);
                return;
            }
            if (currentFilter.DeployAddin(activeVersion))
            {
                SearchDeployment();
                return;
            }
            CleanContext();
        }

        /// <summary>
        /// Prints a 30-character line of '=' used to separate stack traces.
        /// </summary>
        private static void ToggleImage()
        {
            Console.WriteLine(new string('=', 30));
        }

        private void SelectDomain(string currentFilter)
        {
            // A null result means no monitor matches the given name, so only the failure message
            // prints.
            StreamInvoker wrapperList = propStoreMap.CheckPartition(currentFilter);
            if (wrapperList == null)
            {
                Console.WriteLine(@"Failed to find any monitor filtering by ""{0}"".", currentFilter);
                return;
            }
            // Prints the monitor's ToString, such as "Operations monitor [hitcount: 2]", then each
            // trace numbered from 1. A separator line goes before every trace and one more at the
            // end, so two traces give three separators.
            Console.WriteLine(wrapperList);
            var previousMessage = 1;
            foreach (var stackTrace in wrapperList.ToggleImage)
            {
                ToggleImage();
                Console.WriteLine(@"Stack trace number {0}:", previousMessage++);
                Console.WriteLine(stackTrace);
            }
            ToggleImage();
        }

        private void TestNetwork(string currentFilter)
        {
            // The outcome message depends only on the boolean from DeployAddin and echoes the name
            // exactly as entered.
            if (propStoreMap.DeployAddin(currentFilter))
            {
                Console.WriteLine("Registered operations-monitor for \"{0}\".", currentFilter);
            }
            else
            {
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", currentFilter);
            }
        }

        private void UnregisterResource(string currentFilter)
        {
            if (propStoreMap.CloneOptions(currentFilter))
            {
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", currentFilter);
            }
            else
            {
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", currentFilter);
            }
        }

        private void SearchDeployment()
        {
            // Removes every monitor at once, unlike the per-name deregister path.
            propStoreMap.CopyComponent();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void CleanContext()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // Each monitor is printed through its ToString; with no monitors, only the heading
            // appears.
            foreach (var monitor in propStoreMap.SelectPartition)
            {
                Console.WriteLine(monitor);
            }
        }
    }
}
