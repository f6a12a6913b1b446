/*
 * Implements the CLEAR console command, which removes devices from MADI ports by calling the
 * device manager's ClearDevice with the optimal removal policy. OnExecute picks one of three
 * scopes from the parsed arguments: every primary port in every range, every primary port in one
 * range, or a single port. Results are written to the console, and any exception is caught and
 * printed rather than passed on.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;

namespace BulkIO
{
	[Export(typeof (CommandBase))]
    internal sealed class ClearDevicesCommand : CommandBase
	{
		private readonly Cmd command;

		[ImportingConstructor]
		private ClearDevicesCommand()
		{
			command = new Cmd("CLEAR", "Clears device(s) from I/O ports.", OnExecute, CommandBase.OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
		}
        public override Cmd Cmd
		{
			get
			{
				return command;
			}
		}
		private void OnExecute(UserArgumentValues arguments)
		{
			try
			{
				// The all switch takes priority, so any host and port values are ignored when it
				// is given.
				if (arguments.ArgumentIsPresent("all"))
				{
					ClearAll();
					return;
				}
				int rangeNumber;
				// Without all, a host number is required, and a port number then narrows the clear
				// from the whole range to one port.
				if (!arguments.GetInt32ValueForArgument(CommandBase.OptionalHostArgument.Name, out rangeNumber))
				{
					Console.WriteLine("You must specify a host number or use the \"all\" argument.");
					return;
				}
				int portNumber;
				if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
				{
					ClearPort(rangeNumber, portNumber);
				}
				else
				{
					ClearRange(rangeNumber);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Encountered an error clearing devices: {0}", ex.Message);
			}
		}
		private void ClearRange(int rangeNumber)
		{
			MadiPortRangeDriver portRange = base.GetMadiPortRange(rangeNumber);
			if (portRange != null)
			{
				// The query is lazy, so each port is cleared as the loop pulls it, and only ports
				// whose clear returned false are printed.
				foreach (PrimaryMadiPortDriver port in from candidate in portRange.PrimaryMadiPortDrivers where this.FailsToClear(candidate) select candidate)
				{
					Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
				}
			}
		}
		private void ClearPort(int rangeNumber, int portNumber)
		{
            MainDspCorePrimaryMadiPortDriver port = base.GetMadiPort(rangeNumber, portNumber);
			if (port != null)
			{
				string location = string.Format("{0}.{1}", rangeNumber, portNumber);
				Console.WriteLine(base.DeviceManager.ClearDevice(port.GlobalIndex, 0, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.OptimalRemovalPolicy) ? "Cleared device on {0}." : "Failed to clear device on {0}.", location);
			}
		}
		private void ClearAll()
		{
			// Flattens every range into its primary ports; the ClearDevice results are discarded
			// here, so nothing is printed for any port.
			foreach (PrimaryMadiPortDriver item in from portRange in base.DeviceManager.MadiPortRangeDrivers
			from port in portRange.PrimaryMadiPortDrivers
			select port)
			{
				base.DeviceManager.ClearDevice(item.GlobalIndex, 0, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.OptimalRemovalPolicy);
			}
		}
		private bool FailsToClear(PrimaryMadiPortDriver port)
		{
			return !base.DeviceManager.ClearDevice(port.GlobalIndex, 0, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.OptimalRemovalPolicy);
		}
    }
}
