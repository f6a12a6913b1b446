using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Derived status-related functionality for Dante devices.
	/// </summary>
	public static class DanteDeviceDriverExtensions
	{
		/// <summary>
		/// Gets the network IP addresses of the supplied device.
		/// </summary>
		/// <returns>A list of string representations of the network IP addresses of the supplied device.</returns>
		public static List<string> GetIpAddressStrings(this DanteDeviceDriver danteDeviceDriver)
		{
			PriroraAssert.Assert(danteDeviceDriver != null, "danteDeviceDriver != null");
			// When the device is offline every connection maps to an empty string, so the list
			// keeps one entry per connection.
			var getStringRepresentation = danteDeviceDriver.IsOnline
				                              ? (Func<DeviceConnection, string>) (connection =>
				                                                                  {
					                                                                  // A null connection or status keeps its slot as an empty
					                                                                  // string, keeping positions aligned with
					                                                                  // GetMacAddressStrings.
					                                                                  if (connection?.RemoteInterfaceStatus == null)
						                                                                  return string.Empty;

					                                                                  var status = connection.RemoteInterfaceStatus;
					                                                                  // An interface with no MAC address is dropped
					                                                                  // entirely by WhereNotNull below, so this list can
					                                                                  // be shorter than the MAC list.
					                                                                  if (status.MacAddress.Equals(PhysicalAddress.None))
						                                                                  return null;

					                                                                  // An interface that is down keeps its slot but shows
					                                                                  // no address.
					                                                                  if (!status.IsUp)
						                                                                  return string.Empty;

					                                                                  return status.IpAddress.ToString();
				                                                                  })
				                              : connection => string.Empty;

			// Order follows the NetworkConnections collection; an empty collection gives an empty
			// list.
			return danteDeviceDriver.NetworkConnections
			                        .Select(pair => pair.Value)
			                        .Select(getStringRepresentation)
			                        .WhereNotNull()
			                        .ToList();
		}

		/// <summary>
		/// Gets the network MAC/hardware addresses of the supplied device.
		/// </summary>
		/// <returns>A list of string representations of the network MAC/hardware addresses of the supplied device.</returns>
		public static List<string> GetMacAddressStrings(this DanteDeviceDriver danteDeviceDriver)
		{
			PriroraAssert.Assert(danteDeviceDriver != null, "danteDeviceDriver != null");
			// One entry per connection, with no filtering, so the count always equals the number
			// of connections.
			return danteDeviceDriver.NetworkConnections
			                        .Select(pair => pair.Value)
			                        .Select(GetMacAddressString)
			                        .ToList();
		}

		private static string GetMacAddressString(DeviceConnection connection)
		{
			if (connection?.RemoteInterfaceStatus == null)
				return string.Empty;

			var status = connection.RemoteInterfaceStatus;
			// Unlike the IP list, an interface with no MAC address still produces its string form
			// here if it is up.
			if(!status.IsUp)
				return string.Empty;

			return status.MacAddress.ToString();
		}
	}
}
