/*
 * Provides a console command named "MONitor" that manages the operation monitors held in the
 * profiler's OperationsTracker. HandleCommand performs exactly one action per invocation, chosen
 * by the first argument present in a fixed priority: method lookup, register, deregister, clear,
 * and otherwise a summary. Each helper calls a single member of the monitor set and reports the
 * outcome on the console. Monitors are keyed by partial method-name strings, and all actions share
 * the one set captured at construction.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class PluginEventArgsConditionSet
    {
        #region Readonly & Static Fields

        private const string MethodArgumentName = "method";
        private const string RegisterArgumentName = "register";
        private const string DeregisterArgumentName = "deregister";
        private const string ClearArgumentName = "clear";

        private readonly BookmarkSetConditionSet monitors;

        #endregion Readonly & Static Fields

        #region Constructors

        public PluginEventArgsConditionSet(DispatcherProfiler profiler)
        {
            // The monitor set is read once here, and every later command works on this same
            // instance.
            monitors = profiler.OperationsTracker.InsertBuilder;

            this.Cmd = new Cmd("MONitor", "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                HandleCommand,
                new OptionalArgument(MethodArgumentName, "Displays monitoring data for a given partial method name."),
                new SwitchValueArgument('r', RegisterArgumentName, "Registers monitoring of calls to methods containing given string."),
                new SwitchValueArgument('d', DeregisterArgumentName, "Deregisters monitoring of calls to methods containing given string."),
                new SwitchArgument('c', ClearArgumentName, "Clear by deregistering all monitoring."));
        }

        #endregion Constructors

        #region Properties

        public Cmd Cmd { get; private set; }

        #endregion Properties

        #region Command Handlers

        private void HandleCommand(UserArgumentValues args)
        {
            string value;
            // Arguments are tested in priority order and only the first match runs. For example,
            // "-r Foo -c" registers Foo and ignores the clear switch.
            if (args.GetValueForArgument(MethodArgumentName, out value))
                this.ShowMonitor(value);
            else if (args.GetValueForArgument(RegisterArgumentName, out value))
                this.RegisterMonitor(value);
            else if (args.GetValueForArgument(DeregisterArgumentName, out value))
                this.DeregisterMonitor(value);
            else if (args.ArgumentIsPresent(ClearArgumentName))
                this.ClearMonitors();
            else
                this.ShowSummary();
        }

        #endregion Command Handlers

        #region Functions

        /// <summary>
        /// Prints a rule of 30 '=' characters between stack traces.
        /// </summary>
        private static void PrintSeparator() { Console.WriteLine(new string('=', 30)); }

        private void ShowMonitor(string methodName)
        {
            // A null result means no monitor matched the given partial name, which is reported
            // instead of printing an empty monitor.
            var monitor = this.monitors.AttachDialog(methodName);
            if (monitor == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", methodName);
                return;
            }

            // Prints the monitor's own text first, then each recorded stack trace numbered from 1,
            // with a separator before each trace and one after the last.
            Console.WriteLine(monitor);
            var number = 1;
            foreach (var stackTrace in monitor.InsertBuilder)
            {
                PluginEventArgsConditionSet.PrintSeparator();
                Console.WriteLine("Stack trace number {0}:", number++);
                Console.WriteLine(stackTrace);
            }
            PluginEventArgsConditionSet.PrintSeparator();
        }

        private void RegisterMonitor(string methodName)
        {
            // DeployCommand returns whether registration succeeded, and the handler only reports
            // that result.
            if (this.monitors.DeployCommand(methodName))
                Console.WriteLine("Registered operations-monitor for \"{0}\".", methodName);
            else
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", methodName);
        }

        private void DeregisterMonitor(string methodName)
        {
            // OpenIcon returns whether a matching monitor was deregistered, and the handler only
            // reports that result.
            if (this.monitors.OpenIcon(methodName))
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", methodName);
            else
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", methodName);
        }

        private void ClearMonitors()
        {
            this.monitors.GenerateToolbar();
            // The confirmation is printed unconditionally because GenerateToolbar returns no
            // result to check.
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void ShowSummary()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // With no monitors configured, only the heading line is printed.
            foreach (var monitor in this.monitors.DeleteStore)
                Console.WriteLine(monitor);
        }

        #endregion Functions
    }
}
