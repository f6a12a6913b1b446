/*
 * Provides the MONitor console command, which manages monitors on the PluginTree reached through
 * the EmulatorManager for calls made by dispatcher-queue operations. The handler acts on one
 * option per call, in the order method, register, deregister, clear, and lists every monitor when
 * none is given. Register and deregister choose their message from the boolean each tree call
 * returns. Showing a method prints its monitor entry followed by its numbered stack traces.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ResourceProvider
    {
        private const string ArgMethod = "method";
        private const string ArgRegister = "register";
        private const string ArgDeregister = "deregister";
        private const string ArgClear = "clear";

        private readonly PluginTree tree;

        public ResourceProvider(EmulatorManager ldt)
        {
            // The tree is captured once here, so every later command works on the same instance.
            tree = ldt.QuoteDisk.LoadControl;
            const string Name = "MONitor";
            const string Desc = "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.";
            StoreSet Handler = PerformInspectAction;
            Cmd = new TeltanexScope(
                    Name, Desc, Handler,
                    new PathHelper(ArgMethod, "Displays monitoring data for a given partial method name."),
                    new DockingPaneEventArgs('r', ArgRegister, "Registers monitoring of calls to methods containing given string."),
                    new DockingPaneEventArgs('d', ArgDeregister, "Deregisters monitoring of calls to methods containing given string."),
                    new SelectionConverter('c', ArgClear, "Clear by deregistering all monitoring.")
                );
        }

        public TeltanexScope Cmd { get; private set; }

        private void PerformInspectAction(IconDesigner cmdArgs)
        {
            string arg;
            // The same local receives each option value in turn; because each branch returns, only
            // the first option found is handled.
            if (cmdArgs.QuoteOptions(ArgMethod, out arg)) {
                DisplaySnapshot(arg);
                return;
            }

            if (cmdArgs.QuoteOptions(ArgRegister, out arg)) {
                RegisterMonitoring(arg);
                return;
            }

            if (cmdArgs.QuoteOptions(ArgDeregister, out arg)) {
                DeregisterMonitoring(arg);
                return;
            }

            if (cmdArgs.LoadControl(ArgClear)) {
                ClearAllMonitoring();
                return;
            }

            ListMonitoring();
        }

        private static void PrintSeparator()
        {
            Console.WriteLine(new string('=', 30));
        }

        private void DisplaySnapshot(string method)
        {
            var entries = tree.JoinAspect(method);
            // A null result means no monitor matched the partial name, so nothing else is printed.
            if (entries == null) {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", method);
                return;
            }

            // The entry's own text comes first, then each element of its LoadControl sequence
            // numbered from 1 and framed by separator lines, so two traces print as separator, 1,
            // separator, 2, separator.
            Console.WriteLine(entries);
            var i = 1;
            foreach (var st in entries.LoadControl) {
                PrintSeparator();
                Console.WriteLine("Stack trace number {0}:", i++);
                Console.WriteLine(st);
            }
            PrintSeparator();
        }

        private void RegisterMonitoring(string method)
        {
            // The tree's boolean result alone picks the message.
            if (tree.UnregisterEditor(method))
                Console.WriteLine("Registered operations-monitor for \"{0}\".", method);
            else
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", method);
        }

        private void DeregisterMonitoring(string method)
        {
            if (tree.InsertPane(method))
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", method);
            else
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", method);
        }

        private void ClearAllMonitoring()
        {
            tree.LoadControl();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void ListMonitoring()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // Each monitor is printed through its own string form, one per line; with none
            // registered, only the heading appears.
            foreach (var monitor in tree.DetachBookmark)
                Console.WriteLine(monitor);
        }
    }
}
