/*
 * Adds a FORCE console command that puts a driver for a named device type onto MADI ports. The
 * deviceType argument is resolved to settings through GetDeviceSettings. Routing then follows the
 * same pattern as CLEAR: the "all" switch, a host number plus a port number, or a host number
 * alone for the whole range. Each target port receives DeviceManager.ForceDevice with those
 * settings and the port's global index. The result is reported on the console, and exceptions are
 * caught and printed.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(CommandBase))]
	sealed class ForceCommand : CommandBase
	{
		private readonly Cmd cmd;

		[ImportingConstructor]
		private ForceCommand()
		{
			cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", OnExecute, new Argument[]{
				new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."),
				OptionalHostArgument, 
				OptionalPortArgument,
				SwitchAllArgument
			});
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
				string deviceTypeName;
				// The device type is checked first, so even "all" fails without it.
				if (!arguments.GetValueForArgument("deviceType", out deviceTypeName))
				{
					Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
					return;
				}
				// The "all" switch takes precedence over any host or port numbers.
				if (arguments.ArgumentIsPresent("all"))
				{
					ForceAll(deviceTypeName);
					return;
				}
				int rangeNumber;
				// The host argument is read here as a port range number.
				if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out rangeNumber))
				{
					Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
					return;
				}
				int portNumber;
				if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
				{
					ForcePort(rangeNumber, portNumber, deviceTypeName);
					return;
				}
				ForceRange(rangeNumber, deviceTypeName);
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
			}
		}

		private void ForceRange(int rangeNumber, string deviceTypeName)
		{
			var range = GetMadiPortRange(rangeNumber);
			// The range is resolved before the device settings, so an unknown range stops before
			// the type lookup.
			if (range == null)
			{
				return;
			}
			var deviceSettings = GetDeviceSettings(deviceTypeName);
			if (deviceSettings == null)
			{
				return;
			}
			// Unlike ClearRange, this loop prints both successes and failures.
			foreach (var port in range.PrimaryMadiPortDrivers)
			{
				// The message shows the range number and the individual port.
				Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", new object[]
				{
					deviceTypeName,
					string.Format("{0}.{1}", rangeNumber, port.IndexOnHost + 1)
				});
			}
		}

		private void ForcePort(int rangeNumber, int portNumber, string deviceTypeName)
		{
			var port = GetMadiPort(rangeNumber, portNumber);
			if (port == null)
			{
				return;
			}
			var deviceSettings = GetDeviceSettings(deviceTypeName);
			if (deviceSettings == null)
			{
				return;
			}
			// For a single port, the user's own numbers are echoed back without adjustment.
			var portName = string.Format("{0}.{1}", rangeNumber, portNumber);
			Console.WriteLine(DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceTypeName, portName);
		}

		private void ForceAll(string deviceTypeName)
		{
			var deviceType = GetDeviceSettings(deviceTypeName);
			if (deviceType == null)
			{
				return;
			}
			// The where clause performs the forcing, so only failed ports produce a label. The
			// query is lazy, so the forcing happens as the foreach enumerates. Both parts of the
			// label are one-based. For example, range GlobalIndex 0 and IndexOnHost 3 give "1.4".
			foreach (var portName in from portRange in DeviceManager.MadiPortRangeDrivers
									 from port in portRange.PrimaryMadiPortDrivers
									 where !DeviceManager.ForceDevice(deviceType, port.GlobalIndex)
									 select string.Format("{0}.{1}", portRange.GlobalIndex + 1, port.IndexOnHost + 1))
            {
                Console.WriteLine("Failed to force device on {0}.", portName);
            }
		}
	}
}
