/*
 * Registers a FORCE console command that applies a named device driver's settings to I/O ports: on
 * every primary MADI port of every range, on every primary port of one range, or on a single port.
 * Force reads the arguments and picks one of these three paths. Each path looks up the device
 * settings, calls DeviceManager.ForceDevice once per port and prints a success or failure line.
 * Errors from any path are caught in Force and printed rather than passed back to the interpreter.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Commands
{
	[Export(typeof(CommandBase))]
	sealed class DeviceForcer : CommandBase
	{
		private readonly Cmd forceDevice;

		[ImportingConstructor]
		private DeviceForcer()
		{
			// Only deviceType is mandatory, while host, port and the all switch are optional, so
			// Force itself decides which combination is enough.
			forceDevice = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", Force,
				new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."),
				OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
		}

		public override Cmd Cmd
		{
			get { return forceDevice; }
		}

		private void Force(UserArgumentValues argumentValues)
		{
			try
			{
				string deviceName;

				if (!argumentValues.GetValueForArgument("deviceType", out deviceName))
				{
					Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
					return;
				}

				// The all switch takes precedence, and any host or port value given with it is
				// ignored.
				if (argumentValues.ArgumentIsPresent("all"))
				{
					ForceAll(deviceName);
					return;
				}

				int hostIndex;

				// Without all, a host (range) number is required. A port number narrows the force
				// to one port; without one, every primary port in that range is forced.
				if (!argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostIndex))
				{
					Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
					return;
				}

				int channelIndex;

				if (argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out channelIndex))
				{
					ForceChannel(hostIndex, channelIndex, deviceName);
				}
				else
				{
					ForceHost(hostIndex, deviceName);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
			}
		}

		private void ForceHost(int rangeIndex, string deviceName)
		{
			var madiPort = GetMadiPortRange(rangeIndex);

			// A null range or null settings ends the method without any output of its own here.
			if (madiPort == null)
			{
				return;
			}

			var settings = GetDeviceSettings(deviceName);

			if (settings == null)
			{
				return;
			}

			foreach (var port in madiPort.PrimaryMadiPortDrivers)
			{
				// The message shows the range and the port.
				Console.WriteLine(DeviceManager.ForceDevice(settings, port.GlobalIndex)
					                  ? "Forced {0} on {1}."
					                  : "Failed to force {0} on {1}.",
					deviceName, string.Format("{0}.{1}", rangeIndex, port.IndexOnHost + 1));
			}
		}

		private void ForceChannel(int rangeIndex, int portIndex, string deviceName)
		{
			var port = GetMadiPort(rangeIndex, portIndex);

			if (port == null)
			{
				return;
			}

			var settings = GetDeviceSettings(deviceName);

			if (settings == null)
			{
				return;
			}

			var portDescription = string.Format("{0}.{1}", rangeIndex, portIndex);

			Console.WriteLine(DeviceManager.ForceDevice(settings, port.GlobalIndex)
				                  ? "Forced {0} on {1}."
				                  : "Failed to force {0} on {1}.",
				deviceName, portDescription);
		}

		private void ForceAll(string deviceName)
		{
			var settings = GetDeviceSettings(deviceName);

			if (settings == null)
			{
				return;
			}

			var deviceMgr = DeviceManager;

			// The query is lazy, so ForceDevice runs for each port only when the foreach below
			// enumerates it. Every port is forced during that loop, and only failures yield a
			// description: a port with IndexOnHost 1 in a range with GlobalIndex 0 reads "1.2".
			var unforced =
				deviceMgr.MadiPortRangeDrivers.SelectMany(madiPortRange => madiPortRange.PrimaryMadiPortDrivers,
					(madiPortRange, madiPort) => new { portRange = madiPortRange, port = madiPort })
					.Where(x => deviceMgr.ForceDevice(settings, x.port.GlobalIndex) == false)
					.Select(x => string.Format("{0}.{1}", x.portRange.GlobalIndex + 1, x.port.IndexOnHost + 1));

			foreach (var portDescription in unforced)
			{
				Console.WriteLine("Failed to force device on {0}.", portDescription);
			}
		}
	}
}
