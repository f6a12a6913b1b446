/*
 * Provides the FORCE console command, exported for composition as a CommandBase, which asks the
 * device manager to force an instance of a named device driver onto primary MADI ports. A device
 * type is read first. Then the "all" switch, a host number alone or a host plus a port picks every
 * port, every port of one range or one port. Each helper resolves its target and the device
 * settings for the type through base class helpers, and stops silently when either is null.
 * Exceptions are caught and printed.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(CommandBase))]
	internal sealed class ForceDeviceCommand : CommandBase
	{
		private readonly	Cmd		cmd;

		[ImportingConstructor]
		private					ForceDeviceCommand()
		{
			this.cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", new CmdArgsDelegate(this.OnExecute), new Argument[] { new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."), CommandBase.OptionalHostArgument, CommandBase.OptionalPortArgument, CommandBase.SwitchAllArgument });
		}
		public override			Cmd Cmd
		{
			get { return this.cmd; }
		}
		private void			OnExecute(UserArgumentValues argValues)
		{
			try
			{
				string m;
				// The type is checked before the "all" switch, so a forced-all run needs it too.
				if (!argValues.GetValueForArgument("deviceType", out m))
				{
					Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
					return;
				}
				if (argValues.ArgumentIsPresent("all"))
				{
					this.ForceAll(m);
					return;
				}
				int n;
				if (!argValues.GetInt32ValueForArgument(CommandBase.OptionalHostArgument.Name, out n))
				{
					Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
					return;
				}
				int o;
				if (argValues.GetInt32ValueForArgument(CommandBase.OptionalPortArgument.Name, out o))
				{
					this.ForcePort(n, o, m);
				}
				else
				{
					this.ForceRange(n, m);
				}
			}
			catch (Exception p)
			{
				Console.WriteLine("Encountered an error forcing devices: {0}", p.Message);
			}
		}
		private void			ForceRange(int rangeIndex, string deviceType)
		{
			// The range is resolved before the settings, so an unknown range returns without
			// looking up the type.
			MadiPortRangeDriver m = this.GetMadiPortRange(rangeIndex);
			if (m == null)
			{
				return;
			}
			DeviceSettings o = this.GetDeviceSettings(deviceType);
			if (o == null)
			{
				return;
			}
			// Every primary port of the range is forced and each result is printed; for range 2, a
			// port with IndexOnHost 0 is shown as "2.1".
			foreach (PrimaryMadiPortDriver n in m.PrimaryMadiPortDrivers)
			{
                // The message shows the range index and the port.
                Console.WriteLine(base.DeviceManager.ForceDevice(o, n.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, string.Format("{0}.{1}", rangeIndex, n.IndexOnHost + 1));
			}
		}
		private void			ForcePort(int rangeIndex, int portIndex, string deviceType)
		{
			MainDspCorePrimaryMadiPortDriver m = this.GetMadiPort(rangeIndex, portIndex);
			if (m == null)
			{
				return;
			}
			DeviceSettings n = this.GetDeviceSettings(deviceType);
			if (n == null)
			{
				return;
			}
			// The port number is printed as it was typed.
			string o = string.Format("{0}.{1}", rangeIndex, portIndex);
			Console.WriteLine(base.DeviceManager.ForceDevice(n, m.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, o);
		}
		private void			ForceAll(string deviceType)
		{
			// The settings are looked up once and captured by the filter below for every port.
			DeviceSettings m = this.GetDeviceSettings(deviceType);
			if (m == null)
			{
				return;
			}
            // Each port is paired with its range in a DomainResolver so the message can name both.
            // ForceDevice runs inside the Where filter as the loop pulls each pair, and only
            // failed forces reach the body, so successes print nothing.
            foreach (DomainResolver<MadiPortRangeDriver, PrimaryMadiPortDriver> port in from entry in DeviceManager.MadiPortRangeDrivers.SelectMany((MadiPortRangeDriver portRange) => from madiPort in portRange.PrimaryMadiPortDrivers
																																					select new DomainResolver<MadiPortRangeDriver, PrimaryMadiPortDriver>(portRange, madiPort)).Where((DomainResolver<MadiPortRangeDriver, PrimaryMadiPortDriver> candidate) => !base.DeviceManager.ForceDevice(m, candidate.port.GlobalIndex))
                                                                                      select entry)
			{
				// Reported numbers are one-based, like the numbers typed for a single port or
				// range.
				Console.WriteLine("Failed to force device on {0}.", string.Format("{0}.{1}", port.portRange.GlobalIndex + 1, port.port.IndexOnHost + 1));
			}
		}
	}
}
