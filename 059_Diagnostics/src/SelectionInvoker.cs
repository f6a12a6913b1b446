/*
 * Builds the MONitor console sub-command over the VectorProvider that holds the processor's
 * operations monitors. Execute performs at most one action per call, checked in order: show one
 * monitor, register, deregister, clear all, or, when none of these arguments is present, print
 * every monitor. Each action calls into the VectorProvider and reports its result on the console.
 */
using PRIRORA.CmdInterp;
using System;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Encapsulates the command for monitoring operations made on the main dispatcher thread.
    /// </summary>
    internal sealed class SelectionInvoker
    {
        private const string MethodArgument = "method";
        private const string RegisterArgument = "register";
        private const string DeregisterArgument = "deregister";
        private const string ClearArgument = "clear";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="processor">Operations processor to access monitor state of.</param>
        public SelectionInvoker(TeltanexLoader processor) 
        {
            // The monitor collection is fetched once here, so later commands all act on this same
            // VectorProvider.
            this.monitors = processor.DisposeMemory.HideActivity;
            this.Cmd = new ProjectHelper(
                "MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                this.Execute,
                new TextFileInvoker(SelectionInvoker.MethodArgument, "Displays monitoring data for a given partial method name."),
                new ActionResolver('r', RegisterArgument, "Registers monitoring of calls to methods containing given string."),
                new ActionResolver('d', DeregisterArgument, "Deregisters monitoring of calls to methods containing given string."),
                new VectorFactory('c', ClearArgument, "Clear by deregistering all monitoring."));
        }

        /// <summary>
        /// Gets the monitoring sub-command.
        /// </summary>
        public ProjectHelper Cmd
        {
            get
            {
                return this.command;
            }

            private set
            {
                this.command = value;
            }
        }

        #region Private
        private void Execute(StreamStack arguments)
        {
            string filter;

            // Because each branch returns, only the first argument found is acted on, e.g. passing
            // both register and deregister only registers.
            if (arguments.DetachPane(SelectionInvoker.MethodArgument, out filter))
            {
                this.PrintMonitor(filter);
                return;
            }

            if (arguments.DetachPane(RegisterArgument, out filter))
            {
                this.Register(filter);
                return;
            }

            if (arguments.DetachPane(DeregisterArgument, out filter))
            {
                this.Deregister(filter);
                return;
            }

            if (arguments.HideActivity(ClearArgument))
            {
                this.ClearAll();
                return;
            }

            this.PrintSummary();
        }

        private static void PrintSeparator()
        {
            Console.WriteLine(new string('=', 30));
        }

        private void PrintMonitor(string filter)
        {
            // RegisterPath looks up a monitor by the partial name and yields null when none
            // matches, which is reported rather than printed.
            IconFactory operationsMonitorToPrint = this.monitors.RegisterPath(filter);

            if (operationsMonitorToPrint == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", filter);
                return;
            }

            Console.WriteLine(operationsMonitorToPrint);
            int stackTraceNumber = 1;
            // Each stored StackTrace is printed under a 30-character '=' line and numbered from 1,
            // with one more line after the last trace.
            foreach (StackTrace stackTrace in operationsMonitorToPrint.HideActivity)
            {
                PrintSeparator();
                Console.WriteLine("Stack trace number {0}:", stackTraceNumber++);
                Console.WriteLine(stackTrace);
            }

            PrintSeparator();
        }

        private void Register(string filter)
        {
            // The console message reflects OrderStore's boolean result; the same holds for
            // SearchMenuItem in Deregister below.
            if (this.monitors.OrderStore(filter)) Console.WriteLine("Registered operations-monitor for \"{0}\".", filter);
            else Console.WriteLine("Failed to register operations-monitor for \"{0}\".", filter);
        }

        private void Deregister(string filter)
        {
            if (monitors.SearchMenuItem(filter)) Console.WriteLine("Deregistered operations-monitor for \"{0}\".", filter);
            else Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", filter);
        }

        private void ClearAll()
        {
            this.monitors.HideActivity();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void PrintSummary()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // Each monitor is printed with its own ToString, and an empty collection prints only
            // the heading line.
            foreach (IconFactory operationsMonitor in this.monitors.JoinEmulator) Console.WriteLine(operationsMonitor);
        }

        private readonly VectorProvider monitors;
        private ProjectHelper command;
        #endregion
    }
}
