/*
 * Implements the FORCE command, which asks the device manager to create a driver instance of a
 * named device type on MADI ports. The device type is required. Then, as in CLEAR, the all switch,
 * a host number and an optional port number select every port, one range or one port. Each scope
 * looks up DeviceSettings for the type through the base class and stops without a message if none
 * is found. Results go to the console, and exceptions are caught and printed.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;

namespace BulkIO
{
	[Export(typeof (CommandBase))]
    internal sealed class ForceDevicesCommand : CommandBase
	{
		private readonly Cmd command;

		[ImportingConstructor]
		private ForceDevicesCommand()
		{
			command = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", OnExecute, new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."), OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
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
				string deviceType;
				if (!arguments.GetValueForArgument("deviceType", out deviceType))
				{
					Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
					return;
				}
				// The type is checked before the all switch, so FORCE all without a type still
				// fails with the message above.
				if (arguments.ArgumentIsPresent("all"))
				{
					ForceAll(deviceType);
					return;
				}
				int rangeNumber;
				if (!arguments.GetInt32ValueForArgument(CommandBase.OptionalHostArgument.Name, out rangeNumber))
				{
					Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
					return;
				}
				int portNumber;
				if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
				{
					this.ForcePort(rangeNumber, portNumber, deviceType);
				}
				else
				{
					this.ForceRange(rangeNumber, deviceType);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Encountered an error forcing devices: {0}", ex.Message);
			}
		}
		private void ForceRange(int rangeNumber, string deviceType)
		{
			MadiPortRangeDriver portRange = base.GetMadiPortRange(rangeNumber);
			if (portRange == null)
			{
				return;
			}
			DeviceSettings settings = base.GetDeviceSettings(deviceType);
			if (settings == null)
			{
				return;
			}
			// Every primary port in the range is tried and each result is printed. The location is
			// the range number followed by IndexOnHost plus one, so a port with IndexOnHost 0 on
			// range 2 shows as 2.1.
			foreach (PrimaryMadiPortDriver item in portRange.PrimaryMadiPortDrivers)
			{
				Console.WriteLine(base.DeviceManager.ForceDevice(settings, item.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, string.Format("{0}.{1}", rangeNumber, item.IndexOnHost + 1));
			}
		}
		private void ForcePort(int rangeNumber, int portNumber, string deviceType)
		{
            MainDspCorePrimaryMadiPortDriver port = GetMadiPort(rangeNumber, portNumber);
			if (port == null)
			{
				return;
			}
			DeviceSettings settings = base.GetDeviceSettings(deviceType);
			if (settings == null)
			{
				return;
			}
			string location = string.Format("{0}.{1}", rangeNumber, portNumber);
			Console.WriteLine(base.DeviceManager.ForceDevice(settings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, location);
		}
		private void ForceAll(string deviceType)
		{
			DeviceSettings settings = base.GetDeviceSettings(deviceType);
			if (settings == null)
			{
				return;
			}
			// ForceDevice runs inside the where clause, so each port is forced once as the loop
			// enumerates it, and only failures are printed. The location adds one to both the
			// range's GlobalIndex and the port's IndexOnHost.
			foreach (string item in from portRange in DeviceManager.MadiPortRangeDrivers
			from port in portRange.PrimaryMadiPortDrivers
			where !DeviceManager.ForceDevice(settings, port.GlobalIndex)
			select string.Format("{0}.{1}", portRange.GlobalIndex + 1, port.IndexOnHost + 1))
			{
				Console.WriteLine("Failed to force device on {0}.", item);
			}
        }
	}
}
