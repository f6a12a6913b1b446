/*
 * Maps a device origin to a grouping ID: live configured and live non-configured devices share one
 * "Configured Network IO" group, and pseudo devices get the default group. Unknown throws
 * NotSupportedException, and any other value throws ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.SolraLor.Groups;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
	/// <summary>
	/// Defines GroupingIDs for the Network IO service.
	/// </summary>
	internal sealed class OfflineDanteGroupingIdsProvider : IProvidesGroupingIds
	{
		/// <summary>
		/// Built once and shared, so both live origins return the same instance.
		/// </summary>
		private static readonly GroupingID ConfiguredNetworkIoGroupingId = new GroupingID("Configured Network IO");

		public OfflineDanteGroupingIdsProvider()
		{
		}

		GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
		{
			switch (deviceOrigin)
			{
				// A C# switch does not depend on case order, so this default case catches only
				// values not listed below.
				default:
					throw new ArgumentOutOfRangeException("deviceOrigin");

				case DeviceOrigin.Unknown:
					throw new NotSupportedException("Unknown device origin is not supported");

				case DeviceOrigin.LiveConfigured:
				case DeviceOrigin.LiveNonConfigured:
					return ConfiguredNetworkIoGroupingId;

				case DeviceOrigin.Pseudo:
					return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
			}
		}
	}
}
