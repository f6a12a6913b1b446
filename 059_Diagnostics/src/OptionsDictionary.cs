/*
 * Provides the console command that manages the operation monitors held by the tracker's DiskSite.
 * It can register or deregister monitors by method-name substring, clear them all, show one
 * monitor's stack traces, or list every monitor. Execute reads the options in a fixed order and
 * runs only the first one present, falling back to the summary. Registered monitors capture stack
 * traces as the tracker sees new operations, and ShowMonitor prints what one of them has
 * collected.
 */
using System;
using System.Diagnostics;

using PRIRORA.CmdInterp;

using PRIRORA.Diagnostics;

namespace PRIRORA.Diagnostics
{
    internal sealed class OptionsDictionary
    {
        private const String MethodCommand = "method";
        private const String RegisterCommand = "register";
        private const String DeregisterCommand = "deregister";
        private const String ClearSubCommand = "clear";

        /// <summary>
        /// This is the same DiskSite the tracker notifies for each operation, so changes made here
        /// take effect from the next operation it sees.
        /// </summary>
        private readonly DiskSite _monitors;

        private AspectResolver _cmd;

        public OptionsDictionary(GroupList profiler)
        {
            _monitors = profiler.OperationsTracker.PublishDialog;
            Cmd = new AspectResolver(
                "MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                Execute,
                new Activity(MethodCommand, "Displays monitoring data for a given partial method name."),
                new ConditionAttribute('r', RegisterCommand, "Registers monitoring of calls to methods containing given string."),
                new ConditionAttribute('d', DeregisterCommand, "Deregisters monitoring of calls to methods containing given string."),
                new OptionsInvoker('c', ClearSubCommand, "Clear by deregistering all monitoring.")
                );
        }

        public AspectResolver Cmd
        {
            get { return _cmd; }
            private set { _cmd = value; }
        }

        /// <summary>
        /// Precedence is method, then register, deregister and clear, and finally the summary. For
        /// example, giving both -r Foo and -d Bar only registers "Foo".
        /// </summary>
        private void Execute(ActivityContext context)
        {
            String commandArg;
            if (context.PublishTreeNode(MethodCommand, out commandArg))
            {
                ShowMonitor(commandArg);
            }
            else if (context.PublishTreeNode(RegisterCommand, out commandArg))
            {
                Register(commandArg);
            }
            else if (context.PublishTreeNode(DeregisterCommand, out commandArg))
            {
                Deregister(commandArg);
            }
            else if (context.CloneLine(ClearSubCommand))
            {
                ClearAll();
            }
            else
            {
                PrintSummary();
            }
        }

        private static void PrintSeparator()
        {
            Console.WriteLine(new String('=', 30));
        }

        private void ShowMonitor(String methodNameFilter)
        {
            // Picks the first monitor whose filter contains the argument, so a short argument
            // shared by several monitors selects whichever comes first.
            var monitor = _monitors.EnableToolbar(methodNameFilter);
            if (monitor == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", methodNameFilter);
                return;
            }

            // Printing the monitor uses its ToString, which shows its hit count.
            Console.WriteLine(monitor);
            var number = 1;
            // BuildSymbol returns a copy, so traces recorded while this loop prints do not disturb
            // it.
            foreach (var trace in monitor.BuildSymbol)
            {
                PrintSeparator();
                // Trace numbers start at 1. Each trace is preceded by a line of 30 '=' characters,
                // and one more line closes the list.
                Console.WriteLine("Stack trace number {0}:", number++);
                Console.WriteLine(trace);
            }

            PrintSeparator();
        }

        private void Register(String methodNameFilter)
        {
            // Fails when an equal monitor is already registered.
            if (_monitors.CloneLine(methodNameFilter))
            {
                Console.WriteLine("Registered operations-monitor for \"{0}\".", methodNameFilter);
            }
            else
            {
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", methodNameFilter);
            }
        }

        private void Deregister(String methodNameFilter)
        {
            // Succeeds if at least one monitor's filter contains the argument, and every such
            // monitor is removed.
            if (_monitors.PublishTreeNode(methodNameFilter))
            {
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", methodNameFilter);
            }
            else
            {
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", methodNameFilter);
            }
        }

        private void ClearAll()
        {
            _monitors.PublishDialog();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void PrintSummary()
        {
            // The header is printed even when no monitors exist, leaving nothing under it.
            Console.WriteLine("Operations-monitoring is configured as follows:");
            foreach (var monitor in _monitors.UncheckSymbol)
            {
                Console.WriteLine(monitor);
            }
        }
    }
}
