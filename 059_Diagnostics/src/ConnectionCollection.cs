/*
 * Implements the MONitor console command, which manages the operation monitors held by the
 * profiler's FormConverter. The constructor takes that FormConverter once, and every subcommand
 * then works on it. _processCommand performs a single action per invocation: show, register,
 * deregister or clear. When none of these is given, it prints a summary of every monitor. Name
 * matching is done inside FormConverter by substring search on each monitor's text.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Configures operation monitoring.
    /// </summary>
    internal sealed class ConnectionCollection
    {
        #region Private Constants

        private const string _showKeyword = "method";
        private const string _registerKeyword = "register";
        private const string _deregisterKeyword = "deregister";
        private const string _clearKeyword = "clear";

        #endregion // Private Constants

        #region Private Fields

        private readonly FormConverter _monitors;
        private StoreEditor _cmd;

        #endregion // Private Fields

        #region Constructors

        public ConnectionCollection(
            DatabaseInvoker dispatcherMonModule)
        {
            // ReduceXmlFile is the module's PluginHelper, so monitors changed here are the ones
            // its posted and completed operations are reported to.
            _monitors = dispatcherMonModule.ReduceXmlFile.Monitors;
            _cmd = new StoreEditor(
                "MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                _processCommand,
                new OutlineCollection(
                    _showKeyword,
                    "Displays monitoring data for a given partial method name."),
                new ClientDictionary(
                    'r',
                    _registerKeyword,
                    "Registers monitoring of calls to methods containing given string."),
                new ClientDictionary(
                    'd',
                    _deregisterKeyword,
                    "Deregisters monitoring of calls to methods containing given string."),
                new EditorStack('c',
                               _clearKeyword,
                               "Clear by deregistering all monitoring."));
        }

        #endregion // Constructors

        #region Public Properties

        public StoreEditor Cmd
        {
            get { return _cmd; }
            private set { _cmd = value; }
        }

        #endregion // Public Properties

        #region Private Methods

        /// <summary>
        /// The checks run in a fixed order and the first argument found wins, so a command giving
        /// both a method to show and one to register only shows; clearing is reached only when no
        /// name argument was given.
        /// </summary>
        private void _processCommand(
            ImageType args)
        {
            string methodName;
            if (args.FreeClient(_showKeyword, out methodName))
            {
                _showMonitor(methodName);
                return;
            }

            if (args.FreeClient(_registerKeyword, out methodName))
            {
                _registerMonitor(methodName);
                return;
            }

            if (args.FreeClient(_deregisterKeyword, out methodName))
            {
                _deregisterMonitor(methodName);
                return;
            }

            if (args.AddDrive(_clearKeyword))
            {
                _clearMonitors();
                return;
            }

            _printSummary();
        }

        private static void _printSeparator()
        {
            // A line of 30 '=' characters separates the numbered stack traces.
            Console.WriteLine(new string('=', 30));
        }

        private void _showMonitor(
            string methodName)
        {
            // Only the first monitor whose text contains methodName is shown, even when several
            // match.
            var monitor = _monitors.FindMonitor(methodName);
            if (monitor == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", methodName);
                return;
            }

            Console.WriteLine(monitor);
            // Numbering starts at 1 and follows recording order; MonitoredCalls returns a copy, so
            // calls recorded during printing do not affect this loop.
            var callNum = 1;
            foreach (var trace in monitor.MonitoredCalls)
            {
                _printSeparator();
                Console.WriteLine("Stack trace number {0}:", callNum++);
                Console.WriteLine(trace);
            }
            _printSeparator();
        }

        private void _registerMonitor(
            string methodName)
        {
            // AddMonitor returns false when a registered monitor compares equal to the new one, so
            // registering the same text twice reports failure the second time.
            if (_monitors.AddMonitor(methodName))
            {
                Console.WriteLine("Registered operations-monitor for \"{0}\".",
                                  methodName);
            }
            else
            {
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".",
                                  methodName);
            }
        }

        private void _deregisterMonitor(
            string methodName)
        {
            // RemoveMonitor drops every monitor whose text contains methodName, so "Foo" also
            // deregisters a monitor for "FooBar"; false means nothing matched.
            if (_monitors.RemoveMonitor(methodName))
            {
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".",
                                  methodName);
            }
            else
            {
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".",
                                  methodName);
            }
        }

        private void _clearMonitors()
        {
            // This deregisters the monitors themselves, not just their recorded stack traces.
            _monitors.RemoveAllMonitors();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        private void _printSummary()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // With no monitors only the heading is printed, since Monitors then yields an empty
            // sequence.
            foreach (var monitor in _monitors.Monitors)
            {
                Console.WriteLine(monitor);
            }
        }

        #endregion // Private Methods
    } // ConnectionCollection
} // Diagnostics
