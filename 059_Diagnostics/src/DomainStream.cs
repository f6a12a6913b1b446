namespace PRIRORA.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics.DispatcherWork;

    /// <summary>
    /// An instance of this class provides the "monitor" command.
    /// </summary>
    internal sealed class DomainStream
    {
        #region Data

        /// <summary>
        /// The name of the partial method name argument.
        /// </summary>
        private const string MethodArg = "method";

        /// <summary>
        /// The name of the argument to register a filter.
        /// </summary>
        private const string AddMonitorFilterArg = "register";

        /// <summary>
        /// The name of the argument to deregister a filter.
        /// </summary>
        private const string RemoveMonitorFilterArg = "deregister";

        /// <summary>
        /// The name of the argument to clear all monitor filters.
        /// </summary>
        private const string ClearMonitorFiltersArg = "clear";

        /// <summary>
        /// The <see cref="ContextInvoker"/> instance associated with this instance.
        /// </summary>
        private readonly ContextInvoker dispatcherMonitor;

        /// <summary>
        /// The <see cref="Cmd"/> property value.
        /// </summary>
        private Cmd cmd;
        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dispatcherProfiler">
        /// The <see cref="DispatcherProfiler"/> instance.
        /// </param>
        public DomainStream(DispatcherProfiler dispatcherProfiler)
        {
            // Captures the monitor once at construction; the other commands reach it through the
            // same profiler.
            this.dispatcherMonitor = dispatcherProfiler.RegisterReference.RebuildOutline;
            this.Cmd = new Cmd(
                "MONitor", 
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.", 
                this.RebuildOutline, 
                new Argument[]
                {
                    new OptionalArgument(DomainStream.MethodArg, "Displays monitoring data for a given partial method name."), 
                    new SwitchValueArgument('r', DomainStream.AddMonitorFilterArg, "Registers monitoring of calls to methods containing given string."), 
                    new SwitchValueArgument('d', DomainStream.RemoveMonitorFilterArg, "Deregisters monitoring of calls to methods containing given string."), 
                    new SwitchArgument('c', DomainStream.ClearMonitorFiltersArg, "Clear by deregistering all monitoring.")
                });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Cmd"/> instance implementing the program's functionality
        /// for the context in question.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return this.cmd;
            }

            private set
            {
                this.cmd = value;
            }
        }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Implements the functionality of the command described by this instance.
        /// </summary>
        /// <param name="values">
        /// Argument values.
        /// </param>
        private void RebuildOutline(UserArgumentValues values)
        {
            string arg;
            // The arguments are checked in order: show method, register, deregister, clear; only
            // the first one present runs, and with none the registered filters are listed.
            if (values.GetValueForArgument(DomainStream.MethodArg, out arg))
            {
                this.ListBookmark(arg);
                return;
            }

            if (values.GetValueForArgument(DomainStream.AddMonitorFilterArg, out arg))
            {
                this.ViewConnection(arg);
                return;
            }

            if (values.GetValueForArgument(DomainStream.RemoveMonitorFilterArg, out arg))
            {
                this.SearchStream(arg);
                return;
            }

            if (values.ArgumentIsPresent(DomainStream.ClearMonitorFiltersArg))
            {
                this.EnableAspect();
                return;
            }

            this.DeleteClient();
        }
        #endregion

        #region Auxiliary Methods

        #region Filter delimiters

        /// <summary>
        /// Delimits filter results.
        /// </summary>
        private static void ReduceBuilder()
        {
            // A line of 30 '=' characters separating stack traces.
            Console.WriteLine(new String('=', 30));
        }

        #endregion

        /// <summary>
        /// Prints the stack trace data for a given monitor filter.
        /// </summary>
        /// <param name="filter">
        /// The filter string.
        /// </param>
        private void ListBookmark(string filter)
        {
            var contexts = this.dispatcherMonitor.AllocateTemplate(filter);
            // A null result means no registered monitor matches the filter.
            if (contexts == null)
            {
                Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", filter);
                return;
            }

            // Prints the monitor context itself before its stack traces.
            Console.WriteLine(contexts);
            // Stack traces are numbered from 1.
            var index = 1;
            foreach (var stackTrace in contexts.RebuildOutline)
            {
                ReduceBuilder();
                Console.WriteLine("Stack trace number {0}:", index++);
                Console.WriteLine(stackTrace);
            }

            // Closing delimiter, printed even when there are no stack traces.
            ReduceBuilder();
        }

        /// <summary>
        /// Attempts to register a monitor filter.
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        private void ViewConnection(string filter)
        {
            // The monitor decides whether registration succeeds; this method only reports the
            // result.
            if (this.dispatcherMonitor.CheckAction(filter))
            {
                Console.WriteLine("Registered operations-monitor for \"{0}\".", filter);
            }
            else
            {
                Console.WriteLine("Failed to register operations-monitor for \"{0}\".", filter);
            }
        }

        /// <summary>
        /// Attempts to deregister a monitor filter by filter string value.
        /// </summary>
        /// <param name="filter">
        /// The filter string.
        /// </param>
        private void SearchStream(string filter)
        {
            // Deregistration is by the same filter string used to register.
            if (this.dispatcherMonitor.DetachMethod(filter))
            {
                Console.WriteLine("Deregistered operations-monitor for \"{0}\".", filter);
            }
            else
            {
                Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", filter);
            }
        }

        /// <summary>
        /// Deregisters all monitor filters.
        /// </summary>
        private void EnableAspect()
        {
            this.dispatcherMonitor.RebuildOutline();
            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        /// <summary>
        /// Prints all registered monitor filters.
        /// </summary>
        private void DeleteClient()
        {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // With no registered filters only the heading is printed.
            foreach (var context in this.dispatcherMonitor.SearchDevice)
                Console.WriteLine(context);
        }
        #endregion
    }
}
