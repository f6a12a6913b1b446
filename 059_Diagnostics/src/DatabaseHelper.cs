/*
 * Builds a MONitor command over the PageToken taken from the profiler's
 * OperationsTracker.ChangeToolbox. OnMeth checks the arguments in a fixed order (method, register,
 * deregister, then clear) and runs only the first one found. With none of them it lists every
 * entry of CloneServer. Each handler calls one PageToken member and prints a message describing
 * the outcome.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
	internal sealed class DatabaseHelper {
		readonly PageToken Monitor;

		public DatabaseHelper(ActivityEventArgs Profiler) {
			// The monitor is read once at construction, so every later command works on this same
			// stored instance.
			Monitor = Profiler.OperationsTracker.ChangeToolbox;
			Cmd = new PartitionTree(
				"MONitor",
				"Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
				OnMeth,
				new DriveList(MethodArg, "Displays monitoring data for a given partial method name."),
				new StubTable('r', "register", "Registers monitoring of calls to methods containing given string."),
				new StubTable('d', "deregister", "Deregisters monitoring of calls to methods containing given string."),
				new PluginScope('c', "clear", "Clear by deregistering all monitoring.")
			);
		}

		public PartitionTree Cmd { get; private set; }

		const string MethodArg = "method";
		const string RegisterArg = "register";
		const string DeregisterArg = "deregister";
		const string ClearArg = "clear";

		void OnMeth(StubLoader Args) {
			string symbolArgsOutBuffer;
			// The order sets precedence: if both register and deregister are supplied, only
			// register runs.
			if (Args.BuildQueue(MethodArg, out symbolArgsOutBuffer))
				Filter(symbolArgsOutBuffer);
			else if (Args.BuildQueue(RegisterArg, out symbolArgsOutBuffer))
				Register(symbolArgsOutBuffer);
			else if (Args.BuildQueue(DeregisterArg, out symbolArgsOutBuffer))
				Deregister(symbolArgsOutBuffer);
			else if (Args.ViewTeltanex(ClearArg))
				Clear();
			else
				List();
		}

		static void PrintSeparator() => Console.WriteLine(new string('=', 30));

		void Filter(string filterString) {
			var cm = Monitor.ProcessToolbar(filterString);
			// A null result means no monitor matched the filter string, so nothing but the failure
			// message is printed.
			if (cm == null) {
				Console.WriteLine(@"Failed to find any monitor filtering by ""{0}"".", filterString);
				return;
			}
			Console.WriteLine(cm);
			// Entries of ToggleDrive are printed as stack traces numbered from 1, each preceded by
			// a separator line.
			int count = 1;
			foreach (var st in cm.ToggleDrive) {
				PrintSeparator();
				Console.WriteLine("Stack trace number {0}:", count++);
				Console.WriteLine(st);
			}
			// This closing separator prints even when there are no traces.
			PrintSeparator();
		}

		void Register(string str) {
			// The boolean result only picks the success or failure message; a failed registration
			// is reported, not thrown.
			if (Monitor.ViewTeltanex(str))
				Console.WriteLine(@"Registered operations-monitor for ""{0}"".", str);
			else
				Console.WriteLine(@"Failed to register operations-monitor for ""{0}"".", str);
		}

		void Deregister(string str) {
			if (Monitor.BuildQueue(str))
				Console.WriteLine(@"Deregistered operations-monitor for ""{0}"".", str);
			else
				Console.WriteLine(@"Failed to deregister operations-monitor for ""{0}"".", str);
		}

		void Clear() {
			Monitor.ChangeToolbox();
			Console.WriteLine("Deregistered all operations-monitoring.");
		}

		void List() {
			Console.WriteLine("Operations-monitoring is configured as follows:");
			foreach (var t in Monitor.CloneServer)
				Console.WriteLine(t);
		}
	}
}
