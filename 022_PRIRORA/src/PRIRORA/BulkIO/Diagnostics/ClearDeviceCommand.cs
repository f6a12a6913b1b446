/*
 * Provides the CLEAR console command, exported for composition as a CommandBase, which asks the
 * device manager to clear devices from primary MADI port drivers. OnExecute picks the scope: the
 * "all" switch, a host number alone (every primary port of that range) or a host plus a port (one
 * port). A range or port lookup that returns null makes the step do nothing, and exceptions are
 * caught and printed instead of propagating.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(CommandBase))]
	internal sealed class ClearDeviceCommand : CommandBase
	{
		private readonly	Cmd		cmd;

		[ImportingConstructor]
		private					ClearDeviceCommand()
		{
			this.cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", new CmdArgsDelegate(this.OnExecute), new Argument[] { CommandBase.OptionalHostArgument, CommandBase.OptionalPortArgument, CommandBase.SwitchAllArgument });
		}
		public override			Cmd Cmd
		{
			get { return this.cmd; }
		}
		private void			OnExecute(UserArgumentValues argValues)
		{
			try
			{
				// Checked before the numbers, so host and port are ignored when the switch is
				// given.
				if (argValues.ArgumentIsPresent("all"))
				{
					this.ClearAll();
					return;
				}
				int m;
				if (!argValues.GetInt32ValueForArgument(CommandBase.OptionalHostArgument.Name, out m))
				{
					Console.WriteLine("You must specify a host number or use the \"all\" argument.");
					return;
				}
				int n;
				if (argValues.GetInt32ValueForArgument(CommandBase.OptionalPortArgument.Name, out n))
				{
					this.ClearPort(m, n);
				}
				else
				{
					this.ClearRange(m);
				}
			}
			catch (Exception o)
			{
				Console.WriteLine("Encountered an error clearing devices: {0}", o.Message);
			}
		}
		private void			ClearRange(int rangeIndex)
		{
			MadiPortRangeDriver m = this.GetMadiPortRange(rangeIndex);
			if (m != null)
			{
				// ClearDevice runs inside the where clause, so each port is cleared as the loop
				// pulls it, and only ports whose clear returned false are printed.
				foreach (PrimaryMadiPortDriver o in from madiPort in m.PrimaryMadiPortDrivers
					where !DeviceManager.ClearDevice(madiPort.GlobalIndex, 0)
					select madiPort)
				{
					Console.WriteLine("Failed to clear port {0} of range", o.IndexOnHost);
				}
			}
		}
		private void			ClearPort(int rangeIndex, int portIndex)
		{
			MainDspCorePrimaryMadiPortDriver m = this.GetMadiPort(rangeIndex, portIndex);
			if (m != null)
			{
				string n = string.Format("{0}.{1}", rangeIndex, portIndex);
				Console.WriteLine(DeviceManager.ClearDevice(m.GlobalIndex) ? "Cleared device on {0}." : "Failed to device on {0}.", n);
			}
		}
		private void			ClearAll()
		{
			// Results are discarded, so clearing all prints nothing on success or on failure.
			foreach (PrimaryMadiPortDriver m in DeviceManager.MadiPortRangeDrivers.SelectMany((MadiPortRangeDriver madiPortRange) => madiPortRange.PrimaryMadiPortDrivers))
			{
				DeviceManager.ClearDevice(m.GlobalIndex);
			}
		}
	}
}
