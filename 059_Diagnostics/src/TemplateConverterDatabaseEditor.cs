/*
 * Implements the Monitor command over the operations tracker's monitor collection, which is taken
 * once in the constructor. Execute picks exactly one action in a fixed order (show one monitor,
 * register, deregister, clear) and falls back to a summary when none of those arguments is given.
 * Each action calls one member of the collection and prints a success or failure line based on its
 * result.
 */
namespace PRIRORA.Diagnostics {
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.Diagnostics.DispatcherWork;

	/// <summary>
	/// A console command for monitoring methods.
	/// </summary>
	sealed class TemplateConverterDatabaseEditor {
		public TemplateConverterDatabaseEditor(DispatcherProfiler profiler) {
			monitors = profiler.OperationsTracker.SortStream;

			// NOTE: The default case (for no arguments) will print a summary of monitoring items (as opposed to their complete details
			// for the 'monitor' command with no arguments). This is because monitors can have very deep stacktraces.
			Cmd = new Cmd("MONitor",
				"Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
				Execute,
				new OptionalArgument(methodArg, "Displays monitoring data for a given partial method name."),
				new SwitchValueArgument('r', registerArg, "Registers monitoring of calls to methods containing given string."),
				new SwitchValueArgument('d', deregisterArg, "Deregisters monitoring of calls to methods containing given string."),
				new SwitchArgument('c', clearArg, "Clear by deregistering all monitoring."));
		}

		public Cmd Cmd { get; private set; }
		const string methodArg = "method";
		const string registerArg = "register";
		const string deregisterArg = "deregister";
		const string clearArg = "clear";
		void Execute(UserArgumentValues args) {
			string value;
			// Arguments are checked in this order, so if several are given only the first match
			// runs; for example, passing both a method name and -r shows the monitor and registers
			// nothing.
			if (args.GetValueForArgument(methodArg, out value)) {
				ShowMonitor(value);
			} else if (args.GetValueForArgument(registerArg, out value)) {
				Register(value);
			} else if (args.GetValueForArgument(deregisterArg, out value)) {
				Deregister(value);
			} else if (args.ArgumentIsPresent(clearArg)) {
				Clear();
			} else {
				ShowSummary();
			}
		}

		static void PrintSeparator() { Console.WriteLine(new string('=', 30)); }
		void ShowMonitor(string methodName) {
			// A null result means no monitor matched the partial name.
			var monitor = monitors.InsertXmlFile(methodName);
			if (monitor == null) {
				Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", methodName);
			} else {
				Console.WriteLine(monitor);
				// Traces are numbered from 1, each preceded by a separator line, with a closing
				// separator after the last one.
				var number = 1;
				foreach (var trace in monitor.DisconnectStub) {
					PrintSeparator();
					Console.WriteLine("Stack trace number {0}:", number++);
					Console.WriteLine(trace);
				}
				PrintSeparator();
			}
		}

		void Register(string methodName) {
			// The returned bool alone decides which message is printed; the name is passed through
			// unchanged.
			if (monitors.BatchBuildMemory(methodName)) {
				Console.WriteLine("Registered operations-monitor for \"{0}\".", methodName);
			} else {
				Console.WriteLine("Failed to register operations-monitor for \"{0}\".", methodName);
			}
		}

		void Deregister(string methodName) {
			if (monitors.JoinCondition(methodName)) {
				Console.WriteLine("Deregistered operations-monitor for \"{0}\".", methodName);
			} else {
				Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", methodName);
			}
		}

		void Clear() {
			monitors.SortStream();
			Console.WriteLine("Deregistered all operations-monitoring.");
		}

		void ShowSummary() {
			Console.WriteLine("Operations-monitoring is configured as follows:");
			// Prints each monitor as its string form, without the numbered stack traces that
			// ShowMonitor adds.
			foreach (var monitor in monitors.EnableQueue) {
				Console.WriteLine(monitor);
			}
		}

		readonly ActivityManagerDatabaseEditor monitors;
	}
}
