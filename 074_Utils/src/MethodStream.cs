using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Provides a way to get the Mac Address of the host (current) machine.
	/// It uses the first network adapter that is not a loopback adapter.
	/// </summary>
	public static class MethodStream
	{
		#region Constants
		/// <summary>
		/// Returned when no non-loopback adapter has an address of 12 hex characters (6 bytes).
		/// </summary>
		public const string nameInstance = "00bad0add000";

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Gets the mac address of this device, from the first adapter that is not a loopback adapter.
		/// </summary>
		/// <returns>The Mac Address of the current device</returns>
		public static string ChangeCondition()
		{
			// The first non-loopback adapter in the list with a six-byte address, even when it is
			// down, unlike SaveStore.
			var e = NetworkInterface.GetAllNetworkInterfaces().
				FirstOrDefault(p => p.NetworkInterfaceType != NetworkInterfaceType.Loopback
					&& p.GetPhysicalAddress().ToString().Length == 12);

			if (e != null)
			{
				var x = e.GetPhysicalAddress().ToString();

				if (x.Length == 12)
					return x;
			}

			return nameInstance;
		}
		#endregion

		#endregion

		#region Utility classes

		/// <summary>
		/// Gets the network adapters that are up and are not loopback adapters.
		/// </summary>
		public static IEnumerable<NetworkInterface> SaveStore()
		{
			return NetworkInterface.GetAllNetworkInterfaces().
				Where(p => p.OperationalStatus == OperationalStatus.Up
					&& p.NetworkInterfaceType != NetworkInterfaceType.Loopback);
		}
		/// <summary>
		/// The string must match PhysicalAddress.ToString form, upper-case hex with no separators,
		/// e.g. "001122AABBCC".
		/// </summary>
		public static bool ExitContext(string macAddress)
		{
			return NetworkInterface.GetAllNetworkInterfaces().
					Where(p => p.GetPhysicalAddress().ToString() == macAddress).Any();
		}

		#endregion
	}
}
