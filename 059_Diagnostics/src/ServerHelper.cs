/*
 * Implements the MONitor command, which manages call monitors held by the profiler's operations
 * tracker. Execute acts only on the first option present, in the order method, register,
 * deregister, clear, and prints a summary of all monitors when none is given. Each handler calls
 * one IconLayout method and reports the outcome on the console.
 */
using System;
using System.Diagnostics;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ServerHelper
    {
        private const string MethodOption = "method";

        private const string RegisterOption = "register";

        private const string DeregisterOption = "deregister";

        private const string ClearOption = "clear";

        /// <summary>
        /// Read once in the constructor from OperationsTracker.ViewAction; every handler works on
        /// this stored value.
        /// </summary>
        private readonly IconLayout monitors;

        private DeploymentSerializer cmd;

        public ServerHelper(AssemblyQueue profiler)
        {
            monitors = profiler.OperationsTracker.ViewAction;

            Cmd = new DeploymentSerializer(
                "MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                Execute,
                new DomainSerializer(MethodOption, "Displays monitoring data for a given partial method name."),
                new PartitionScope('r', RegisterOption, "Registers monitoring of calls to methods containing given string."),
                new PartitionScope('d', DeregisterOption, "Deregisters monitoring of calls to methods containing given string."),
                new AssemblyProvider('c', ClearOption, "Clear by deregistering all monitoring."));
        }

        public DeploymentSerializer Cmd
        {
            get => cmd;

            private set => cmd = value;
        }

        private void Execute(ProjectConverter args)
        {
            // Later options are ignored once one matches, so passing both method and register only
            // shows the monitor.
            if (args.CloseDirectory(MethodOption, out string method))
            {
                ShowMonitor(method);
                return;
            }

            if (args.CloseDirectory(RegisterOption, out method))
            {
                Register(method);
                return;
            }

            if (args.CloseDirectory(DeregisterOption, out method))
            {
                Deregister(method);
                return;
            }

            if (args.ClearComponent(ClearOption))
            {
                ClearAll();
                return;
            }

            ShowSummary();
        }

        private static void WriteSeparator() => Console.WriteLine(new string('=', 30));

        private void ShowMonitor(string method)
        {
            // A null result means no monitor matched method, and only a failure line is printed.
            MemoryInvoker monitor = monitors.ExitContext(method);
            if (monitor == null)
            {
                Console.WriteLine(
                    "Failed to find any monitor filtering by \"{0}\".",
                    method);
                return;
            }

            Console.WriteLine(monitor);

            // Each recorded trace gets a separator and a 1-based number, and the final separator
            // closes the list, so an empty trace list prints a single line of 30 equals signs.
            int number = 1;
            foreach (StackTrace trace in monitor.FormatFile)
            {
                WriteSeparator();
                Console.WriteLine("Stack trace number {0}:", number++);
                Console.WriteLine(trace);
            }

            WriteSeparator();
        }

        private void Register(string method)
        {
            // The bool result of ClearComponent only selects between the success and failure
            // messages.
            if (monitors.ClearComponent(method))
            {
                Console.WriteLine(
                    "Registered operations-monitor for \"{0}\".",
                    method);
                return;
            }

            Console.WriteLine(
                "Failed to register operations-monitor for \"{0}\".",
                method);
        }

        private void Deregister(string method)
        {
            if (monitors.CloseDirectory(method))
            {
                Console.WriteLine(
                    "Deregistered operations-monitor for \"{0}\".",
                    method);
                return;
            }

            Console.WriteLine(
                "Failed to deregister operations-monitor for \"{0}\".",
                method);
        }

        private void ClearAll()
        {
            // No result is checked; the confirmation prints whenever ViewAction returns without
            // throwing.
            monitors.ViewAction();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void ShowSummary()
        {
            // The header is printed even when SaveStore is empty, so an empty configuration shows
            // just this line.
            Console.WriteLine("Operations-monitoring is configured as follows:");
            foreach (MemoryInvoker monitor in monitors.SaveStore)
            {
                Console.WriteLine(monitor);
            }
        }
    }
}
