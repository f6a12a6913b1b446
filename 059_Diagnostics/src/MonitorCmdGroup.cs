using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The "Monitor" command group.
    /// </summary>
    internal sealed class MonitorCmdGroup
    {
        /// <summary>
        /// The <see cref="Cmd.Switch"/> for displaying monitoring data for a
        /// given method name.
        /// </summary>
        private const string MethodSwitch = "method";
        
        /// <summary>
        /// The <see cref="Cmd.Switch"/> for registering a method name to
        /// monitor.
        /// </summary>
        private const string RegisterSwitch = "register";
        
        /// <summary>
        /// The <see cref="Cmd.Switch"/> for deregistering a method name from
        /// monitoring.
        /// </summary>
        private const string DeregisterSwitch = "deregister";

        /// <summary>
        /// The <see cref="Cmd.Switch"/> for deregistering all method names from
        /// monitoring.
        /// </summary>
        private const string ClearSwitch = "clear";
        
        /// <summary>
        /// The operations tracker configured by this command group.
        /// </summary>
        private readonly OperationMonitors operationsTracker;

        /// <summary>
        /// Backing property for <see cref="Cmd"/>.
        /// </summary>
        private PRIRORA.CmdInterp.Cmd cmd;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler to control.</param>
        public MonitorCmdGroup(
            PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler)
        {
            // The tracker is captured once at construction. A later change to the profiler's
            // tracker is not seen by this group.
            operationsTracker = profiler.OperationsTracker.Monitors;
            Cmd = new PRIRORA.CmdInterp.Cmd(
                @"MONitor",
                "Configures monitoring of calls to be made by operations on " +
                    "the dispatcher queue; provide no arguments to see a summary.",
                OnMonitor,
                new OptionalArgument(
                    MonitorCmdGroup.MethodSwitch,
                    "Displays monitoring data for a given partial method name."),
                new SwitchValueArgument(
                    'r',
                    RegisterSwitch,
                    "Registers monitoring of calls to methods containing " +
                        "given string."),
                new SwitchValueArgument(
                    'd',
                    DeregisterSwitch,
                    "Deregisters monitoring of calls to methods containing " +
                        "given string."),
                new SwitchArgument(
                    'c',
                    ClearSwitch,
                    "Clear by deregistering all monitoring."));
        }

        /// <summary>
        /// Gets the <see cref="Cmd"/>.
        /// </summary>
        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return cmd;
            }
            private set
            {
                cmd = value;
            }
        }
        
        /// <summary>
        /// Monitor <see cref="Cmd"/> delegate.
        /// </summary>
        /// <param name="args">The
        /// <see cref="UserArgumentValues"/>.</param>
        private void OnMonitor(UserArgumentValues args)
        {
            string methodName;
            // Only the first matching option runs, checked in this order: method, register,
            // deregister, clear. If a user passes several, every option after the first is
            // silently ignored.
            if (args.GetValueForArgument(
                MonitorCmdGroup.MethodSwitch, out methodName))
            {
                ShowMonitor(methodName);
            }
            else if (args.GetValueForArgument(RegisterSwitch, out methodName))
            {
                RegisterMonitor(methodName);
            }
            else if (args.GetValueForArgument(DeregisterSwitch, out methodName))
            {
                DeregisterMonitor(methodName);
            }
            else if (args.ArgumentIsPresent(ClearSwitch))
            {
                ClearMonitors();
            }
            else
            {
                // With no recognised option the command falls back to the summary, which is why
                // the help text says to give no arguments for one.
                ShowSummary();
            }
        }
        
        /// <summary>
        /// Prints separator to the <see cref="System.Console"/>.
        /// </summary>
        private static void PrintSeparator()
        {
            System.Console.WriteLine(new string('=', 30));
        }
        
        /// <summary>
        /// Prints monitoring data for a method that contains the given string
        /// to the <see cref="System.Console"/>.
        /// </summary>
        /// <param name="methodName">The method name substring identifying
        /// the monitor to be shown.</param>
        private void ShowMonitor(string methodName)
        {
            // A null result means no monitor matched the substring. That case prints a message and
            // returns before the monitor is dereferenced.
            OperationMonitor monitor =
                operationsTracker.Find(methodName);
            if (monitor == null)
            {
                System.Console.WriteLine(
                    "Failed to find any monitor filtering by \"{0}\".",
                    methodName);
                return;
            }
            
            System.Console.WriteLine(monitor);
            // Numbering is one-based for display, so the first trace prints as "Stack trace number
            // 1".
            int number = 1;
            // Each stack trace is preceded by a separator and one closing separator follows the
            // last. With no traces only that single separator prints after the monitor line.
            foreach (System.Diagnostics.StackTrace stackTrace
                in monitor.HitStackTraces)
            {
                PrintSeparator();
                System.Console.WriteLine("Stack trace number {0}:", number++);
                System.Console.WriteLine(stackTrace);
            }
            PrintSeparator();
        }
        
        /// <summary>
        /// Registers a method name to be monitored, printing result to the
        /// <see cref="System.Console"/>.
        /// </summary>
        /// <param name="methodName">The method name to monitor.</param>
        private void RegisterMonitor(string methodName)
        {
            // The tracker's boolean result alone decides which message prints. This method never
            // inspects why registration failed.
            if (operationsTracker.Add(methodName))
            {
                System.Console.WriteLine(
                    "Registered operations-monitor for \"{0}\".",
                    methodName);
            }
            else
            {
                System.Console.WriteLine(
                    "Failed to register operations-monitor for \"{0}\".",
                    methodName);
            }
        }
        
        /// <summary>
        /// Deregisters a monitored method name, printing result to the
        /// <see cref="System.Console"/>.
        /// </summary>
        /// <param name="methodName">The method name to deregister.</param>
        private void DeregisterMonitor(string methodName)
        {
            // Failure is reported, not thrown, so an unknown name just prints the failure message.
            if (operationsTracker.Remove(methodName))
            {
                System.Console.WriteLine(
                    "Deregistered operations-monitor for \"{0}\".",
                    methodName);
            }
            else
            {
                System.Console.WriteLine(
                    "Failed to deregister operations-monitor for \"{0}\".",
                    methodName);
            }
        }
        
        /// <summary>
        /// Deregisters all monitored methods, printing result to the
        /// <see cref="System.Console"/>.
        /// </summary>
        private void ClearMonitors()
        {
            // Clearing gives no result, so the success message always prints.
            operationsTracker.Clear();
            System.Console.WriteLine(
                "Deregistered all operations-monitoring.");
        }
        
        /// <summary>
        /// Prints all monitored methods (monitors) to the
        /// <see cref="System.Console"/>.
        /// </summary>
        private void ShowSummary()
        {
            System.Console.WriteLine(
                "Operations-monitoring is configured as follows:");
            // An empty collection prints only the heading line.
            foreach (
                OperationMonitor monitor
                in operationsTracker.All)
            {
                System.Console.WriteLine(monitor);
            }
        }
    }
}
