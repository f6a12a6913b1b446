/*
 * Immutable event data for one detected adapter: its identifiers, connection name, MAC address,
 * PnP ID and the WMI object it came from.
 */
using System;
using System.Management;
using PRIRORA.NetworkUtils;

namespace PRIRORA.NetworkUtils.Platform
{
	public class NetAdapterHwDetectionDataEventArgs : EventArgs
	{
		public NetAdapterHwDetectionDataEventArgs(string uniqueId, ManagementObject mob, string guid, string name, string macAddr, string pnpId)
		{
			UniqueIdentifier = uniqueId;
			GuidStr = guid;
			NetConnectionIdName = name;
			WmiManagementObject = mob;
			MacAddress = macAddr;
			// A null PnP ID is stored as the literal text "null", so PnpId and ToString never
			// yield null for it.
			PnpId = pnpId ?? "null";
		}

		public string UniqueIdentifier { get; }
		public string GuidStr { get; }
		public string NetConnectionIdName { get; }
		public string MacAddress { get; }
		public string PnpId { get; }
		public ManagementObject WmiManagementObject { get; }

		public override string ToString()
		{
			return $"UniqueId\"{UniqueIdentifier}\" Name=\"{NetConnectionIdName}\" MAC=\"{MacAddress}\" PnpId=\"{PnpId}\"";
		}
	}
}
