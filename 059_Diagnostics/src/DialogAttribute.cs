/*
 * Provides the LAGgy command over the Toolbox's PathCollection, which keeps timers whose
 * completion time exceeded a millisecond threshold. The handler runs exactly one action. "clear"
 * empties the records, and "threshold" sets the limit. Otherwise the records are listed,
 * optionally filtered by partial method name, and grouped first by priority and then by method.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class DialogAttribute
    {
        /// <summary>
        /// This is the command name passed to XmlFileTree. The other three constants are option
        /// keys that must match between registration and the lookups in ToggleImage.
        /// </summary>
        private const string currentFilter = "LAGgy";
        private const string wrapperList = "filter";
        private const string previousMessage = "clear";
        private const string activeVersion = "threshold";

        private readonly PathCollection propStoreMap;
        private readonly XmlFileTree optionsSet;

        public DialogAttribute(Toolbox currentFilter)
        {
            // The PathCollection is captured once, so clearing, threshold changes and listing all
            // act on this same instance.
            propStoreMap = currentFilter.GenerateServer;
            optionsSet = new XmlFileTree(DialogAttribute.currentFilter,
                "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.", ToggleImage, new PaneStack(DialogAttribute.wrapperList, "Filter by partial method name."), new IconDictionary('c', DialogAttribute.previousMessage, "Clears the record of methods."), new DeploymentConverter('t', DialogAttribute.activeVersion, "Set the threshold in ms above which a method posting-to-completion time is considered laggy."));
        }

        public XmlFileTree CopyComponent => optionsSet;

        private void ToggleImage(EmulatorList currentFilter)
        {
            // The order of these checks sets precedence: clear beats threshold, and threshold
            // beats listing, so when options are combined only the first one present runs.
            if (currentFilter.DeployAddin(DialogAttribute.previousMessage))
            {
                SelectDomain();
                return;
            }
            if (currentFilter.SelectDomain(DialogAttribute.activeVersion, out int threshold))
            {
                TestNetwork(threshold);
                return;
            }
            bool hasFilter = currentFilter.CloneOptions(DialogAttribute.wrapperList, out string filter);
            // A missing filter becomes null, which UnregisterResource and SearchDeployment treat
            // as "no filter" rather than as an empty-string filter.
            UnregisterResource(hasFilter ? filter : null);
        }

        private void SelectDomain()
        {
            propStoreMap.UnregisterNode();
            Console.WriteLine("Cleared all records of laggy operations.");
        }

        private void TestNetwork(int currentFilter)
        {
            // Zero and negative values are rejected before the cast to uint, which would otherwise
            // turn a negative input into a very large threshold.
            if (currentFilter <= 0)
            {
                Console.WriteLine("Invalid threshold; must be greater than or equal to 1ms.");
                return;
            }

            var value = (uint) currentFilter;
            propStoreMap.LaggyCompletionTimeThresholdMilliseconds = value;
            // The value is read back from the property and compared with the requested one, and
            // any mismatch is reported with the value actually held.
            uint wrapperList = propStoreMap.LaggyCompletionTimeThresholdMilliseconds;
            if (wrapperList == value)
            {
                Console.WriteLine("Set threshold to {0}ms.", value);
            }
            else
            {
                Console.WriteLine("Failed to set threshold to {0}ms (achieved {1}ms).", value, wrapperList);
            }
        }
        
        private void UnregisterResource(string currentFilter)
        {
            Console.WriteLine("Laggy operation completion time threshold: {0}ms.",
                propStoreMap.LaggyCompletionTimeThresholdMilliseconds);
            // ToggleImage returns a copy taken under the list's lock, so filtering and grouping
            // here hold no lock and do not see records added later.
            var timers = propStoreMap.ToggleImage;
            if (currentFilter != null)
            {
                // The filter is a case-sensitive substring match against each timer's
                // UnregisterNode method name.
                timers = timers.Where(timer => timer.UnregisterNode.Contains(currentFilter)).ToArray();
            }
            int instancesCount = timers.Length;
            if (instancesCount == 0)
            {
                SearchDeployment(currentFilter);
                return;
            }
            Console.WriteLine(@"Total laggy operations: {0}.", instancesCount);
            // Priority groups print in descending key order. Within each group, methods are
            // ordered by their largest ToggleReference. For example, method A with times 25 and 40
            // prints before method B with 30, and A shows "[count: 2][completion time: 25 to
            // 40ms]".
            foreach (var groups in timers.GroupBy(timer => timer.PriorityAtExecution).OrderByDescending(priorityGroup => priorityGroup.Key))
            {
                Console.WriteLine();
                Console.WriteLine("Operations completed at priority \"{0}\"", groups.Key);
                foreach (var group in groups.GroupBy(timer => timer.UnregisterNode).OrderByDescending(methodGroup => methodGroup.Max(timer => timer.ToggleReference)))
                {
                    Console.WriteLine(@" {0} {1}", group.Key, CleanContext(group));
                }
            }
        }

        private void SearchDeployment(string currentFilter)
        {
            string output = "No laggy operations";
            if (currentFilter != null)
            {
                output += string.Format(" targeting method containing \"{0}\"", currentFilter);
            }
            Console.WriteLine(@"{0} recorded.", output);
        }

        /// <summary>
        /// Builds the count-and-time suffix for one method group: a single value for one record, or
        /// a minimum-to-maximum range otherwise. GroupBy only yields non-empty groups, so Min and
        /// Max never run on an empty array.
        /// </summary>
        private static string CleanContext(System.Collections.Generic.IEnumerable<BuilderSettings> currentFilter)
        {
            var instances = currentFilter.ToArray();
            int instancesCount = instances.Length;
            string context;
            if (instancesCount == 1)
            {
                context = string.Format(@"{0}ms", instances[0].ToggleReference);
            }
            else
            {
                long minimum = instances.Min(instance => instance.ToggleReference);
                long maximum = instances.Max(instance => instance.ToggleReference);
                context = string.Format(@"{0} to {1}ms", minimum, maximum);
            }
            return string.Format("[count: {0}][completion time: {1}]", instancesCount, context);
        }
    }
}
