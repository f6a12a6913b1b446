/*
 * Provides the CALLS command, which prints call counts for a method matched by a partial name. The
 * constructor builds the XmlFileTree with DeployAddin as its handler. DeployAddin checks
 * HasRunSinceReset, reads the "method" and "verbose" options and passes them to CloneOptions.
 * CloneOptions asks the Toolbox's JoinControl for per-timestamp counts and prints them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ActionStack
    {
        /// <summary>
        /// These option keys are registered in the constructor and read back in DeployAddin, so
        /// both uses must keep the same strings.
        /// </summary>
        private const string currentFilter = "method";
        private const string wrapperList = "verbose";

        private readonly Toolbox previousMessage;
        private XmlFileTree activeVersion;

        public ActionStack(Toolbox currentFilter)
        {
            previousMessage = currentFilter;
            // The constructor parameter shadows the constant of the same name, so the constant is
            // qualified with the class name here and in DeployAddin.
            Cmd = new XmlFileTree("CALLS", "Prints call count statistics for the first method whose name contains the provided string.", DeployAddin, new OptionsLoader(ActionStack.currentFilter, "Full or partial name of the method whose call count statistics are to be displayed."), new IconDictionary('v', wrapperList, "Show verbose output (all method calls and timestamps)."));
        }

        public XmlFileTree Cmd
        {
            get
            {
                return activeVersion;
            }
            private set => activeVersion = value;
        }

        private void DeployAddin(EmulatorList currentFilter)
        {
            if (!previousMessage.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }
            currentFilter.CloneOptions(ActionStack.currentFilter, out string method);
            bool verbose = currentFilter.DeployAddin(ActionStack.wrapperList);
            CloneOptions(method, verbose);
        }

        private void CloneOptions(string currentFilter, bool wrapperList)
        {
            Dictionary<DateTime, uint> callCounts = previousMessage.JoinControl.DisposeVector(currentFilter, out string listingOfPartial);
            // An empty matched name means no method was found, and the counts dictionary is not
            // used in that case.
            if (listingOfPartial == string.Empty)
            {
                Console.WriteLine(@"Failed to find any method containing ""{0}"".", currentFilter);
                return;
            }
            Console.WriteLine("Call counts since profiling started at {0}:", previousMessage.LastStartTime);
            Console.WriteLine("Method name: {0}", listingOfPartial);
            // Counts are widened to long before summing, because Enumerable.Sum has no uint
            // overload; for example, counts 3, 0 and 5 give a total of 8.
            Console.WriteLine("Total calls: {0}", callCounts.Sum(callCount => (long)callCount.Value));
            
            if (!wrapperList)
            {
                return;
            }
            // Zero-count entries are skipped, and entries print in dictionary order with only the
            // time-of-day part of each key; with counts 3, 0 and 5, only two lines appear.
            foreach (var keyValuePair in callCounts.Where(callCount => callCount.Value != 0))
            {
                Console.WriteLine("{0}: {1}", keyValuePair.Key.TimeOfDay, keyValuePair.Value);
            }
        }
    }
}
