/*
 * Builds one address string per network connection of a Dante driver. A connection gives its
 * remote interface's IP text only when the driver is online and that interface is up, and an empty
 * string otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
	internal static class WindowResolverActivityService
	{
		/// <summary>
		/// IsOnline is checked once for the whole list, so an offline driver with two connections
		/// yields two empty strings.
		/// </summary>
		public static List<string> BuildMemory(this DanteDeviceDriver deviceDriver) =>
			deviceDriver.NetworkConnections.Select(GetConnection).Select(
					deviceDriver.IsOnline
						? new Func<DeviceConnection, string>(GetRemoteAddress)
						: new Func<DeviceConnection, string>(GetEmptyAddress))
				.ToList();

		private static string GetRemoteAddress(DeviceConnection? connection)
		{
			// A null connection and a down remote interface both give an empty string, which keeps
			// one entry per connection.
			if (connection is null)
				return string.Empty;

			var networkInterfaceStatus = connection.RemoteInterfaceStatus;

			if (!networkInterfaceStatus.IsUp)
				return string.Empty;

			return networkInterfaceStatus.IpAddress.ToString();
		}

		private static string GetEmptyAddress(DeviceConnection? connection) =>
			string.Empty;

		private static DeviceConnection GetConnection(
			KeyValuePair<NetworkId, DeviceConnection> entry) =>
			entry.Value;
	}
}
