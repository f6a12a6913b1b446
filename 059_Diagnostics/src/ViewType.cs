/*
 * Builds the MONitor command, which manages the call monitors held by the DirectoryLoader reached
 * through a SymbolConverter. Each call to Execute does one thing: show one monitor with its
 * recorded stack traces, register or deregister a monitor for a partial method name, clear all
 * monitors, or, with no options, list every monitor. The DirectoryLoader returns a bool for each
 * register or deregister, and that result picks the message printed.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Configures monitoring of method calls made by dispatcher operations (helps identify user-code). Useful for finding out if given method is called, assuming it is at least at the top of the call stack (i.e. not called by a method for which monitoring has not been set up to begin with).
    /// </summary>
    internal sealed class ViewType
    {
        private const string MethodOption = "method";
        private const string RegisterOption = "register";
        private const string DeregisterOption = "deregister";
        private const string ClearOption = "clear";
        private readonly DirectoryLoader monitors;
        private OptionsSet cmd;

        public ViewType(SymbolConverter invoking)
        {
            // Only the monitor collection is kept; the SymbolConverter itself is not stored.
            monitors = invoking.EnableTextFile.CleanForm;
            Cmd = new OptionsSet("MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                Execute,
                new ServerService(MethodOption,
                    "Displays monitoring data for a given partial method name."),
                new ActionAttribute('r', RegisterOption, "Registers monitoring of calls to methods containing given string."),
                new ActionAttribute('d', DeregisterOption, "Deregisters monitoring of calls to methods containing given string."),
                new DriveTree('c', ClearOption, "Clear by deregistering all monitoring."));
        }

        public OptionsSet Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void Execute(CommandTree tree)
        {
            string methodName;
            // Options are tested in this order and only the first one present is acted on. So
            // giving both method and register only shows the monitor.
            if (tree.UncheckDomain(MethodOption, out methodName))
            {
                ShowMonitor(methodName);
            }
            else if (tree.UncheckDomain(RegisterOption, out methodName))
            {
                Register(methodName);
            }
            else if (tree.UncheckDomain(DeregisterOption, out methodName))
            {
                Deregister(methodName);
            }
            else if (tree.CleanForm(ClearOption))
            {
                ClearAll();
            }
            else
            {
                PrintConfiguration();
            }
        }

        private static void PrintSeparator()
        {
            Console.WriteLine(new string('=', 30));
        }

        private void ShowMonitor(string method)
        {
            var monitor =
                monitors.
                    NavigateWindow(
                        method);
            // NavigateWindow yields null when no monitor matches the partial name.
            if (monitor == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", method);
            }
            else
            {
                // The monitor is printed through its ToString. Then each stack trace is numbered
                // from 1, with a line of 30 '=' signs before each and one closing line after the
                // last.
                Console.WriteLine(monitor);
                int stackTraceCount = 1;
                foreach (StackTrace stackTrace in monitor.CleanForm)
                {
                    PrintSeparator();
                    Console.WriteLine("Stack trace number {0}:", stackTraceCount++);
                    Console.WriteLine(stackTrace);
                }
                PrintSeparator();
            }
        }

        private void Register(string callee)
        {
            // ReplaceControl's bool result only chooses the message; nothing else happens on
            // failure.
            if (monitors.ReplaceControl(callee))
            {
                Console.WriteLine("Registered operations-monitor for \"{0}\".", callee);
            }
            else
            {
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", callee);
            }
        }

        private void Deregister(string callee)
        {
            // AllocateEmulator's bool result chooses between the success and failure messages in
            // the same way.
            if (monitors.AllocateEmulator(callee))
            {
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", callee);
            }
            else
            {
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", callee);
            }
        }

        private void ClearAll()
        {
            // The success message is printed in every case, because CleanForm returns no result to
            // check.
            monitors.CleanForm();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void PrintConfiguration()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // Each monitor is printed with its own ToString; with none registered, only the header
            // line appears.
            foreach (MethodLoader monitor in monitors.PublishAssembly)
            {
                Console.WriteLine(monitor);
            }
        }
    }
}
