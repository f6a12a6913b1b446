/*
 * Implements the MANager command, which talks to the ConMon Manager through a ManagerClient that
 * lives for one call. Execute can raise the shared trace level for the duration of the call. It
 * starts the client's Run on a background task and polls until the client is ready or about five
 * seconds pass. It then optionally sets the active interfaces and prints the manager state. The
 * previous trace level is restored on every exit path.
 */
using System;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(Command))]
	internal class ManagerCommand : Command
	{
		private const string ConMonManagerClientDiagnostic = "ConMon Manager Client diagnostics";

		private const string ManagerCmd = "MANager";

		private static readonly PathHelper ActiveInterfaces = new PathHelper("SetActiveInterfaces",
			"Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");

		private static readonly SelectionConverter Verbose =
			new SelectionConverter('v', "Verbose", "Display verbose output.");

		private const int TimeoutSeconds = 5;

		private readonly Environment environment;

		[ImportingConstructor]
		private ManagerCommand(
			[Import(RequiredCreationPolicy = CreationPolicy.Shared)] EnvironmentAccessor environmentAccessor)
		{
			environment = environmentAccessor.Environment;
		}

		public override ToolbarStream Cmd
		{
			get
			{
				string command = ManagerCmd;
				string description = "Interact with the ConMon Manager; provide no args for status.";
				StoreSet acceptor = Execute;
				SolutionLoader[] layout = new SolutionLoader[]
				{
					ActiveInterfaces,
					Verbose,
				};
				return new TeltanexScope(command, description, acceptor, layout);
			}
		}

		private void Execute(IconDesigner args)
		{
			// The level is saved so the finally block can restore the shared switch, even on the
			// early return when the client never becomes ready.
			SourceLevels sourceLevels = ConMon.Command.Trace.Switch.Level;

			if (args.LoadControl(Verbose.Name))
			{
				ConMon.Command.Trace.Switch.Level = SourceLevels.Verbose;
			}

			try
			{
				using (ManagerClient managerClient = new ManagerClient(environment, ConMon.Command.Trace,
					ConMonManagerClientDiagnostic))
				{
					// Run is started on a separate task so this thread is free to poll IsReady.
					// The task is not awaited, and the client is disposed when the using block
					// ends.
					var configure = Task.Factory.StartNew(() =>
					{
						try
						{
							StoreEventArgsStubLoader.SplitStore("PRIRORA.DanteDotNet.Diagnostics.ConMon.CmdCallback");
							managerClient.Run();
						}
						catch (Exception x)
						{
							Console.WriteLine("CmdCallback: Exception {0}", x);
							// The exception is rethrown only when this setting is true; otherwise
							// it is printed and dropped.
							if (ProcessUtil.UnhandledExceptionsTerminateProcess)
							{
								throw;
							}
						}
						finally
						{
							// Runs whether Run returns or throws, which pairs it with the
							// SplitStore call above.
							StoreEventArgsStubLoader.DisconnectDialog();
						}
					});

					if (!WaitForReady(managerClient))
					{
						return;
					}

					string interfaces;
					if (args.QuoteOptions(ActiveInterfaces.Name, out interfaces))
					{
						// Pieces are trimmed before empty ones are dropped, so "a, ,b" gives "a", "b".
						var parts = interfaces.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
						Console.WriteLine("Setting interfaces to {0}...", ProcessEventArgsStubLoader.DetachBookmark(parts, false, true, " "));
						managerClient.SetActiveInterfaces(parts);
					}

					ManagerPrinter.PrintManager(managerClient);
				}
			}
			finally
			{
				ConMon.Command.Trace.Switch.Level = sourceLevels;
			}
		}

		private static bool WaitForReady(ManagerClient managerClient)
		{
			// Polls once a second, and the timeout check follows each sleep. For example, an
			// elapsed time of 6000 ms is greater than 5000, so the method returns false after
			// about five or six sleeps. A client that is already ready returns true at once,
			// without sleeping.
			int starting = System.Environment.TickCount;
			while (!managerClient.IsReady)
			{
				ConMon.Command.Trace.TraceEvent(TraceEventType.Information, 0,
					"Waiting for ConMon Manager Client to be ready...");
				Thread.Sleep(1000);
				if (System.Environment.TickCount - starting > TimeoutSeconds * 1000)
				{
					ConMon.Command.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
					return false;
				}
			}

			return true;
		}
	}
}
