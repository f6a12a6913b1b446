/*
 * Registers a CLEAR console command that removes devices from primary MADI ports on all ranges, on
 * one range or on one port. Execute picks the path from the all switch and the host and port
 * numbers. Each path calls DeviceManager.ClearDevice with the port's global index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.CmdInterp;

namespace PRIRORA.BulkIO.Commands
{
	[Export(typeof(CommandBase))]
	sealed class PortClearer : CommandBase
	{
		private readonly Cmd clearDevice;

		[ImportingConstructor]
		private PortClearer()
		{
			clearDevice = new Cmd("CLEAR", "Clears device(s) from I/O ports.", Execute, OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
		}

		public override Cmd Cmd
		{
			get { return clearDevice; }
		}

		private void Execute(UserArgumentValues argumentValues)
		{
			try
			{
				// The all switch takes precedence. ClearAll prints nothing and ignores each
				// ClearDevice result.
				if (argumentValues.ArgumentIsPresent("all"))
				{
					ClearAll();
					return;
				}

				int hostId;

				// Without all, a host number is required. A port number narrows the clear to one
				// port; without one, the whole range is cleared.
				if (!argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostId))
				{
					Console.WriteLine("You must specify a host number or use the \"all\" argument.");
					return;
				}

				int portIndex;

				if (argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out portIndex))
				{
					ClearPort(hostId, portIndex);
				}
				else
				{
					ClearHost(hostId);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
			}
		}

		private void ClearHost(int hostId)
		{
			var madiPort = GetMadiPortRange(hostId);

			if (madiPort == null)
			{
				return;
			}

			// The predicate clears the port and returns true on failure. The Where therefore
			// clears every port as it is enumerated and yields only the ports that failed. The
			// printed index is IndexOnHost as stored.
			foreach (var primaryMadiPort in madiPort.PrimaryMadiPortDrivers.Where(ClearDevice))
			{
				Console.WriteLine("Failed to clear port {0} of range", primaryMadiPort.IndexOnHost);
			}
		}

		private void ClearPort(int hostId, int portIndex)
		{
			var madiPort = GetMadiPort(hostId, portIndex);

			if (madiPort == null)
			{
				return;
			}

			var portIdentification = string.Format("{0}.{1}", hostId, portIndex);

			Console.WriteLine(DeviceManager.ClearDevice(madiPort.GlobalIndex)
				                  ? "Cleared device on {0}."
				                  : "Failed to device on {0}.",
				portIdentification);
		}

		private void ClearAll()
		{
			var deviceMgr = DeviceManager;

			IEnumerable<PrimaryMadiPortDriver> primaryMadiPorts = deviceMgr.MadiPortRangeDrivers.SelectMany(madiPort => madiPort.PrimaryMadiPortDrivers);

			foreach (PrimaryMadiPortDriver primaryPort in primaryMadiPorts)
			{
				deviceMgr.ClearDevice(primaryPort.GlobalIndex);
			}
		}

		/// <summary>
		/// The result is inverted so this method can serve as a Where predicate that selects failed
		/// ports.
		/// </summary>
		private bool ClearDevice(PrimaryMadiPortDriver primaryMadiPort)
		{
			return !DeviceManager.ClearDevice(primaryMadiPort.GlobalIndex);
		}
	}
}
