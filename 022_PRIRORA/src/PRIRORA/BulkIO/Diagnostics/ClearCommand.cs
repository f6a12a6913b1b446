/*
 * Adds a CLEAR console command that resets devices on MADI ports. MEF exports it as a CommandBase.
 * OnExecute picks one of three paths from the parsed arguments. The "all" switch clears every
 * primary port in every port range. A host number plus a port number clears one port. A host
 * number alone clears every primary port of that host's range. Each path calls
 * DeviceManager.ClearDevice with the port's global index. Any exception is caught and its message
 * printed, so a failure never leaves the command handler.
 */
using PRIRORA.CmdInterp;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(CommandBase))]
	sealed class ClearCommand : CommandBase
	{
		private readonly Cmd cmd;

		[ImportingConstructor]
		private ClearCommand()
		{
			cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", OnExecute, OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
		}

		public override Cmd Cmd
		{
			get
			{
				return cmd;
			}
		}

		private void OnExecute(UserArgumentValues arguments)
		{
			try
			{
				// The "all" switch wins: any host or port numbers given with it are ignored.
				if (arguments.ArgumentIsPresent("all"))
				{
					ClearAll();
					return;
				}
				else
				{
					int hostNumber;
					// Without "all", a host number is required and the port number is optional.
					if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostNumber))
					{
						Console.WriteLine("You must specify a host number or use the \"all\" argument.");
						return;
					}
					int portNumber;
					if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
					{
						ClearPort(hostNumber, portNumber);
						return;
					}
					else
					{
						ClearRange(hostNumber);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
			}
		}

		private void ClearRange(int hostNumber)
		{
			MadiPortRangeDriver range = GetMadiPortRange(hostNumber);
			if (range != null)
			{
				// FailsToClear clears each port as a side effect while filtering, so only failures
				// are printed. The ports are cleared one by one as the foreach pulls them.
				foreach (var port in range.PrimaryMadiPortDrivers.Where(this.FailsToClear))
				{
					Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
				}
			}

		}

		private void ClearPort(int hostNumber, int portNumber)
		{
			var port = GetMadiPort(hostNumber, portNumber);
			if (port != null)
			{
				var portName = string.Format("{0}.{1}", hostNumber, portNumber);
				// The label repeats the host and port numbers exactly as the user typed them, for
				// example "2.3".
				Console.WriteLine(DeviceManager.ClearDevice(port.GlobalIndex) ? "Cleared device on {0}." : "Failed to clear device on {0}.", portName);
			}

		}

		private void ClearAll()
		{
			// Every primary port of every range is cleared, and no per-port result is printed on
			// this path.
			foreach (var port in DeviceManager.MadiPortRangeDrivers.SelectMany(range => range.PrimaryMadiPortDrivers))
			{
				DeviceManager.ClearDevice(port.GlobalIndex);
			}
		}

		/// <summary>
		/// This is the filter predicate for ClearRange and it performs the clear itself, so each
		/// evaluation sends another clear request.
		/// </summary>
		private bool FailsToClear(PrimaryMadiPortDriver port)
		{
            return !DeviceManager.ClearDevice(port.GlobalIndex);
		}
	}
}
